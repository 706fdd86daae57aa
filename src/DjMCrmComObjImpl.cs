using System;
using System.Net;
using System.Collections;
using System.Runtime.InteropServices;
using System.Xml;
using System.IO;
using DJMsCrmComObj3.CrmSdk;
using DJMsCrmComObj3.CrmMatadataSdk;

namespace DJMsCrm_COM_Object
{
    /// <summary>
    /// This is a COM interface for VB calling CRM 3.0 web service
    /// </summary>
    [GuidAttribute("73AFAF64-2785-427b-B256-CC1D99BC8219")]
    public partial class DjMCrmComObjImpl : DJMsCrm_IF
    {
        const string ERR_MSG_NO_CONNECTION = "No connection to server established.";
        const string ERR_MSG_NO_TMP_FILE = "Internal error: No tmp file defined.";
        const string ERR_MSG_NO_ENTITY_VALUE = "Internal error: The entity name was not supplied.";

        string m_strExceptionMsg;
        private bool success = false;
        private CrmService service;
        private MetadataService metaservice;

        private StreamReader m_strmReader;
        private StreamWriter m_strmWriter;

        /// <summary>
        /// Set CRM connection information
        /// </summary>
        /// <param name="server">The CRM server name</param>
        /// <param name="username">CRM user</param>
        /// <param name="password">CRM password</param>
        /// <param name="mode">The type of authentication to ccomplish</param>
        /// <returns>bool true is successful</returns>
        public bool SetConnectionInfo(string server, string username, string password,
            string mode)
        {
            const string strSoapService = "mscrmservices/2006/crmservice.asmx";
            const string strMetaService = "mscrmservices/2006/metadataservice.asmx";

            if (!server.EndsWith("/"))
                server = server + "/";

            // connect to WS
            try
            {
                service = new CrmService();
                service.Url = server + strSoapService;
                service.PreAuthenticate = true;

                metaservice = new MetadataService();
                metaservice.Url = server + strMetaService;
                metaservice.PreAuthenticate = true;

                // The exact value "Certificate" switches to the process's own Windows identity, so
                // the username and password are ignored. Any other value is passed on as the
                // authentication scheme name for the credential cache.
                if (mode.Equals("Certificate"))
                {
                    service.Credentials = CredentialCache.DefaultCredentials;
                    metaservice.Credentials = CredentialCache.DefaultCredentials;
                }
                else
                {
                    // The credential is registered under the "mscrmservices" prefix, so both
                    // service URLs below it match this one entry. The domain is passed as an empty
                    // string.
                    CredentialCache ccache = new CredentialCache();
                    ccache.Add(new Uri(server + "mscrmservices"),
                        mode, new NetworkCredential(username,
                        password, ""));
                    service.Credentials = ccache;
                    metaservice.Credentials = ccache;
                }

                // The WhoAmI call is the only thing that proves the URL and credentials work,
                // because setting up the proxies sends nothing to the server. A failure here is
                // caught below and marks the object as not connected.
                WhoAmIRequest userrequest = new WhoAmIRequest();
                WhoAmIResponse userresponse = (WhoAmIResponse)service.Execute(userrequest);
                success = true;
            }

            catch (WebException wex)
            {
                // The success flag is the connection state that IsConnected and Describe check
                // later. Clearing it here makes every later call fail until a connection attempt
                // succeeds.
                success = false;
                m_strExceptionMsg = ERR_MSG_NO_CONNECTION + "\n" + wex.Message;
                return false;
            }
            catch (System.Web.Services.Protocols.SoapException sex)
            {
                success = false;
                // The SOAP fault detail carries the server's own explanation, which is more useful
                // to the calling program than the generic fault message.
                m_strExceptionMsg = ERR_MSG_NO_CONNECTION + "\n" + sex.Detail.InnerText;
                return false;
            }
            // The answered WhoAmI call above has set the flag.
            return success;
        }

        /// <summary>
        /// Make the WS call to CRM to get the information in the fetch xml string
        /// </summary>
        /// <param name="strtmpFile">Name of the file containing the fetch xml; the results of the fetch are written back to it.</param>
        /// <returns>bool is successful</returns>
        public bool Fetch(string strtmpFile)
        {
            string strFetch = String.Empty;
            string strResults = String.Empty;

            if (!IsConnected())
                return false;

            // The file holds the fetch XML on the way in and is overwritten with the result XML on
            // the way out. The same path therefore works as both the request and the response.
            bool ret = ReadTmpFile(strtmpFile, ref strFetch, true);
            if (!ret)
                return false;

            try
            {
                strResults = service.Fetch(strFetch);
            }
            catch (System.Web.Services.Protocols.SoapException sex)
            {
                m_strExceptionMsg = sex.Message + "." + sex.Detail.InnerText + " Source: " + sex.Source;
                ret = false;
            }
            catch (Exception ex)
            {
                m_strExceptionMsg = ex.Message;
                ret = false;
            }

            // An empty result is treated as failure, and the file is left untouched. This also
            // covers both catch blocks above, since strResults stays empty when the call throws.
            if (strResults.Length == 0)
                ret = false;
            else
                ret = WriteTmpFile(strtmpFile, strResults, true);

            return ret;
        }
        /// <summary>
        /// Update a record in CRM
        /// </summary>
        /// <param name="entity">name of the entity we are updating</param>
        /// <param name="tmpFile">name of xmlfile containing the updates</param>
        /// <param name="mode">update mode which is insert or update</param>
        /// <param name="ownerid">id of the created record</param>
        /// <param name="errcode">error code returned from service</param>
        /// <param name="errmsg">error message returned from service</param>
        /// <returns>bool true if successful</returns>
        public bool Update(string entity, string tmpFile, string mode,
            ref string ownerid, ref string errcode, ref string errmsg)
        {
            if (!IsConnected())
            {
                m_strExceptionMsg = ERR_MSG_NO_CONNECTION;
                return false;
            }

            // The message is cleared up front, so after a successful update GetErrorMessage
            // returns an empty string instead of an error from an earlier call.
            m_strExceptionMsg = "";
            DynamicEntity de = new DynamicEntity();
            ArrayList alFields = new ArrayList();
 
            // read temp file, and get field values
            XmlTextReader reader = null;
            try
            {
                reader = new XmlTextReader(tmpFile);
                // Setting the resolver to null stops the reader from fetching external DTDs or
                // entities named in the input file.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    XmlNodeType nType = reader.NodeType;
                    // Only the direct children of the root element are read as fields. Each
                    // element name is used as the CRM attribute name, and its "type" and "nil"
                    // attributes select and fill the property. Example: <account><name
                    // type="String">Acme</name></account> gives a StringProperty called "name"
                    // with the value "Acme".
                    if (nType == XmlNodeType.Element && reader.Depth == 1)
                    {
                        string attrname = reader.Name;
                        string attrnil = reader.GetAttribute("nil");
                        string attrtype = reader.GetAttribute("type");
                        // The reader moves onto the element's child node so that reader.Value
                        // returns the text content. A self-closing element has none, so the
                        // reader stays on it and the value is empty.
                        if (!reader.IsEmptyElement)
                            reader.Read();

                        Property prop = getProperty(attrname, attrtype, attrnil, reader.Value);
                        if (prop != null)
                            alFields.Add(prop);
                    }
                }

                de.Name = entity;
                // The properties are sent in the order their elements appear in the file.
                de.Properties = (Property[])alFields.ToArray(typeof(Property));

                // The mode must match exactly and is case-sensitive. Only "insert" and "update"
                // are accepted.
                if (mode.Equals("insert"))
                {
                    Guid idret = service.Create(de);

                    // return the Guid value of the new record
                    ownerid = "{";
                    // The new id is returned in upper case inside braces, for example
                    // "{0F8FAD5B-D9CB-469F-A165-70867728950E}", which is the format the calling
                    // program expects.
                    ownerid += idret.ToString().ToUpper();
                    ownerid += "}";
                }
                else if (mode.Equals("update"))
                    service.Update(de);
                else
                {
                    m_strExceptionMsg = "Invalid record update mode.";
                    return false;
                }
            }
            catch (System.Web.Services.Protocols.SoapException sex)
            {
                string outerrcode = string.Empty;
                string outerrmsg = string.Empty;

                // The fault detail XML is parsed for separate code and description values, so the
                // caller can tell error types apart without parsing the message text.
                getErrCodeMsg(sex.Detail.InnerXml, ref outerrcode, ref outerrmsg);
                errcode = outerrcode;
                errmsg = outerrmsg;

                m_strExceptionMsg = sex.Message + sex.Detail.InnerText;
                return false;
            }
            catch (System.FormatException fex)
            {
                // A FormatException comes from parsing a numeric field value in the input file. No
                // server code exists for it, so "N/A" is returned as the code.
                errcode = "N/A";
                errmsg = fex.Message;
                m_strExceptionMsg = fex.Message;
                return false;
            }

            finally
            {
                reader.Close();
            }

            return true;
        }
        /// <summary>
        /// Deletes a record in CRM
        /// </summary>
        /// <param name="entity">name of the entity we are deleting</param>
        /// <param name="primaryKey">Primary Key string value in sh guid format</param>
        /// <returns>bool true if successful</returns>
        public bool Delete(string entity, string primaryKey, ref string errcode, ref string errmsg)
        {
            // Missing arguments return false without setting an error message, so GetErrorMessage
            // may still show an earlier error.
            if (entity == null || entity.Length == 0)
                return false;
            if (primaryKey == null || primaryKey.Length == 0)
                return false;

            if (!IsConnected())
            {
                m_strExceptionMsg = ERR_MSG_NO_CONNECTION;
                return false;
            }
            try
            {
                // The Guid constructor accepts the braced form that Update returns as well as the
                // bare form. Any other text throws a FormatException, which this method does not
                // catch.
                service.Delete(entity, new Guid(primaryKey));
            }
            catch (System.Web.Services.Protocols.SoapException sex)
            {
                string outerrcode = string.Empty;
                string outerrmsg = string.Empty;

                getErrCodeMsg(sex.Detail.InnerXml, ref outerrcode, ref outerrmsg);
                errcode = outerrcode;
                errmsg = outerrmsg;

                m_strExceptionMsg = sex.Message + "." + sex.Detail.InnerText;
                return false;
            }

            return true;
        }
        /// <summary>
        /// Get the meta data from the service, then write the output to a file
        /// </summary>
        /// <param name="strEntityName">the entity we want to describe</param>
        /// <param name="strOutFile">file to write the outputs to</param>
        /// <returns>bool true is successful</returns>
        public bool Describe(string strEntityName, string strOutFile)
        {
            // This checks the connection flag directly instead of calling IsConnected, so the
            // message set here is the generic no-connection text.
            if (!success)
            {
                m_strExceptionMsg = ERR_MSG_NO_CONNECTION;
                return false;
            }

            // flag to determine if describing a single entity or all
            bool bSingleEntity = false;

            // Without an entity name, only the entity list is requested, and attributes are
            // included only when a single entity is asked for. This keeps the all-entities request
            // small.
            MetadataFlags flags = MetadataFlags.EntitiesOnly;
            if (strEntityName.Length != 0)
            {
                bSingleEntity = true;
                flags |= MetadataFlags.IncludeAttributes;
            }

            XmlTextWriter writer = null;
            try
            {
                Metadata metadata = metaservice.RetrieveMetadata(flags);

                ColumnSet cs = new ColumnSet();

                using (StreamWriter sw = new StreamWriter(strOutFile))
                {
                    writer = new XmlTextWriter(sw);

                    // start the xml descriptions
                    writer.WriteStartDocument();
                    writer.WriteStartElement("Metadata");

                    // The server returns every entity either way, so a single entity is picked out
                    // here by an exact, case-sensitive name match.
                    for (int i = 0; i < metadata.Entities.Length; ++i)
                    {
                        EntityMetadata entity = metadata.Entities[i];
                        if (!bSingleEntity || entity.Name.CompareTo(strEntityName) == 0)
                        {
                            string strDescription = entity.Description;
                            // Entities whose description marks them as internal are left out of
                            // the output.
                            if (strDescription != null && strDescription.StartsWith("For internal use only"))
                                continue;

                            writer.WriteStartElement("Entity");
                            writer.WriteElementString("Name", entity.Name);
                            writer.WriteElementString("DisplayName", entity.DisplayName);
                            writer.WriteElementString("DisplayCollectionName", entity.DisplayCollectionName);
                            writer.WriteElementString("IsCustomEntity", entity.IsCustomEntity.ToString());
                            writer.WriteElementString("IsCustomizable", entity.IsCustomizable.ToString());
                            writer.WriteElementString("ReportViewName", entity.ReportViewName);
                            writer.WriteElementString("PrimaryField", entity.PrimaryField);
                            writer.WriteElementString("PrimaryKey", entity.PrimaryKey);

                            writer.WriteStartElement("Attributes");

                            // Entities asked for without their attributes come without the list.
                            if (entity.Attributes == null)
                                entity.Attributes = new AttributeMetadata[0];

                            // The column set is filled with every attribute name of the current
                            // entity as the loop runs, and it is rebuilt for each entity.
                            cs.Attributes = new string[entity.Attributes.Length];

                            // loop over attributes in entity
                            for (int j = 0; j < entity.Attributes.Length; j++)
                            {
                                AttributeMetadata attribute = entity.Attributes[j];
                                writer.WriteStartElement("Attribute");

                                writer.WriteElementString("Name", attribute.Name);
                                cs.Attributes[j] = attribute.Name;
                                writer.WriteElementString("Type", attribute.Type.ToString());
                                writer.WriteElementString("DisplayName", attribute.DisplayName);
                                writer.WriteElementString("IsCustomField", attribute.IsCustomField.ToString());
                                writer.WriteElementString("RequiredLevel", attribute.RequiredLevel.ToString());
                                writer.WriteElementString("ValidForCreate", attribute.ValidForCreate.ToString());
                                writer.WriteElementString("ValidForRead", attribute.ValidForRead.ToString());
                                writer.WriteElementString("ValidForUpdate", attribute.ValidForUpdate.ToString());

                                if (attribute.DefaultValue != null)
                                    writer.WriteElementString("DefaultValue", attribute.DefaultValue.ToString());

                                if (attribute.Description != null)
                                    writer.WriteElementString("Description", attribute.Description);

                                // The exact runtime type is compared, so only these listed
                                // metadata types get their extra elements. Any other attribute
                                // type is written with just the common fields.
                                Type t = attribute.GetType();
                                if (t == typeof(DecimalAttributeMetadata))
                                    writeDecimalAttribute((DecimalAttributeMetadata)attribute, writer);
                                else if (t == typeof(FloatAttributeMetadata))
                                    writeFloatAttribute((FloatAttributeMetadata)attribute, writer);
                                else if (t == typeof(IntegerAttributeMetadata))
                                    writeIntegerAttribute((IntegerAttributeMetadata)attribute, writer);
                                else if (t == typeof(MoneyAttributeMetadata))
                                    writeMoneyAttribute((MoneyAttributeMetadata)attribute, writer);
                                else if (t == typeof(PicklistAttributeMetadata))
                                    writePicklistAttribute((PicklistAttributeMetadata)attribute, writer);
                                else if (t == typeof(StateAttributeMetadata))
                                    writeStateAttribute((StateAttributeMetadata)attribute, writer);
                                else if (t == typeof(StatusAttributeMetadata))
                                    writeStatusAttribute((StatusAttributeMetadata)attribute, writer);
                                else if (t == typeof(StringAttributeMetadata))
                                    writeStringAttribute((StringAttributeMetadata)attribute, writer);

                                // This closes the Attribute element. The two calls after the loop
                                // close Attributes and then Entity, so the nesting stays balanced.
                                writer.WriteEndElement();
                            }

                            writer.WriteEndElement();
                            writer.WriteEndElement();
                        }
                    }

                    // This closes the Metadata root element opened before the loop.
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
            }

            catch (System.Web.Services.Protocols.SoapException ex)
            {
                m_strExceptionMsg = ex.Message + "." + ex.Detail.InnerText + " Source: " + ex.Source;
                return false;
            }

            finally
            {
                // Closing the XML writer also flushes and closes the underlying stream writer, so
                // the output file is complete even on an early return.
                if (writer != null)
                    writer.Close();
            }

            return true;
        }

        /// <summary>
        /// Get appropiate property type of the attribute value
        /// </summary>
        /// <param name="name">property name</param>
        /// <param name="type">type of property</param>
        /// <param name="val">attribute value</param>
        /// <returns>CRM property</returns>
        private Property getProperty(string name, string type, string nil, string val)
        {
            // The type names come from the "type" attribute in the input file and match exactly. A
            // missing or unknown type falls through to a plain string property.
            switch (type)
            {
                case "Boolean":
                    {
                        return CreateCrmBooleanProperty(name, nil, val);
                    }
                case "Customer":
                    {
                        return CreateCustomerProperty(name, nil, val);
                    }
                case "DateTime":
                    {
                        return CreateCrmDateTimeProperty(name, nil, val);
                    }
                case "Decimal":
                    {
                        return CreateCrmDecimalProperty(name, nil, val);
                    }

                case "EntityNameReference":
                    {
                        return CreateEntityNameReferenceProperty(name, nil, val);
                    }
                case "Float":
                    {
                        return CreateCrmFloatProperty(name, nil, val);
                    }
                case "Integer":
                    {
                        return CreateCrmNumberProperty(name, nil, val);
                    }
                case "Lookup":
                    {
                        return CreateLookupProperty(name, nil, val);
                    }
                case "Memo":
                    {
                        return CreateStringProperty(name, nil, val);
                    }
                case "Money":
                    {
                        return CreateCrmMoneyProperty(name, nil, val);
                    }
                case "Owner":
                    {
                        return CreateOwnerProperty(name, nil, val);
                    }
                case "PartyList":
                    {
                        return CreatePartyListProperty(name, nil, val);
                    }
                case "Picklist":
                    {
                        return CreatePicklistProperty(name, nil, val);
                    }
                case "PrimaryKey":
                    {
                        return CreateKeyProperty(name, nil, val);
                    }
                case "State":
                    {
                        return CreateStateProperty(name, nil, val);
                    }
                case "Status":
                    {
                        return CreateStatusProperty(name, nil, val);
                    }
                case "String":
                    {
                        return CreateStringProperty(name, nil, val);
                    }
                case "UniqueIdentifier":
                    {
                        return CreateUniqueIdentifierProperty(name, nil, val);
                    }
                default:
                    {
                        return CreateStringProperty(name, nil, val);
                    }
            }
        }

        /// <summary>
        /// Create an entity name reference property
        /// </summary>
        /// <param name="name">Name of the entity</param>
        /// <param name="val">value of the property node</param>
        /// <returns>EntityNameReferenceProperty</returns>
        private static EntityNameReferenceProperty CreateEntityNameReferenceProperty(string name, string nil, string val)
        {
            EntityNameReferenceProperty prop = new EntityNameReferenceProperty();
            prop.Name = name;

            EntityNameReference enref = new EntityNameReference();
            // A nil flag counts only when its value is exactly "true". Any other value uses the
            // element text.
            if (nil != null && nil.Equals("true"))
                enref.Value = "";
            else
                enref.Value = val;
            prop.Value = enref;
            return prop;
        }
       /// <summary>
        /// Create a CRM boolean type property and add it to the CRM entity
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="val">value of the property node</param>
        /// <returns>CrmBooleanproperty</returns>
        private static CrmBooleanProperty CreateCrmBooleanProperty(string name, string nil, string val)
        {
            CrmBooleanProperty prop = new CrmBooleanProperty();
            prop.Name = name;
            CrmBoolean crmbol = new CrmBoolean();
            // A nil value sets both IsNull and IsNullSpecified, because the serializer only sends
            // IsNull when the Specified flag is set.
            if (nil != null && nil.Equals("true"))
            {
                crmbol.IsNull = true;
                crmbol.IsNullSpecified = true;
            }
            else if (val.Equals("true"))
                crmbol.Value = true;
            else
                crmbol.Value = false;
            prop.Value = crmbol;
            return prop;
        }

        /// <summary>
        /// Create a CRM date time property type and add it to the CRM entity
        /// </summary>
        /// <param name="name">Name of property</param>
        /// <param name="val">Value of property</param>
        /// <returns>CrmDateTimeProperty</returns>
        private static CrmDateTimeProperty CreateCrmDateTimeProperty(string name, string nil, string val)
        {
            CrmDateTimeProperty prop = new CrmDateTimeProperty();
            prop.Name = name;
            CrmDateTime crmdt = new CrmDateTime();
            // A nil date is sent as an empty string, because CrmDateTime holds its value as text.
            if (nil != null && nil.Equals("true"))
                crmdt.Value = "";
            else
                crmdt.Value = val;

            prop.Value = crmdt;
            return prop;
        }
        /// <summary>
        /// Create the CRM Decimal property
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="val">value of property read from xml file</param>
        /// <returns> CrmDecimalProperty</returns>
        private static CrmDecimalProperty CreateCrmDecimalProperty(string name, string nil, string val)
        {
            CrmDecimalProperty prop = new CrmDecimalProperty();
            prop.Name = name;
            CrmDecimal crmdec = new CrmDecimal();
            if (nil != null && nil.Equals("true"))
            {
                crmdec.IsNull = true;
                crmdec.IsNullSpecified = true;
            }
            else
                crmdec.Value = Decimal.Parse(val);
            prop.Value = crmdec;
            return prop;
        }
        /// <summary>
        /// Create the CRM float CrmFloat Property
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="val">value of property read from xml file</param>
        /// <returns>CrmFloatProperty</returns>
        private static CrmFloatProperty CreateCrmFloatProperty(string name, string nil, string val)
        {
            CrmFloatProperty prop = new CrmFloatProperty();
            prop.Name = name;
            CrmFloat crmflt = new CrmFloat();
            if (nil != null && nil.Equals("true"))
            {
                crmflt.IsNull = true;
                crmflt.IsNullSpecified = true;
            }
            else
                crmflt.Value = float.Parse(val);
            prop.Value = crmflt;
            return prop;
        }
        /// <summary>
        /// Create the CRM string CrmString Property
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="val">value of property read from xml file</param>
        /// <returns>StringProperty</returns>
        private static StringProperty CreateStringProperty(string name, string nil, string val)
        {
            StringProperty prop = new StringProperty();
            prop.Name = name;
            if (nil != null && nil.Equals("true"))
                prop.Value = "";
            else
                prop.Value = val;

            return prop;
        }
        /// <summary>
        /// Create the CRM money CrmMoney Property
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="val">value of property read from xml file</param>
        /// <returns>CrmMoneyProperty</returns>
        private static CrmMoneyProperty CreateCrmMoneyProperty(string name, string nil, string val)
        {
            CrmMoneyProperty prop = new CrmMoneyProperty();
            prop.Name = name;
            CrmMoney crmmon = new CrmMoney();
            if (nil != null && nil.Equals("true"))
            {
                crmmon.IsNull = true;
                crmmon.IsNullSpecified = true;
            }
            else
                crmmon.Value = Decimal.Parse(val);
            prop.Value = crmmon;
            return prop;
        }
        /// <summary>
        /// Create the CRM Picklist Property
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="val">value of property read from xml file</param>
        /// <returns>PicklistProperty</returns>
        private static PicklistProperty CreatePicklistProperty(string name, string nil, string val)
        {
            PicklistProperty prop = new PicklistProperty();
            prop.Name = name;
            Picklist crmpt = new Picklist();
            if (nil != null && nil.Equals("true"))
            {
                crmpt.IsNull = true;
                crmpt.IsNullSpecified = true;
            }
            else
                crmpt.Value = Int32.Parse(val);
            prop.Value = crmpt;
            return prop;
        }

        /// <summary>
        /// Create the CRM party list Property
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="val">id of the party read from xml file</param>
        /// <returns>DynamicEntityArrayProperty</returns>
        private static DynamicEntityArrayProperty CreatePartyListProperty(string name, string nil, string val)
        {
            DynamicEntityArrayProperty prop = new DynamicEntityArrayProperty();
            prop.Name = name;
            // A nil party list is sent empty. Otherwise the value is the id of the one party,
            // sent as an activity party that looks it up.
            if (nil != null && nil.Equals("true"))
                prop.Value = new DynamicEntity[0];
            else
            {
                DynamicEntity party = new DynamicEntity();
                party.Name = "activityparty";
                party.Properties = new Property[] { CreateLookupProperty("partyid", nil, val) };
                prop.Value = new DynamicEntity[] { party };
            }
            return prop;
        }

        /// <summary>
        /// Create the CRM State Property
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="val">value of property read from xml file</param>
        /// <returns>StateProperty</returns>
        private static StateProperty CreateStateProperty(string name, string nil, string val)
        {
            StateProperty prop = new StateProperty();
            prop.Name = name;
            // A nil state is sent as an empty string, because StateProperty holds its value as
            // text.
            if (nil != null && nil.Equals("true"))
                prop.Value = "";
            else
                prop.Value = val;

            return prop;
        }
        /// <summary>
        /// Create the CRM Status Property
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="val">value of property read from xml file</param>
        /// <returns>StatusProperty</returns>
        private static StatusProperty CreateStatusProperty(string name, string nil, string val)
        {
            StatusProperty prop = new StatusProperty();
            prop.Name = name;
            Status crmst = new Status();
            if (nil != null && nil.Equals("true"))
            {
                crmst.IsNull = true;
                crmst.IsNullSpecified = true;
            }
            else
                crmst.Value = Int32.Parse(val);
            prop.Value = crmst;
            return prop;
        }

        /// <summary>
        /// Create the CRM number CrmNumver Property
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="val">value of property read from xml file</param>
        /// <returns>CrmNumberProperty</returns>
        private static CrmNumberProperty CreateCrmNumberProperty(string name, string nil, string val)
        {
            CrmNumberProperty prop = new CrmNumberProperty();
            prop.Name = name;
            CrmNumber crmint = new CrmNumber();
            if (nil != null && nil.Equals("true"))
            {
                crmint.IsNull = true;
                crmint.IsNullSpecified = true;
            }
            else
                crmint.Value = Int32.Parse(val);
            prop.Value = crmint;
            return prop;
        }

        /// <summary>
        /// Create the CRM Customer Property
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="val">value of property read from xml file</param>
        /// <returns>CustomerProperty</returns>
        private static CustomerProperty CreateCustomerProperty(string name, string nil, string val)
        {
            CustomerProperty prop = new CustomerProperty();
            prop.Name = name;
            Customer crmcust = new Customer();
            if (nil != null && nil.Equals("true"))
            {
                crmcust.IsNull = true;
                crmcust.IsNullSpecified = true;
            }
            else
                crmcust.Value = new Guid(val);
            prop.Value = crmcust;
            return prop;
        }

        /// <summary>
        /// Create the CRM Lookup Property
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="val">value of property read from xml file</param>
        /// <returns>LookupProperty</returns>
        private static LookupProperty CreateLookupProperty(string name, string nil, string val)
        {
            LookupProperty prop = new LookupProperty();
            prop.Name = name;
            Lookup crmlook = new Lookup();
            if (nil != null && nil.Equals("true"))
            {
                crmlook.IsNull = true;
                crmlook.IsNullSpecified = true;
            }
            else
                crmlook.Value = new Guid(val);
            prop.Value = crmlook;
            return prop;
        }

        /// <summary>
        /// Create the CRM Owner Property
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="val">value of property read from xml file</param>
        /// <returns>OwnerProperty</returns>
        private static OwnerProperty CreateOwnerProperty(string name, string nil, string val)
        {
            OwnerProperty prop = new OwnerProperty();
            prop.Name = name;
            Owner crmown = new Owner();
            if (nil != null && nil.Equals("true"))
            {
                crmown.IsNull = true;
                crmown.IsNullSpecified = true;
            }
            else
                crmown.Value = new Guid(val);
            prop.Value = crmown;
            return prop;
        }

        /// <summary>
        /// Create the CRM Key Property
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="val">value of property read from xml file</param>
        /// <returns>KeyProperty</returns>
        private static KeyProperty CreateKeyProperty(string name, string nil, string val)
        {
            KeyProperty prop = new KeyProperty();
            prop.Name = name;
            Key crmkey = new Key();
            if (nil != null && nil.Equals("true"))
            {
                crmkey.IsNull = true;
                crmkey.IsNullSpecified = true;
            }
            else
                crmkey.Value = new Guid(val);
            prop.Value = crmkey;
            return prop;
        }

        /// <summary>
        /// Create the CRM UniqueIdentifier Property
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="val">value of property read from xml file</param>
        /// <returns>UniqueIdentifierProperty</returns>
        private static UniqueIdentifierProperty CreateUniqueIdentifierProperty(string name, string nil, string val)
        {
            UniqueIdentifierProperty prop = new UniqueIdentifierProperty();
            prop.Name = name;
            UniqueIdentifier crmuid = new UniqueIdentifier();
            if (nil != null && nil.Equals("true"))
            {
                crmuid.IsNull = true;
                crmuid.IsNullSpecified = true;
            }
            else
                crmuid.Value = new Guid(val);
            prop.Value = crmuid;
            return prop;
        }

        /// <summary>
        /// Open the temporary transaction file for read
        /// </summary>
        /// <returns>bool on success and failure</returns>
        private bool OpenTmpFileForRead(string tmpfile)
        {
            try
            {
                // The reader is kept in a field so that CloseTmpFile can release it later.
                m_strmReader = new StreamReader(tmpfile);
            }
            catch (Exception ex)
            {
                m_strExceptionMsg = ex.Message;
                return false;
            }

            return true;
        }
        /// <summary>
        /// Open the temporary transaction file for write
        /// </summary>
        /// <returns>bool on success and failure</returns>
        private bool OpenTmpFileForWrite(string tmpfile)
        {
            try
            {
                m_strmWriter = new StreamWriter(tmpfile);
            }
            catch (Exception ex)
            {
                m_strExceptionMsg = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Close the temporary transaction file
        /// </summary>
        /// <returns>bool on success and failure</returns>
        private bool CloseTmpFile(string tmpfile)
        {
            try
            {
                // The writer is not open yet when the first fetch closes its input file.
                m_strmReader.Close();
                if (m_strmWriter != null)
                    m_strmWriter.Close();
            }
            catch (Exception ex)
            {
                m_strExceptionMsg = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// The the error code and message from the sosap error element
        /// </summary>
        /// <param name="errxml">soap error xml</param>
        /// <param name="errcode">error code returned from xml</param>
        /// <param name="errmsg">text returned from xml</param>
        private void getErrCodeMsg(string errxml, ref string errcode, ref string errmsg)
        {
            // The detail XML is read as a fragment, and its depth-1 "code" and "description"
            // elements supply the two outputs. Any other elements are ignored.
            StringReader sr = new StringReader(errxml);
            XmlTextReader reader = new XmlTextReader(sr);
            reader.XmlResolver = null;

            while (reader.Read())
            {
                XmlNodeType nType = reader.NodeType;
                if (nType == XmlNodeType.Element && reader.Depth == 1)
                {
                    string attrname = reader.Name;
                    // The reader moves to the element's text node before reading the value. An
                    // empty element leaves reader.Value empty or reads the next node instead.
                    reader.Read();
                    if (attrname.Equals("code"))
                        errcode = reader.Value;
                    else if (attrname.Equals("description"))
                        errmsg = reader.Value;
                }
            }
            reader.Close();
        }

        /// <summary>
        /// Read the contents of the temporary file
        /// </summary>
        /// <param name="strReturn">output the file contents as a string</param>
        /// <returns>bool true if successful</returns>
        private bool ReadTmpFile(string tempfile, ref string strReturn, bool bCloseFile)
        {
            bool bRet = true;

            if (!OpenTmpFileForRead(tempfile))
                return false;

            try
            {
                strReturn = m_strmReader.ReadToEnd();
            }
            catch (Exception ex)
            {
                m_strExceptionMsg = ex.Message;
                bRet = false;
            }
            // When bCloseFile is false, the stream stays open in the field for later calls. Fetch
            // always passes true.
            if (bCloseFile)
                CloseTmpFile(tempfile);

            return bRet;
        }
        /// <summary>
        /// Write contents to the temporary file
        /// </summary>
        /// <param name="strInput">the string contents we are writing</param>
        /// <returns>bool true if successful</returns>
        private bool WriteTmpFile(string tmpfile, string strInput, bool bCloseFile)
        {
            bool bRet = true;

            if (!OpenTmpFileForWrite(tmpfile))
                return false;

            try
            {
                m_strmWriter.Write(strInput);
            }
            catch (Exception ex)
            {
                m_strExceptionMsg = ex.Message;
                bRet = false;
            }

            // The file has to be closed for the written text to be flushed to disk.
            if (bCloseFile)
                CloseTmpFile(tmpfile);

            return bRet;
        }

        /// <summary>
        /// Get the last error message
        /// </summary>
        /// <returns>error message string</returns>
        public string GetErrorMessage()
        {
            return m_strExceptionMsg;
        }

        /// <summary>
        /// Determines if there is a valid connection to a server
        /// </summary>
        /// <returns>bool true if successful</returns>
        private bool IsConnected()
        {
            // This reflects only the result of the last SetConnectionInfo call. It does not
            // contact the server.
            if (!success)
                m_strExceptionMsg = "CRM server connection information is not valid.";
            return success;
        }

        #region Meta Data functions

        /// <summary>
        /// Writes the decimal attribute information
        /// </summary>
        /// <param name="attribute"></param>
        /// <param name="writer"></param>
        private static void writeDecimalAttribute(DecimalAttributeMetadata attribute, XmlTextWriter writer)
        {
            writer.WriteElementString("MinValue", attribute.MinValue.ToString());
            writer.WriteElementString("MaxValue", attribute.MaxValue.ToString());
            writer.WriteElementString("Precision", attribute.Precision.ToString());
        }
        /// <summary>
        /// Writes the float attribute information
        /// </summary>
        /// <param name="attribute"></param>
        /// <param name="writer"></param>
        private static void writeFloatAttribute(FloatAttributeMetadata attribute, XmlTextWriter writer)
        {
            writer.WriteElementString("MinValue", attribute.MinValue.ToString());
            writer.WriteElementString("MaxValue", attribute.MaxValue.ToString());
            writer.WriteElementString("Precision", attribute.Precision.ToString());
        }
        /// <summary>
        /// Writes the integer attribute information
        /// </summary>
        /// <param name="attribute"></param>
        /// <param name="writer"></param>
        private static void writeIntegerAttribute(IntegerAttributeMetadata attribute, XmlTextWriter writer)
        {
            writer.WriteElementString("MinValue", attribute.MinValue.ToString());
            writer.WriteElementString("MaxValue", attribute.MaxValue.ToString());
        }

        /// <summary>
        /// Writes the money attribute information
        /// </summary>
        /// <param name="attribute"></param>
        /// <param name="writer"></param>
        private static void writeMoneyAttribute(MoneyAttributeMetadata attribute, XmlTextWriter writer)
        {
            writer.WriteElementString("MinValue", attribute.MinValue.ToString());
            writer.WriteElementString("MaxValue", attribute.MaxValue.ToString());
            writer.WriteElementString("Precision", attribute.Precision.ToString());
        }
        /// <summary>
        /// Writes the picklist attribute information
        /// </summary>
        /// <param name="attribute"></param>
        /// <param name="writer"></param>
        private static void writePicklistAttribute(PicklistAttributeMetadata attribute, XmlTextWriter writer)
        {
            // NextValue is written under the element name MinValue, which is the name that readers
            // of this output file look for.
            writer.WriteElementString("MinValue", attribute.NextValue.ToString());

            writer.WriteStartElement("Options");
            for (int i = 0; i < attribute.Options.Length; i++)
            {
                writer.WriteStartElement("Option");
                writer.WriteElementString("OptionValue", attribute.Options[i].OptionValue.ToString());
                writer.WriteElementString("Description", attribute.Options[i].Description);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

        }
        /// <summary>
        /// Writes the State attribute information
        /// </summary>
        /// <param name="attribute"></param>
        /// <param name="writer"></param>
        private static void writeStateAttribute(StateAttributeMetadata attribute, XmlTextWriter writer)
        {
            writer.WriteStartElement("Options");
            for (int i = 0; i < attribute.Options.Length; i++)
            {
                writer.WriteStartElement("Option");
                writer.WriteElementString("OptionValue", attribute.Options[i].OptionValue.ToString());
                writer.WriteElementString("Description", attribute.Options[i].Description);
                // Each state option also records the status that a record gets by default in that
                // state.
                writer.WriteElementString("DefaultStatus", attribute.Options[i].DefaultStatus.ToString());

                writer.WriteEndElement();
            }
            writer.WriteEndElement();

        }

        /// <summary>
        /// Writes the Status attribute information
        /// </summary>
        /// <param name="attribute"></param>
        /// <param name="writer"></param>
        private static void writeStatusAttribute(StatusAttributeMetadata attribute, XmlTextWriter writer)
        {
            writer.WriteElementString("MinValue", attribute.NextValue.ToString());

            writer.WriteStartElement("Options");
            for (int i = 0; i < attribute.Options.Length; i++)
            {
                writer.WriteStartElement("Option");
                writer.WriteElementString("OptionValue", attribute.Options[i].OptionValue.ToString());
                writer.WriteElementString("Description", attribute.Options[i].Description);
                // Each status option also records the state it belongs to.
                writer.WriteElementString("State", attribute.Options[i].State.ToString());

                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the string attribute information
        /// </summary>
        /// <param name="attribute"></param>
        /// <param name="writer"></param>
        private static void writeStringAttribute(StringAttributeMetadata attribute, XmlTextWriter writer)
        {
            writer.WriteElementString("MaxLength", attribute.MaxLength.ToString());
        }

    #endregion

    }

}
