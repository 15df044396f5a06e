/*
 * Fetches calendar entries for a date range from an Exchange Web Services endpoint, using username
 * and password authentication over HTTPS. The public method sets up the binding, the endpoint and
 * a capped calendar view. The private overload then sends a single FindItem call against the
 * calendar folder and unwraps the response into calendar items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Exchange365WS;
using BinaryConstants;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi
{
    public class ExchangeCalendarService
    {
        public static IEnumerable<CalendarItemType> GetCalendarItems(
          string username,
          string password,
          DateTime from,
          DateTime to)
        {
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.Security.Mode = BasicHttpSecurityMode.Transport;
            // Transport mode needs an https address, and credentials go out as HTTP Basic, which
            // is why the username and password are set on the client below.
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
            EndpointAddress remoteAddress = new EndpointAddress(new Uri(BitStream.Lookup(35994)), Array.Empty<System.ServiceModel.Channels.AddressHeader>());
            ExchangeServicePortTypeClient client = new ExchangeServicePortTypeClient(binding, remoteAddress);
            client.ClientCredentials.UserName.UserName = username;
            client.ClientCredentials.UserName.Password = password;
            // The view caps the result at 78 entries; MaxEntriesReturnedSpecified must be true or
            // the XML serializer leaves the limit out of the request.
            CalendarViewType calendarViewType = new CalendarViewType()
            {
                StartDate = from,
                EndDate = to,
                MaxEntriesReturned = 78,
                MaxEntriesReturnedSpecified = true
            };
            return GetCalendarItems(client, calendarViewType);
        }

        private static IEnumerable<CalendarItemType> GetCalendarItems(
          ExchangeServicePortTypeClient client,
          CalendarViewType calendarView)
        {
            FindItemType findItemType = new FindItemType();
            findItemType.ParentFolderIds = new DistinguishedFolderIdType[1]
            {
                new DistinguishedFolderIdType()
            };
            ((DistinguishedFolderIdType)findItemType.ParentFolderIds[0]).Id = DistinguishedFolderIdNameType.calendar;
            ItemResponseShapeType itemShape = new ItemResponseShapeType()
            {
                BaseShape = DefaultShapeNamesType.AllProperties
            };
            // Shallow traversal lists only the items directly in the calendar folder, not those in
            // subfolders.
            findItemType.Traversal = ItemQueryTraversalType.Shallow;
            findItemType.Item = calendarView;
            findItemType.ItemShape = itemShape;
            FindItemResponse response = client.FindItem(new FindItemRequest(null, null, null, null, DateTimePrecisionType.Seconds, null, findItemType));
            // Only the first response message is read, since the request names one folder. A class
            // other than Success becomes an exception carrying the server's response code and
            // message text.
            ResponseMessageType message = response.FindItemResponse1.ResponseMessages.Items[0];
            if (message.ResponseClass != ResponseClassType.Success)
                throw new Exception(string.Format(BitStream.Lookup(35650), message.ResponseCode, message.MessageText));
            ArrayOfRealItemsType realItems = (ArrayOfRealItemsType)((FindItemResponseMessageType)message).RootFolder.Item;
            // A range with no items yields an empty array instead of null.
            if (realItems.Items == null)
                return new CalendarItemType[0];
            // Cast is deferred, so an item of another type throws InvalidCastException when the
            // result is enumerated, not here.
            return realItems.Items.Cast<CalendarItemType>();
        }
    }
}
