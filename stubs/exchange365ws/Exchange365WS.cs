// Stand-in for the Exchange web service's generated client proxy: the FindItem call and the types it carries.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Exchange365WS
{
	/// <summary>
	/// The EWS type lists many distinguished folders, such as inbox and contacts; this stub has
	/// only calendar.
	/// </summary>
	public enum DistinguishedFolderIdNameType { calendar }

	public enum DefaultShapeNamesType { IdOnly, Default, AllProperties }

	public enum ItemQueryTraversalType { Shallow, SoftDeleted, Associated }

	public enum DateTimePrecisionType { Seconds, Milliseconds }

	public enum ResponseClassType { Success, Warning, Error }

	public abstract class BaseFolderIdType { }

	public class DistinguishedFolderIdType : BaseFolderIdType
	{
		public DistinguishedFolderIdNameType Id { get; set; }
	}

	public abstract class BasePagingType
	{
		public int MaxEntriesReturned { get; set; }
		public bool MaxEntriesReturnedSpecified { get; set; }
	}

	public class CalendarViewType : BasePagingType
	{
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
	}

	public class ItemResponseShapeType
	{
		public DefaultShapeNamesType BaseShape { get; set; }
	}

	/// <summary>
	/// The EWS FindItem request also carries restriction, sort order and grouping fields, which
	/// this stub lacks.
	/// </summary>
	public class FindItemType
	{
		public BaseFolderIdType[] ParentFolderIds { get; set; }
		public ItemQueryTraversalType Traversal { get; set; }
		public BasePagingType Item { get; set; }
		public ItemResponseShapeType ItemShape { get; set; }
	}

	public class ItemIdType
	{
		public string Id { get; set; }
	}

	public class ItemType
	{
		public ItemIdType ItemId { get; set; }
		public string Subject { get; set; }
		public string[] Categories { get; set; }
	}

	public class CalendarItemType : ItemType
	{
		public DateTime Start { get; set; }
		public DateTime End { get; set; }
		public bool IsAllDayEvent { get; set; }
		public string Location { get; set; }
	}

	public class ArrayOfRealItemsType
	{
		public ItemType[] Items { get; set; }
	}

	public class FindItemParentType
	{
		public object Item { get; set; }
	}

	public class ResponseMessageType
	{
		public ResponseClassType ResponseClass { get; set; }
		public string ResponseCode { get; set; }
		public string MessageText { get; set; }
	}

	public class FindItemResponseMessageType : ResponseMessageType
	{
		public FindItemParentType RootFolder { get; set; }
	}

	public class ArrayOfResponseMessagesType
	{
		public ResponseMessageType[] Items { get; set; }
	}

	public class BaseResponseMessageType
	{
		public ArrayOfResponseMessagesType ResponseMessages { get; set; }
	}

	public class FindItemResponseType : BaseResponseMessageType { }

	[MessageContract(IsWrapped = false)]
	public class FindItemRequest
	{
		[MessageHeader] public object ExchangeImpersonation;
		[MessageHeader] public object SerializedSecurityContext;
		[MessageHeader] public object MailboxCulture;
		[MessageHeader] public object RequestServerVersion;
		[MessageHeader] public DateTimePrecisionType DateTimePrecision;
		[MessageHeader] public object TimeZoneContext;
		[MessageBodyMember] public FindItemType FindItem;

		public FindItemRequest()
		{
		}

		public FindItemRequest(object exchangeImpersonation, object serializedSecurityContext, object mailboxCulture,
			object requestServerVersion, DateTimePrecisionType dateTimePrecision, object timeZoneContext, FindItemType findItem)
		{
			ExchangeImpersonation = exchangeImpersonation;
			SerializedSecurityContext = serializedSecurityContext;
			MailboxCulture = mailboxCulture;
			RequestServerVersion = requestServerVersion;
			DateTimePrecision = dateTimePrecision;
			TimeZoneContext = timeZoneContext;
			FindItem = findItem;
		}
	}

	[MessageContract(IsWrapped = false)]
	public class FindItemResponse
	{
		[MessageBodyMember(Name = "FindItemResponse")] public FindItemResponseType FindItemResponse1;
	}

	[ServiceContract(Namespace = "http://schemas.microsoft.com/exchange/services/2006/messages")]
	public interface ExchangeServicePortType
	{
		[OperationContract(Action = "http://schemas.microsoft.com/exchange/services/2006/messages/FindItem")]
		[XmlSerializerFormat(SupportFaults = true)]
		[ServiceKnownType(typeof(CalendarItemType))]
		[ServiceKnownType(typeof(CalendarViewType))]
		[ServiceKnownType(typeof(DistinguishedFolderIdType))]
		[ServiceKnownType(typeof(FindItemResponseMessageType))]
		FindItemResponse FindItem(FindItemRequest request);
	}

	/// <summary>
	/// The generated EWS client has an operation for each web-service call; this one has only
	/// FindItem.
	/// </summary>
	public class ExchangeServicePortTypeClient : ClientBase<ExchangeServicePortType>, ExchangeServicePortType
	{
		public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
		{
		}

		public FindItemResponse FindItem(FindItemRequest request) => Channel.FindItem(request);
	}
}
