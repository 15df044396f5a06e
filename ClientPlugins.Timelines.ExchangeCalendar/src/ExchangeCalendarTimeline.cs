/*
 * A timeline whose settings live in the base Properties dictionary. Each property is stored under
 * its own name, and reads go through GetPropertyValueOrDefault. These keys match the ones the
 * importer reads directly: "SerializedTokenCache" and "ExchangeCalendarId" decide whether the
 * legacy path is taken. A non-null AccessToken enables the Office 365 path.
 */
using System;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarTimeline : Timeline
    {
        public int Color
        {
            get { return GetPropertyValueOrDefault<int>(nameof(Color)); }
            // Setters write straight into Properties under the property's name, so the importer's
            // TryGetValue lookups see values set here.
            set { this.Properties[nameof(Color)] = value; }
        }

        public string AccessToken
        {
            get { return GetPropertyValueOrDefault<string>(nameof(AccessToken)); }
            set { this.Properties[nameof(AccessToken)] = value; }
        }

        public int[] SerializedTokenCache
        {
            get { return GetPropertyValueOrDefault<int[]>(nameof(SerializedTokenCache)); }
            set { this.Properties[nameof(SerializedTokenCache)] = value; }
        }

        public string ValidUntilUtc
        {
            get { return GetPropertyValueOrDefault<string>(nameof(ValidUntilUtc)); }
            set { this.Properties[nameof(ValidUntilUtc)] = value; }
        }
        
        public string SerializedTokenCacheFormat
        {
            get { return GetPropertyValueOrDefault<string>(nameof(SerializedTokenCacheFormat)); }
            set { this.Properties[nameof(SerializedTokenCacheFormat)] = value; }
        }

        public string ExchangeCalendarId
        {
            get { return GetPropertyValueOrDefault<string>(nameof(ExchangeCalendarId)); }
            set { this.Properties[nameof(ExchangeCalendarId)] = value; }
        }

        /// <summary>
        /// All construction arguments are passed unchanged to the base Timeline.
        /// </summary>
        public ExchangeCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
