/*
 * Drives DjMCrmComObjImpl through its COM interface against the shared stub server and checks both
 * the results and the error reporting: return values, GetErrorMessage text, and the errcode and
 * errmsg that Update and Delete fill in. Each test connects its own object, while all tests share
 * one in-memory store, so each inserts records under a name of its own and finds them by that
 * name. Insert wraps field elements in an account element in a temp file and returns the id handed
 * back by the insert.
 */
using System;
using System.Xml;
using CrmServerStub;
using DJMsCrm_COM_Object;
using Xunit;

namespace DJMsCrmComObj3.Tests
{
    public class JobTests : IClassFixture<CrmFixture>
    {
        /// <summary>
        /// Tests on an object that has never connected compare this text exactly; after a rejected
        /// connection only the start is checked, since more text may follow.
        /// </summary>
        const string NoConnection = "No connection to server established.";
        readonly CrmFixture crmServer;

        public JobTests(CrmFixture fixture)
        {
            crmServer = fixture;
        }

        /// <summary>
        /// fields are field elements such as &lt;name type="String"&gt;X&lt;/name&gt;; a failed
        /// insert stops the test with the library's message.
        /// </summary>
        string Insert(DJMsCrm_IF crm, string fields)
        {
            string id = "", errcode = "", errmsg = "";
            Assert.True(crm.Update("account", CrmFixture.TempFile("<account>\n" + fields + "\n</account>"), "insert",
                ref id, ref errcode, ref errmsg), crm.GetErrorMessage());
            return id;
        }

        [Fact]
        public void ConnectFailsOnAWrongPasswordAndConnectsAgainWithTheRightOne()
        {
            DJMsCrm_IF crm = new DjMCrmComObjImpl();
            Assert.True(crm.SetConnectionInfo(crmServer.Url, CrmFixture.User, CrmFixture.Password, "Basic"));
            // A failed SetConnectionInfo must leave the object unconnected, which the error
            // message shows; the next call with the right password must connect it again.
            Assert.False(crm.SetConnectionInfo(crmServer.Url, CrmFixture.User, "wrong", "Basic"));
            Assert.StartsWith(NoConnection, crm.GetErrorMessage());
            Assert.True(crm.SetConnectionInfo(crmServer.Url, CrmFixture.User, CrmFixture.Password, "Basic"));
        }

        [Fact]
        public void CertificateModeConnectsToATrustingServerAndNoListenerFails()
        {
            int port = CrmFixture.FreePort();
            // A null user makes the stub server accept any caller, so Certificate mode with empty
            // credentials is expected to connect; this URL also has no trailing slash.
            var trusting = new CrmServer(port, null, null);
            trusting.Start();
            try
            {
                DJMsCrm_IF crm = new DjMCrmComObjImpl();
                Assert.True(crm.SetConnectionInfo("http://127.0.0.1:" + port, "", "", "Certificate"), crm.GetErrorMessage());
            }
            finally
            {
                trusting.Stop();
            }
            DJMsCrm_IF none = new DjMCrmComObjImpl();
            // A freshly found free port has nothing listening on it, so the connection must fail
            // with the no-connection message.
            Assert.False(none.SetConnectionInfo("http://127.0.0.1:" + CrmFixture.FreePort() + "/", "", "", "Certificate"));
            Assert.StartsWith(NoConnection, none.GetErrorMessage());
        }

        [Fact]
        public void NeverConnectedObjectFailsEveryCall()
        {
            DJMsCrm_IF crm = new DjMCrmComObjImpl();
            string file = CrmFixture.TempFile("<fetch><entity name=\"account\"><all-attributes/></entity></fetch>");
            string id = "", errcode = "", errmsg = "";
            // Fetch, Update and Describe must each fail before any server is reached, and the
            // message must stay exactly the no-connection text.
            Assert.False(crm.Fetch(file));
            Assert.False(crm.Update("account", file, "insert", ref id, ref errcode, ref errmsg));
            Assert.Equal(NoConnection, crm.GetErrorMessage());
            Assert.False(crm.Describe("account", file));
            Assert.Equal(NoConnection, crm.GetErrorMessage());
        }

        [Fact]
        public void InsertReturnsTheBracedUpperCaseIdAndFetchFindsTheRecord()
        {
            DJMsCrm_IF crm = crmServer.Connect();
            string id = Insert(crm, "<name type=\"String\">Insert Ltd</name>\n<numberofemployees type=\"Integer\">12</numberofemployees>");

            // Braces around 8-4-4-4-12 upper-case hex digits, for example
            // {1A2B3C4D-0000-4E5F-8A9B-0C1D2E3F4A5B}.
            Assert.Matches("^\\{[0-9A-F]{8}(-[0-9A-F]{4}){3}-[0-9A-F]{12}\\}$", id);
            XmlNode result = CrmFixture.FetchAccounts(crm, "name", "Insert Ltd").SelectSingleNode("/resultset/result");
            Assert.Equal("12", result["numberofemployees"].InnerText);
            // The stub server stores keys lower-case without braces, so new Guid(id).ToString()
            // brings the returned id into that form.
            Assert.Equal(new Guid(id).ToString(), result["accountid"].InnerText);
        }

        [Fact]
        public void InsertSendsEveryFieldTypeAndNil()
        {
            DJMsCrm_IF crm = crmServer.Connect();
            string key = Guid.NewGuid().ToString();
            // One row per field type, giving the type name and the text to send; the PrimaryKey
            // row becomes accountid, so its value is the record's key.
            string[,] fields = {
                { "Boolean", "true" }, { "Customer", Guid.NewGuid().ToString() }, { "DateTime", "2026-01-02T03:04:05" },
                { "Decimal", "1.2345" }, { "EntityNameReference", "contact" }, { "Float", "1.5" }, { "Integer", "7" },
                { "Lookup", Guid.NewGuid().ToString() }, { "Memo", "a long note" }, { "Money", "99.95" },
                { "Owner", Guid.NewGuid().ToString() }, { "PartyList", Guid.NewGuid().ToString() }, { "Picklist", "2" }, { "PrimaryKey", key },
                { "State", "Active" }, { "Status", "1" }, { "String", "Every Type Ltd" },
                { "UniqueIdentifier", Guid.NewGuid().ToString() } };
            string file = "";
            for (int i = 0; i < fields.GetLength(0); i++)
            {
                // The other rows are named f plus the type name, for example fInteger, so each one
                // can be found in the result by its type.
                string name = fields[i, 0] == "PrimaryKey" ? "accountid" : "f" + fields[i, 0];
                file += "<" + name + " type=\"" + fields[i, 0] + "\">" + fields[i, 1] + "</" + name + ">\n";
            }
            // fnil is sent with nil="true" and must arrive as IsNull, which the stub stores as
            // empty text; fafter checks that fields after a nil field are still sent.
            file += "<fnil type=\"Integer\" nil=\"true\"/><fafter type=\"String\">after</fafter>";

            // A given PrimaryKey is kept instead of a new one being generated, so the returned id
            // is that key, upper-case and in braces.
            Assert.Equal("{" + key.ToUpper() + "}", Insert(crm, file));
            XmlNode result = CrmFixture.FetchAccounts(crm, "accountid", key).SelectSingleNode("/resultset/result");
            for (int i = 0; i < fields.GetLength(0); i++)
                if (fields[i, 0] != "PrimaryKey")
                    Assert.Equal(fields[i, 1], result["f" + fields[i, 0]].InnerText);
            Assert.Equal("", result["fnil"].InnerText);
            Assert.Equal("after", result["fafter"].InnerText);
        }

        [Fact]
        public void UpdateChangesAFieldAndReportsEachFailure()
        {
            DJMsCrm_IF crm = crmServer.Connect();
            string id = Insert(crm, "<name type=\"String\">Update Ltd</name>\n<numberofemployees type=\"Integer\">12</numberofemployees>");
            string errcode = "", errmsg = "";
            // The lambda captures id, so the ref argument targets the test's own variable, and
            // assigning id later changes which record the next update names.
            Func<string, string, bool> update = (mode, fields) => crm.Update("account",
                CrmFixture.TempFile("<account>\n<accountid type=\"PrimaryKey\">" + id + "</accountid>\n" + fields + "\n</account>"),
                mode, ref id, ref errcode, ref errmsg);

            // abc is not an integer, so the update fails with errcode N/A rather than a server
            // fault code.
            Assert.False(update("update", "<numberofemployees type=\"Integer\">abc</numberofemployees>"));
            Assert.Equal("N/A", errcode);
            Assert.NotEmpty(crm.GetErrorMessage());

            Assert.True(update("update", "<numberofemployees type=\"Integer\">40</numberofemployees>"));
            // A successful call must leave the error message empty.
            Assert.Equal("", crm.GetErrorMessage());
            Assert.Equal("40", CrmFixture.FetchAccounts(crm, "name", "Update Ltd").SelectSingleNode("/resultset/result/numberofemployees").InnerText);

            // The mode is matched case-sensitively: Insert with a capital letter is rejected as an
            // invalid mode.
            Assert.False(update("Insert", ""));
            Assert.Equal("Invalid record update mode.", crm.GetErrorMessage());

            string missing = Guid.NewGuid().ToString();
            id = missing;
            Assert.False(update("update", "<numberofemployees type=\"Integer\">1</numberofemployees>"));
            // The fault code and description the stub server raises for an unknown key must come
            // back unchanged in errcode and errmsg.
            Assert.Equal("0x80048003", errcode);
            Assert.Equal("No record with id " + missing + " exists.", errmsg);
        }

        [Fact]
        public void DeleteRemovesTheRecordAndASecondDeleteGetsTheFault()
        {
            DJMsCrm_IF crm = crmServer.Connect();
            string id = Insert(crm, "<name type=\"String\">Delete Ltd</name>");
            string errcode = "", errmsg = "";

            Assert.True(crm.Delete("account", id, ref errcode, ref errmsg), crm.GetErrorMessage());
            Assert.Null(CrmFixture.FetchAccounts(crm, "name", "Delete Ltd").SelectSingleNode("/resultset/result"));

            // Delete must also accept the id without braces; the second delete finds no record and
            // gets the server fault.
            Assert.False(crm.Delete("account", id.Trim('{', '}'), ref errcode, ref errmsg));
            Assert.Equal("0x80048003", errcode);
            Assert.Equal("No record with id " + new Guid(id) + " exists.", errmsg);
        }

        [Fact]
        public void FetchWritesTheResultsetAndLeavesTheFileOnAFault()
        {
            DJMsCrm_IF crm = crmServer.Connect();
            Insert(crm, "<name type=\"String\">Fetch Ltd</name>");
            string fetch = "<fetch><entity name=\"account\"><attribute name=\"name\"/><filter>"
                + "<condition attribute=\"name\" operator=\"eq\" value=\"Fetch Ltd\"/></filter></entity></fetch>";
            string file = CrmFixture.TempFile(fetch);

            Assert.True(crm.Fetch(file));
            // Fetch must replace the file with exactly the resultset XML, with no XML declaration.
            Assert.Equal("<resultset morerecords=\"0\"><result><name>Fetch Ltd</name></result></resultset>", System.IO.File.ReadAllText(file));

            // like is an operator the stub server rejects, so the fetch faults, the message must
            // contain the fault description, and the file must keep its query.
            file = CrmFixture.TempFile(fetch.Replace("\"eq\"", "\"like\""));
            Assert.False(crm.Fetch(file));
            Assert.Contains("The operator like is not supported.", crm.GetErrorMessage());
            Assert.Equal(fetch.Replace("\"eq\"", "\"like\""), System.IO.File.ReadAllText(file));
        }

        [Fact]
        public void DescribeWritesOneEntityWithItsAttributesOrEveryEntityWithout()
        {
            DJMsCrm_IF crm = crmServer.Connect();
            // An empty temp file that Describe overwrites.
            string file = CrmFixture.TempFile("");
            var doc = new XmlDocument();

            Assert.True(crm.Describe("account", file), crm.GetErrorMessage());
            doc.Load(file);
            // Naming an entity must give a single Entity element that includes its attributes,
            // each with the extra fields of its metadata subclass, such as MaxLength, Options or
            // Precision.
            Assert.Equal(1, doc.SelectNodes("/Metadata/Entity").Count);
            XmlNode name = doc.SelectSingleNode("//Attribute[Name='name']");
            Assert.Equal("String", name["Type"].InnerText);
            Assert.Equal("Name of the account.", name["Description"].InnerText);
            Assert.Equal("160", name["MaxLength"].InnerText);
            XmlNodeList options = doc.SelectNodes("//Attribute[Name='accountcategorycode']/Options/Option/Description");
            Assert.Equal(new[] { "Preferred Customer", "Standard" }, new[] { options[0].InnerText, options[1].InnerText });
            Assert.Equal("2", doc.SelectSingleNode("//Attribute[Name='revenue']/Precision").InnerText);

            // An empty entity name must give every entity in the schema, account and contact in
            // that order, without any attributes.
            Assert.True(crm.Describe("", file), crm.GetErrorMessage());
            doc.Load(file);
            XmlNodeList entities = doc.SelectNodes("/Metadata/Entity/Name");
            Assert.Equal(new[] { "account", "contact" }, new[] { entities[0].InnerText, entities[1].InnerText });
            Assert.Equal(2, entities.Count);
            Assert.Empty(doc.SelectNodes("//Attribute"));
        }
    }
}
