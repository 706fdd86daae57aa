/*
 * Declares the dual COM interface that VB calls. Each method reports success as a bool and leaves
 * the reason to GetErrorMessage; records and results pass through files named by path, and Update
 * and Delete also hand back the server's error code and message through ref strings.
 */
using System.Runtime.InteropServices;

namespace DJMsCrm_COM_Object
{
    /// <summary>
    /// The COM interface through which VB calls the CRM 3.0 web services
    /// </summary>
    [Guid("5E2F9C41-7A3B-4D0E-9B61-2C8F4A7D1E36")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface DJMsCrm_IF
    {
        bool SetConnectionInfo(string server, string username, string password, string mode);
        bool Fetch(string strtmpFile);
        bool Update(string entity, string tmpFile, string mode,
            ref string ownerid, ref string errcode, ref string errmsg);
        bool Delete(string entity, string primaryKey, ref string errcode, ref string errmsg);
        bool Describe(string strEntityName, string strOutFile);
        string GetErrorMessage();
    }
}
