// A stand-in for a CRM 3.0 server: not the real server, only enough of its two SOAP services
// (crmservice.asmx, metadataservice.asmx) for DJMsCrmComObj3 to run here. It reads the SOAP 1.1
// requests with XmlDocument, keeps records in memory, takes its schema from metadata.xml beside
// it, and answers in the form that the library's proxies read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;

namespace CrmServerStub
{
    public class CrmServer
    {
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        const string XsiNs = "http://www.w3.org/2001/XMLSchema-instance";
        const string CrmNs = "http://tempuri.org/crm/2006/WebServices";
        const string MetaNs = "http://tempuri.org/crm/2006/MetadataService";

        readonly HttpListener listener = new HttpListener();
        readonly string user, password;
        readonly XmlDocument schema = new XmlDocument();
        readonly XmlNamespaceManager nsm;
        // entity name -> record id -> attribute name -> value as sent
        readonly Dictionary<string, Dictionary<Guid, Dictionary<string, string>>> records =
            new Dictionary<string, Dictionary<Guid, Dictionary<string, string>>>();

        class Fault : Exception
        {
            public readonly string Code;
            public Fault(string code, string description) : base(description) { Code = code; }
        }

        /// <summary>With a user, callers must sign in by Basic authentication; without one, any caller is trusted.</summary>
        public CrmServer(int port, string user, string password)
        {
            this.user = user;
            this.password = password;
            schema.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "metadata.xml"));
            nsm = new XmlNamespaceManager(schema.NameTable);
            nsm.AddNamespace("m", MetaNs);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.AuthenticationSchemes = user == null ? AuthenticationSchemes.Anonymous : AuthenticationSchemes.Basic;
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                try { Handle(ctx); }
                catch (Exception ex) { Console.Error.WriteLine(ex); ctx.Response.Abort(); }
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            HttpListenerBasicIdentity id = ctx.User == null ? null : ctx.User.Identity as HttpListenerBasicIdentity;
            if (user != null && (id == null || id.Name != user || id.Password != password))
            {
                ctx.Response.StatusCode = 401;
                ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"crm\"");
                ctx.Response.Close();
                return;
            }

            XmlDocument req = new XmlDocument();
            req.Load(ctx.Request.InputStream);
            XmlElement call = (XmlElement)req.DocumentElement.SelectSingleNode("*[local-name()='Body']/*");
            string ns = ctx.Request.Url.AbsolutePath.EndsWith("metadataservice.asmx") ? MetaNs : CrmNs;

            string text;
            try
            {
                var body = new StringWriter();
                using (XmlWriter w = XmlWriter.Create(body, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
                {
                    w.WriteStartElement(call.LocalName + "Response", ns);
                    w.WriteAttributeString("xmlns", "xsi", null, XsiNs);
                    Dispatch(call, w);
                    w.WriteEndElement();
                }
                text = body.ToString();
            }
            catch (Exception ex)
            {
                Fault f = ex as Fault ?? new Fault("0x80048000", ex.Message);
                ctx.Response.StatusCode = 500;
                text = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>Server was unable to process request.</faultstring>"
                    + "<detail><error><code>" + f.Code + "</code><description>" + System.Security.SecurityElement.Escape(f.Message)
                    + "</description></error></detail></soap:Fault>";
            }

            byte[] bytes = new System.Text.UTF8Encoding(false).GetBytes(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapNs + "\"><soap:Body>"
                + text + "</soap:Body></soap:Envelope>");
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        void Dispatch(XmlElement call, XmlWriter w)
        {
            switch (call.LocalName)
            {
                case "Execute":
                    // Only WhoAmIRequest is accepted in this stub, while the CRM 3.0 server
                    // handles many request types through Execute.
                    if (Arg(call, "request").GetAttribute("type", XsiNs) != "WhoAmIRequest")
                        throw new Fault("0x80048001", "The request is not supported.");
                    w.WriteStartElement("ExecuteResult");
                    w.WriteAttributeString("type", XsiNs, "WhoAmIResponse");
                    // This stub answers with a new random id on every call, while the CRM 3.0
                    // server returns the id of the signed-in user.
                    w.WriteElementString("UserId", Guid.NewGuid().ToString());
                    w.WriteEndElement();
                    break;
                case "Create":
                    w.WriteElementString("CreateResult", Save(Arg(call, "entity"), true).ToString());
                    break;
                case "Update":
                    Save(Arg(call, "entity"), false);
                    break;
                case "Delete":
                    Guid delId = new Guid(Arg(call, "id").InnerText);
                    if (!Table(Arg(call, "entityName").InnerText).Remove(delId))
                        throw NoRecord(delId);
                    break;
                case "Fetch":
                    w.WriteElementString("FetchResult", Fetch(Arg(call, "fetchXml").InnerText));
                    break;
                case "RetrieveMetadata":
                    bool withAttributes = Arg(call, "flags").InnerText.Contains("IncludeAttributes");
                    w.WriteStartElement("RetrieveMetadataResult");
                    w.WriteStartElement("Entities");
                    foreach (XmlElement entity in schema.SelectNodes("/m:Metadata/m:Entities/m:EntityMetadata", nsm))
                    {
                        XmlElement copy = (XmlElement)entity.CloneNode(true);
                        // Without IncludeAttributes no attribute list is sent.
                        if (!withAttributes)
                            copy.RemoveChild(copy.SelectSingleNode("m:Attributes", nsm));
                        copy.WriteTo(w);
                    }
                    w.WriteEndElement();
                    w.WriteEndElement();
                    break;
                default:
                    throw new Fault("0x80048001", "The operation " + call.LocalName + " is not supported.");
            }
        }

        static XmlElement Arg(XmlElement call, string name)
        {
            foreach (XmlNode n in call.ChildNodes)
                if (n.LocalName == name)
                    return (XmlElement)n;
            throw new Fault("0x80048001", "The argument " + name + " is missing.");
        }

        XmlElement EntitySchema(string name)
        {
            XmlElement e = (XmlElement)schema.SelectSingleNode("/m:Metadata/m:Entities/m:EntityMetadata[m:Name='" + name.Replace("'", "") + "']", nsm);
            if (e == null)
                throw new Fault("0x80048002", "The entity " + name + " does not exist.");
            return e;
        }

        string PrimaryKey(string entity)
        {
            return EntitySchema(entity).SelectSingleNode("m:PrimaryKey", nsm).InnerText;
        }

        Dictionary<Guid, Dictionary<string, string>> Table(string entity)
        {
            EntitySchema(entity);
            Dictionary<Guid, Dictionary<string, string>> table;
            if (!records.TryGetValue(entity, out table))
                records[entity] = table = new Dictionary<Guid, Dictionary<string, string>>();
            return table;
        }

        static Fault NoRecord(Guid id)
        {
            return new Fault("0x80048003", "No record with id " + id + " exists.");
        }

        /// <summary>The properties of a DynamicEntity: name to value as sent, empty for IsNull.</summary>
        static Dictionary<string, string> Properties(XmlElement entity)
        {
            var props = new Dictionary<string, string>();
            foreach (XmlNode p in entity.SelectNodes("*[local-name()='Properties']/*"))
            {
                XmlElement v = (XmlElement)p.SelectSingleNode("*[local-name()='Value']");
                props[((XmlElement)p).GetAttribute("Name")] =
                    v == null || v.GetAttribute("IsNull") == "true" ? "" : v.InnerText;
            }
            return props;
        }

        /// <summary>Creates the record, or changes only the given properties of the one that its key names.</summary>
        Guid Save(XmlElement entity, bool create)
        {
            string name = entity.GetAttribute("Name");
            var table = Table(name);
            string pk = PrimaryKey(name);
            var props = Properties(entity);
            string key;
            bool keyed = props.TryGetValue(pk, out key) && key.Length > 0;
            Guid id = keyed ? new Guid(key) : Guid.NewGuid();
            props[pk] = id.ToString();
            Dictionary<string, string> record;
            if (create)
                table[id] = props;
            else if (!keyed)
                throw new Fault("0x80048004", "The key " + pk + " was not given.");
            else if (!table.TryGetValue(id, out record))
                throw NoRecord(id);
            else
                foreach (var p in props)
                    record[p.Key] = p.Value;
            return id;
        }

        string Fetch(string fetchXml)
        {
            XmlDocument fetch = new XmlDocument();
            try { fetch.LoadXml(fetchXml); }
            catch (XmlException ex) { throw new Fault("0x80048005", "The fetch is not valid XML: " + ex.Message); }
            XmlElement entity = (XmlElement)fetch.SelectSingleNode("/fetch/entity");
            if (entity == null)
                throw new Fault("0x80048005", "The fetch names no entity.");
            var table = Table(entity.GetAttribute("name"));
            bool all = entity.SelectSingleNode("all-attributes") != null;
            var conditions = entity.SelectNodes("filter/condition");
            // This stub supports only the eq operator and joins every condition with AND, whatever
            // the filter's type, while CRM FetchXML also supports operators such as like and ne,
            // and or-filters.
            foreach (XmlElement c in conditions)
                if (c.GetAttribute("operator") != "eq")
                    throw new Fault("0x80048005", "The operator " + c.GetAttribute("operator") + " is not supported.");

            var result = new StringWriter();
            using (XmlWriter w = XmlWriter.Create(result, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                w.WriteStartElement("resultset");
                // This stub always reports morerecords as 0 and returns every match at once, with
                // no paging as the CRM server offers.
                w.WriteAttributeString("morerecords", "0");
                foreach (var record in table.Values)
                {
                    bool match = true;
                    foreach (XmlElement c in conditions)
                    {
                        string v;
                        // Values are compared as the exact stored text, so a key must be given
                        // lower-case and hyphenated; an upper-case or braced id matches nothing in
                        // this stub.
                        match &= record.TryGetValue(c.GetAttribute("attribute"), out v) && v == c.GetAttribute("value");
                    }
                    if (!match)
                        continue;
                    w.WriteStartElement("result");
                    if (all)
                        foreach (var p in record)
                            w.WriteElementString(p.Key, p.Value);
                    else
                        foreach (XmlElement a in entity.SelectNodes("attribute"))
                        {
                            string v;
                            if (record.TryGetValue(a.GetAttribute("name"), out v))
                                w.WriteElementString(a.GetAttribute("name"), v);
                        }
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            return result.ToString();
        }
    }
}
