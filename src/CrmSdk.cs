// The client proxy of the CRM 3.0 server's crmservice.asmx, holding only the members that
// DjMCrmComObjImpl calls. SOAP 1.1, document/literal, serialized by XmlSerializer.
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace DJMsCrmComObj3.CrmSdk
{
    /// <summary>
    /// Binding for the CRM web service; every method below posts to Url with a SOAPAction of Ns
    /// followed by the method name.
    /// </summary>
    [WebServiceBinding(Name = "CrmServiceSoap", Namespace = CrmService.Ns)]
    public class CrmService : SoapHttpClientProtocol
    {
        public const string Ns = "http://tempuri.org/crm/2006/WebServices";

        /// <summary>
        /// Request and Response are abstract, so the body always carries an xsi:type that names the
        /// concrete class, such as WhoAmIRequest.
        /// </summary>
        [SoapDocumentMethod(Ns + "/Execute", RequestNamespace = Ns, ResponseNamespace = Ns,
            Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public Response Execute(Request request)
        {
            return (Response)Invoke("Execute", new object[] { request })[0];
        }

        /// <summary>
        /// The FetchXML query goes out as a plain string element and the resultset comes back as
        /// one escaped string, not as typed objects.
        /// </summary>
        [SoapDocumentMethod(Ns + "/Fetch", RequestNamespace = Ns, ResponseNamespace = Ns,
            Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string Fetch(string fetchXml)
        {
            return (string)Invoke("Fetch", new object[] { fetchXml })[0];
        }

        /// <summary>
        /// The created record's key is read back from the CreateResult text as a Guid.
        /// </summary>
        [SoapDocumentMethod(Ns + "/Create", RequestNamespace = Ns, ResponseNamespace = Ns,
            Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public Guid Create(BusinessEntity entity)
        {
            return (Guid)Invoke("Create", new object[] { entity })[0];
        }

        /// <summary>
        /// Nothing is returned on success; a SOAP fault from the server surfaces from Invoke as a
        /// SoapException.
        /// </summary>
        [SoapDocumentMethod(Ns + "/Update", RequestNamespace = Ns, ResponseNamespace = Ns,
            Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void Update(BusinessEntity entity)
        {
            Invoke("Update", new object[] { entity });
        }

        /// <summary>
        /// The two arguments become the child elements entityName and id of the wrapped Delete
        /// element, in that order.
        /// </summary>
        [SoapDocumentMethod(Ns + "/Delete", RequestNamespace = Ns, ResponseNamespace = Ns,
            Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void Delete(string entityName, Guid id)
        {
            Invoke("Delete", new object[] { entityName, id });
        }
    }

    /// <summary>
    /// WhoAmIRequest is the only request type that can be sent, since it is the only subclass
    /// registered for the serializer.
    /// </summary>
    [XmlInclude(typeof(WhoAmIRequest))]
    public abstract class Request { }

    public class WhoAmIRequest : Request { }

    [XmlInclude(typeof(WhoAmIResponse))]
    public abstract class Response { }

    public class WhoAmIResponse : Response
    {
        /// <summary>
        /// Read from the UserId child of the ExecuteResult element.
        /// </summary>
        public Guid UserId;
    }

    [XmlInclude(typeof(DynamicEntity))]
    public abstract class BusinessEntity { }

    public class DynamicEntity : BusinessEntity
    {
        /// <summary>
        /// Written as a Name attribute on the entity element rather than as a child element.
        /// </summary>
        [XmlAttribute]
        public string Name;
        /// <summary>
        /// Each property is written with an xsi:type naming its subclass, so the server can tell
        /// how to read its Value.
        /// </summary>
        public Property[] Properties;
    }

    /// <summary>
    /// Every property subclass that may be placed in Properties must be listed here; the seventeen
    /// listed match the seventeen classes below, and a new one needs a new XmlInclude.
    /// </summary>
    [XmlInclude(typeof(StringProperty)), XmlInclude(typeof(CrmBooleanProperty)), XmlInclude(typeof(CrmDateTimeProperty)),
     XmlInclude(typeof(CrmDecimalProperty)), XmlInclude(typeof(CrmFloatProperty)), XmlInclude(typeof(CrmMoneyProperty)),
     XmlInclude(typeof(CrmNumberProperty)), XmlInclude(typeof(PicklistProperty)), XmlInclude(typeof(StateProperty)),
     XmlInclude(typeof(StatusProperty)), XmlInclude(typeof(EntityNameReferenceProperty)), XmlInclude(typeof(CustomerProperty)),
     XmlInclude(typeof(LookupProperty)), XmlInclude(typeof(OwnerProperty)), XmlInclude(typeof(KeyProperty)),
     XmlInclude(typeof(UniqueIdentifierProperty)), XmlInclude(typeof(DynamicEntityArrayProperty))]
    public abstract class Property
    {
        /// <summary>
        /// The attribute name of the field, written as an XML attribute beside the xsi:type.
        /// </summary>
        [XmlAttribute]
        public string Name;
    }

    /// <summary>
    /// StringProperty and StateProperty carry their values as plain text, while StatusProperty and
    /// PicklistProperty carry integers.
    /// </summary>
    public class StringProperty : Property { public string Value; }
    public class StateProperty : Property { public string Value; }
    public class CrmBooleanProperty : Property { public CrmBoolean Value; }
    public class CrmDateTimeProperty : Property { public CrmDateTime Value; }
    public class CrmDecimalProperty : Property { public CrmDecimal Value; }
    public class CrmFloatProperty : Property { public CrmFloat Value; }
    public class CrmMoneyProperty : Property { public CrmMoney Value; }
    public class CrmNumberProperty : Property { public CrmNumber Value; }
    public class PicklistProperty : Property { public Picklist Value; }
    public class StatusProperty : Property { public Status Value; }
    public class EntityNameReferenceProperty : Property { public EntityNameReference Value; }
    public class CustomerProperty : Property { public Customer Value; }
    public class LookupProperty : Property { public Lookup Value; }
    public class OwnerProperty : Property { public Owner Value; }
    public class KeyProperty : Property { public Key Value; }
    public class UniqueIdentifierProperty : Property { public UniqueIdentifier Value; }
    /// <summary>
    /// Holds nested DynamicEntity records, each with its own Name and Properties.
    /// </summary>
    public class DynamicEntityArrayProperty : Property { public DynamicEntity[] Value; }

    // Each value sends IsNull only when IsNullSpecified is set, the serializer's rule for a
    // member named XSpecified.
    public class CrmBoolean
    {
        /// <summary>
        /// With XmlText on a value type, the text is always written, for example 0 for an IsNull
        /// number, so a reader must check IsNull before the text, as the stub server does.
        /// </summary>
        [XmlAttribute] public bool IsNull;
        [XmlIgnore] public bool IsNullSpecified;
        [XmlText] public bool Value;
    }

    public class CrmDateTime
    {
        /// <summary>
        /// The date is passed through as text, so its format is whatever the caller sends, for
        /// example 2026-01-02T03:04:05.
        /// </summary>
        [XmlText] public string Value;
    }

    public class CrmDecimal
    {
        [XmlAttribute] public bool IsNull;
        [XmlIgnore] public bool IsNullSpecified;
        /// <summary>
        /// Written by XmlConvert in invariant form, so 1.2345 goes out with a dot whatever the
        /// machine's culture.
        /// </summary>
        [XmlText] public decimal Value;
    }

    public class CrmFloat
    {
        [XmlAttribute] public bool IsNull;
        [XmlIgnore] public bool IsNullSpecified;
        /// <summary>
        /// Single precision, unlike CrmDecimal and CrmMoney, which use decimal.
        /// </summary>
        [XmlText] public float Value;
    }

    public class CrmMoney
    {
        [XmlAttribute] public bool IsNull;
        [XmlIgnore] public bool IsNullSpecified;
        /// <summary>
        /// Decimal text, such as 99.95, is sent without rounding to the field's precision.
        /// </summary>
        [XmlText] public decimal Value;
    }

    public class CrmNumber
    {
        [XmlAttribute] public bool IsNull;
        [XmlIgnore] public bool IsNullSpecified;
        [XmlText] public int Value;
    }

    public class Picklist
    {
        [XmlAttribute] public bool IsNull;
        [XmlIgnore] public bool IsNullSpecified;
        [XmlText] public int Value;
    }

    public class Status
    {
        [XmlAttribute] public bool IsNull;
        [XmlIgnore] public bool IsNullSpecified;
        [XmlText] public int Value;
    }

    public class EntityNameReference
    {
        [XmlText] public string Value;
    }

    public class Customer
    {
        [XmlAttribute] public bool IsNull;
        [XmlIgnore] public bool IsNullSpecified;
        /// <summary>
        /// XmlSerializer writes a Guid in lower-case hyphenated form without braces, such as
        /// 00000000-0000-0000-0000-000000000000, which is the form the server sees for keys and
        /// references.
        /// </summary>
        [XmlText] public Guid Value;
    }

    public class Lookup
    {
        [XmlAttribute] public bool IsNull;
        [XmlIgnore] public bool IsNullSpecified;
        [XmlText] public Guid Value;
    }

    public class Owner
    {
        [XmlAttribute] public bool IsNull;
        [XmlIgnore] public bool IsNullSpecified;
        [XmlText] public Guid Value;
    }

    public class Key
    {
        [XmlAttribute] public bool IsNull;
        [XmlIgnore] public bool IsNullSpecified;
        [XmlText] public Guid Value;
    }

    public class UniqueIdentifier
    {
        [XmlAttribute] public bool IsNull;
        [XmlIgnore] public bool IsNullSpecified;
        [XmlText] public Guid Value;
    }

    public class ColumnSet
    {
        /// <summary>
        /// A list of attribute names, serialized as one child element per name.
        /// </summary>
        public string[] Attributes;
    }
}
