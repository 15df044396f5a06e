using System;
using System.Linq;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineViewModel
    {
        /// <summary>
        /// Saves the timeline once the connection test has succeeded: a new one is created through
        /// the timeline factory and added, an edited one is updated in place. The token fields are
        /// stored as the calendar service stores renewed ones.
        /// </summary>
        private bool SaveTimeline()
        {
            if (!this.IsAuthSuccess)
                return false;
            var timeline = this.State.EditedTimeline == null
                ? (ExchangeCalendarTimeline)this.timelineFactory.Create(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, ExchangeCalendarLoaderPluginConstants.SourceTypeName)
                : (ExchangeCalendarTimeline)this.State.EditedTimeline;
            timeline.DisplayName = this.Title;
            timeline.UpdateInterval = TimeSpan.FromSeconds(int.Parse(this.UpdateInterval));
            timeline.Color = this.GetTimelineColor();
            timeline.AccessToken = this.credentials.AccessToken;
            timeline.ValidUntilUtc = this.credentials.ValidUntilUtc.FormatIso8601();
            timeline.SerializedTokenCache = this.credentials.SerializedTokenCache.Select(a => (int)a).ToArray();
            timeline.SerializedTokenCacheFormat = this.credentials.SerializedTokenCacheFormat;
            if (this.State.EditedTimeline == null)
                this.State.AddTimeline(timeline);
            else
                this.State.UpdateTimeline(timeline);
            return true;
        }
    }
}
