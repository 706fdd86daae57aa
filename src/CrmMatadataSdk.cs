// The client proxy of the CRM 3.0 server's metadataservice.asmx, holding only the members that
// DjMCrmComObjImpl.Describe reads. SOAP 1.1, document/literal, serialized by XmlSerializer.
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace DJMsCrmComObj3.CrmMatadataSdk
{
    /// <summary>
    /// SoapHttpClientProtocol posts each call to its Url; Invoke serializes the arguments into the
    /// SOAP 1.1 body under the namespace Ns.
    /// </summary>
    [WebServiceBinding(Name = "MetadataServiceSoap", Namespace = MetadataService.Ns)]
    public class MetadataService : SoapHttpClientProtocol
    {
        public const string Ns = "http://tempuri.org/crm/2006/MetadataService";

        /// <summary>
        /// With the Wrapped style, the request body is a RetrieveMetadata element in Ns with a
        /// flags child, and the SOAPAction header is Ns followed by /RetrieveMetadata.
        /// </summary>
        [SoapDocumentMethod(Ns + "/RetrieveMetadata", RequestNamespace = Ns, ResponseNamespace = Ns,
            Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public Metadata RetrieveMetadata(MetadataFlags flags)
        {
            // Invoke returns the out values with the return value first, so index 0 holds the
            // deserialized Metadata.
            return (Metadata)Invoke("RetrieveMetadata", new object[] { flags })[0];
        }
    }

    /// <summary>
    /// Because of Flags, XmlSerializer writes a combined value as space-separated names, such as
    /// "EntitiesOnly IncludeAttributes"; the stub server only looks for the text IncludeAttributes
    /// in it.
    /// </summary>
    [Flags]
    public enum MetadataFlags
    {
        /// <summary>
        /// Powers of two, so the values can be combined without overlapping.
        /// </summary>
        EntitiesOnly = 1,
        IncludeAttributes = 2,
    }

    // The names are the field types that DjMCrmComObjImpl.getProperty switches on, so a Type
    // written by Describe can be handed back as the type of an Update field.
    public enum AttributeType
    {
        /// <summary>
        /// XmlSerializer reads these as text names, so a type name the service sends that is not
        /// listed here makes deserialization fail.
        /// </summary>
        Boolean, Customer, DateTime, Decimal, EntityNameReference, Float, Integer, Lookup, Memo,
        Money, Owner, PartyList, Picklist, PrimaryKey, State, Status, String, UniqueIdentifier,
    }

    public class Metadata
    {
        public EntityMetadata[] Entities;
    }

    public class EntityMetadata
    {
        public string Name;
        public string DisplayName;
        public string DisplayCollectionName;
        public string Description;
        public bool IsCustomEntity;
        public bool IsCustomizable;
        public string ReportViewName;
        public string PrimaryField;
        public string PrimaryKey;
        /// <summary>
        /// Stays null when the response has no Attributes element, as with a request that did not
        /// ask for IncludeAttributes.
        /// </summary>
        public AttributeMetadata[] Attributes;
    }

    /// <summary>
    /// Each subclass must be listed here so that an element whose xsi:type names it deserializes
    /// into that subclass with its extra fields; a subclass left out cannot be read.
    /// </summary>
    [XmlInclude(typeof(DecimalAttributeMetadata)), XmlInclude(typeof(FloatAttributeMetadata)),
     XmlInclude(typeof(IntegerAttributeMetadata)), XmlInclude(typeof(MoneyAttributeMetadata)),
     XmlInclude(typeof(PicklistAttributeMetadata)), XmlInclude(typeof(StateAttributeMetadata)),
     XmlInclude(typeof(StatusAttributeMetadata)), XmlInclude(typeof(StringAttributeMetadata))]
    public class AttributeMetadata
    {
        public string Name;
        public AttributeType Type;
        public string DisplayName;
        public string Description;
        public bool IsCustomField;
        /// <summary>
        /// Kept as text rather than an enum, so any level name the service sends is accepted.
        /// </summary>
        public string RequiredLevel;
        public bool ValidForCreate;
        public bool ValidForRead;
        public bool ValidForUpdate;
        public string DefaultValue;
    }

    public class DecimalAttributeMetadata : AttributeMetadata
    {
        public decimal MinValue;
        public decimal MaxValue;
        public int Precision;
    }

    public class FloatAttributeMetadata : AttributeMetadata
    {
        public double MinValue;
        public double MaxValue;
        public int Precision;
    }

    public class IntegerAttributeMetadata : AttributeMetadata
    {
        public int MinValue;
        public int MaxValue;
    }

    public class MoneyAttributeMetadata : AttributeMetadata
    {
        /// <summary>
        /// Money limits are double here, while the CrmMoney value sent in an update is a decimal.
        /// </summary>
        public double MinValue;
        public double MaxValue;
        public int Precision;
    }

    public class PicklistAttributeMetadata : AttributeMetadata
    {
        /// <summary>
        /// Picklist and status lists carry the option numbers and their descriptions, so a caller
        /// can map a stored integer back to its label.
        /// </summary>
        public int NextValue;
        public Option[] Options;
    }

    public class StateAttributeMetadata : AttributeMetadata
    {
        /// <summary>
        /// StateOption adds DefaultStatus and StatusOption adds State, which ties each status back
        /// to its state.
        /// </summary>
        public StateOption[] Options;
    }

    public class StatusAttributeMetadata : AttributeMetadata
    {
        public int NextValue;
        public StatusOption[] Options;
    }

    public class StringAttributeMetadata : AttributeMetadata
    {
        public int MaxLength;
    }

    public class Option
    {
        /// <summary>
        /// The stored integer of a picklist, state or status; Description is its label.
        /// </summary>
        public int OptionValue;
        public string Description;
    }

    public class StateOption : Option
    {
        public int DefaultStatus;
    }

    public class StatusOption : Option
    {
        public int State;
    }
}
