/*
 * Starts one stub CRM server per test class on a free loopback port, requiring Basic sign-in, and
 * stops it again in Dispose. It gives the tests helpers that connect a new COM object and that
 * pass queries and results through temporary files, as a VB caller does.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using CrmServerStub;
using DJMsCrm_COM_Object;
using Xunit;

namespace DJMsCrmComObj3.Tests
{
    /// <summary>The CRM stand-in, started in-process on a free loopback port, asking for Basic sign-in.</summary>
    public class CrmFixture : IDisposable
    {
        public const string User = "crmuser", Password = "secret";
        public readonly string Url;
        readonly CrmServer server;

        public CrmFixture()
        {
            int port = FreePort();
            Url = "http://127.0.0.1:" + port + "/";
            server = new CrmServer(port, User, Password);
            server.Start();
        }

        /// <summary>
        /// Binding to port 0 lets the system pick an unused loopback port; the listener is stopped
        /// at once so that the server can take that port.
        /// </summary>
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public DJMsCrm_IF Connect()
        {
            DJMsCrm_IF crm = new DjMCrmComObjImpl();
            // The error message is passed to the assert, so a failed connection shows the
            // library's reason in the test output.
            Assert.True(crm.SetConnectionInfo(Url, User, Password, "Basic"), crm.GetErrorMessage());
            return crm;
        }

        public static string TempFile(string content)
        {
            // GetTempFileName creates an empty file with a unique name, which is then overwritten
            // with the content.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, content);
            return file;
        }

        /// <summary>Fetches the account records whose attribute holds the value, as a VB caller does: through a file.</summary>
        public static XmlDocument FetchAccounts(DJMsCrm_IF crm, string attribute, string value)
        {
            // The attribute and value are placed between quotes without escaping, so they must not
            // contain quotes or angle brackets.
            string file = TempFile("<fetch><entity name=\"account\"><all-attributes/><filter><condition attribute=\""
                + attribute + "\" operator=\"eq\" value=\"" + value + "\"/></filter></entity></fetch>");
            Assert.True(crm.Fetch(file), crm.GetErrorMessage());
            var doc = new XmlDocument();
            // After a successful Fetch the file holds the resultset instead of the query, so the
            // loaded document has resultset as its root.
            doc.Load(file);
            return doc;
        }

        public void Dispose()
        {
            server.Stop();
        }
    }
}
