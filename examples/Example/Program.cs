// Uses the library the way a VB program does: files in, files out.
// Example.exe SERVER USER PASSWORD MODE, e.g. http://127.0.0.1:5555/ crmuser secret Basic
using System;
using System.IO;
using DJMsCrm_COM_Object;

static class Program
{
    /// <summary>
    /// Reads the server URL, user, password and connection mode from args in that order; each
    /// step's result is printed through Report.
    /// </summary>
    static int Main(string[] args)
    {
        // Each interface call only returns true or false, and the reason for a failure is read
        // afterwards from GetErrorMessage on the same object.
        DJMsCrm_IF crm = new DjMCrmComObjImpl();
        string dir = Path.Combine(Path.GetTempPath(), "crm-example");
        Directory.CreateDirectory(dir);
        string file = Path.Combine(dir, "record.xml");
        // id starts empty and is filled by the insert through its ref argument, then reused to
        // name the record in the update, the second fetch and the delete.
        string id = "", errcode = "", errmsg = "";

        // Only a failed connection ends the run, with exit code 1; every later failure is printed
        // and the run goes on.
        if (!Report("SetConnectionInfo", crm.SetConnectionInfo(args[0], args[1], args[2], args[3]), crm))
            return 1;

        string describeFile = Path.Combine(dir, "account-metadata.xml");
        if (Report("Describe account", crm.Describe("account", describeFile), crm))
            Console.WriteLine(File.ReadAllText(describeFile));

        // Each field element carries its type in a type attribute, here String, Integer and Money,
        // and the element name is the attribute name.
        File.WriteAllText(file, "<account>\n<name type=\"String\">Example Ltd</name>\n"
            + "<numberofemployees type=\"Integer\">12</numberofemployees>\n<revenue type=\"Money\">25000.50</revenue>\n</account>");
        // In insert mode the new record's id comes back through ref id; the tests expect it in
        // braced upper-case form.
        if (Report("Update insert", crm.Update("account", file, "insert", ref id, ref errcode, ref errmsg), crm))
            Console.WriteLine("new id: " + id);

        File.WriteAllText(file, "<fetch mapping=\"logical\"><entity name=\"account\"><all-attributes/>"
            + "<filter><condition attribute=\"name\" operator=\"eq\" value=\"Example Ltd\"/></filter></entity></fetch>");
        // On success Fetch replaces the query in the same file with the resultset XML, which is
        // why the file is read back afterwards.
        if (Report("Fetch", crm.Fetch(file), crm))
            Console.WriteLine(File.ReadAllText(file));

        // The accountid element of type PrimaryKey names the record to change; only
        // numberofemployees is sent, so the name stays as inserted.
        File.WriteAllText(file, "<account>\n<accountid type=\"PrimaryKey\">" + id + "</accountid>\n"
            + "<numberofemployees type=\"Integer\">40</numberofemployees>\n</account>");
        Report("Update update", crm.Update("account", file, "update", ref id, ref errcode, ref errmsg), crm);

        // new Guid(id) turns the braced upper-case id into the lower-case hyphenated form, which
        // is the form the stub server stores keys in and compares as exact text.
        File.WriteAllText(file, "<fetch><entity name=\"account\"><attribute name=\"numberofemployees\"/>"
            + "<filter><condition attribute=\"accountid\" operator=\"eq\" value=\"" + new Guid(id) + "\"/></filter></entity></fetch>");
        if (Report("Fetch", crm.Fetch(file), crm))
            Console.WriteLine(File.ReadAllText(file));

        Report("Delete", crm.Delete("account", id, ref errcode, ref errmsg), crm);
        return 0;
    }

    /// <summary>
    /// Prints the outcome and hands ok back unchanged, so a call can be wrapped in Report and still
    /// drive an if.
    /// </summary>
    static bool Report(string call, bool ok, DJMsCrm_IF crm)
    {
        Console.WriteLine(call + ": " + (ok ? "ok" : "failed: " + crm.GetErrorMessage()));
        return ok;
    }
}
