/*
 * A wizard page view model where the user picks Outlook calendar folders, a title, an update
 * interval in seconds and whether to use categories, and that turns those choices into an Outlook
 * calendar timeline in the shared wizard State. OnViewLoaded lists every calendar folder and, when
 * an existing timeline is being edited, restores its checked folders and settings. When the user
 * moves on, CanMoveToNextPage normalizes the interval on the UI dispatcher and calls
 * ValidateConnection. That method either builds a new timeline, imports a short preview and adds
 * it, or updates the edited one, and stores any exception in Error. The page is the wizard's last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using System.Windows;
using Finkit.ManicTime.Common;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    /// <summary>
    /// Casts State.EditedTimeline to OutlookCalendarTimeline in several places, so an edited
    /// timeline must be of that type.
    /// </summary>
    public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory _timelineFactory;
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GlobalAppSettings _globalAppSettings;

        /// <summary>
        /// Kept as text for binding; CanMoveToNextPage swaps non-numeric text for the default
        /// before ValidateConnection parses it as seconds.
        /// </summary>
        private string _updateInterval;
        private string _title;
        /// <summary>
        /// Null until OnViewLoaded fills it; each item wraps one folder and carries the user's
        /// IsChecked choice.
        /// </summary>
        private List<OutlookCalendarModelItem> _outlookCalendars;
        private bool _connectionStatusVisible;
        /// <summary>
        /// Set only by the catch in ValidateConnection so the view can show why the page refused to
        /// advance.
        /// </summary>
        private Exception _error;
        private bool _useCategories;

        public string UpdateInterval
        {
            get { 
                return _updateInterval; 
            }
            set {
                if (_updateInterval == value)
                    return; 
                _updateInterval = value; 
                OnPropertyChanged(nameof(UpdateInterval));
            }
        }

        public string Title
        {
            get {
                return _title; 
            }
            set {
                if (_title == value)
                    return; 
                _title = value; 
                OnPropertyChanged(nameof(Title));
            }
        }

        public List<OutlookCalendarModelItem> OutlookCalendars
        {
            get { 
                return _outlookCalendars;
            }
            set {
                if (_outlookCalendars == value)
                    return; 
                _outlookCalendars = value; 
                OnPropertyChanged(nameof(OutlookCalendars));
            }
        }


        public bool ConnectionStatusVisible
        {
            get { 
                return _connectionStatusVisible;
            }
            set {
                if (_connectionStatusVisible == value)
                    return;
                _connectionStatusVisible = value; 
                OnPropertyChanged(nameof(ConnectionStatusVisible));
            }
        }

        public Exception Error
        {
            get {
                return _error;
            }
            set {
                if (_error == value)
                    return; 
                _error = value; 
                OnPropertyChanged(nameof(Error));
            }
        }

        /// <summary>
        /// Derived, not stored: zero or one folder gives false, two or more give true.
        /// </summary>
        public bool MultipleCalendars
        {
            get { 
                return OutlookCalendars != null && OutlookCalendars.Count > 1;
            }
        }

        public bool UseCategories
        {
            get { 
                return _useCategories;
            }
            set {
                if (_useCategories == value)
                    return; 
                _useCategories = value; 
                OnPropertyChanged(nameof(UseCategories));
            }
        }

        public AddOutlookCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory,
            ITimelineEntityFactory timelineEntityFactory,
            GlobalAppSettings globalAppSettings)
        {
            _timelineFactory = timelineFactory;
            _timelineEntityFactory = timelineEntityFactory;
            _globalAppSettings = globalAppSettings;
            // Name and Title start from the same translation; editing an existing timeline later
            // replaces Title.
            Name = Translation.Current[TranslationKeys.MonitoredPageName];
            Title = Translation.Current[TranslationKeys.MonitoredPageName];
            UpdateInterval = OutlookCalendarPlugin.DefaultUpdateIntervalInSeconds.ToString();
            HelpTopic = WebTopics.HelpAddOutlookTimeline;
            // New timelines default to using categories; OnViewLoaded overwrites this from the
            // edited timeline.
            UseCategories = true;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);
            // Runs on every load, including reloads, and builds fresh items, so checks are
            // re-derived from the rules below.
            var outlookCalendarFolders = OutlookCalendarImporter.GetAllCalendarFolders();
            OutlookCalendars = outlookCalendarFolders.Select(a => new OutlookCalendarModelItem
            {
                OutlookCalendarFolder = a
            }).ToList();

            // A sole folder is preselected so the user can move on without ticking anything.
            if (OutlookCalendars.Count() == 1)
            {
                OutlookCalendars[0].IsChecked = true;
            }

            if (State.EditedTimeline != null)
            {
                var timeline = (OutlookCalendarTimeline)State.EditedTimeline;
                // Checks each listed folder whose Id matches a saved OutlookCalendarId; saved ids
                // with no matching folder are simply not shown.
                OutlookCalendars.Where(a => timeline.OutlookCalendars.Any(b => b.OutlookCalendarId == a.OutlookCalendarFolder.Id)).Each(a => a.IsChecked = true);
                Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current[TranslationKeys.CalendarImportStandard] : State.EditedTimeline.DisplayName;
                // TotalSeconds is a double, so 300 seconds becomes "300"; a fractional value would
                // fail int.TryParse later and be reset to the default.
                UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();

                UseCategories = ((OutlookCalendarTimeline)State.EditedTimeline).UseCategories;
            }

            // Notifies the view of HelpTopic, which the constructor set before the view was
            // loaded.
            OnPropertyChanged(nameof(HelpTopic));
        }

        public override Task<bool> CanMoveToNextPage()
        {
            // Task.Run only makes the check awaitable; the body runs through the dispatcher
            // because it reads and writes bound properties.
            return Task.Run(() => Application.Current.Dispatcher.Invoke(() =>
            {
                // For example "" or "abc" becomes the default, so int.Parse in ValidateConnection
                // receives parsable text.
                if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
                    UpdateInterval = OutlookCalendarPlugin.DefaultUpdateIntervalInSeconds.ToString();

                if (!ValidateConnection())
                {
                    // Reveals the connection status both when nothing is checked and when an
                    // exception was caught.
                    ConnectionStatusVisible = true;
                    return false;
                }

                return true;
            }));
        }



        /// <summary>
        /// Returns false without setting Error when no folder is checked, and false with Error set
        /// when any step throws.
        /// </summary>
        private bool ValidateConnection()
        {
            try
            {
                // Colors come from GetCalendarColor, so calendars kept from an edited timeline
                // keep their saved color.
                var outlookCalendars = OutlookCalendars
                    .Where(a => a.IsChecked)
                    .Select(a => new OutlookCalendar
                    {
                        Name = a.OutlookCalendarFolder.Name,
                        OutlookCalendarId = a.OutlookCalendarFolder.Id,
                        Color = GetCalendarColor(a.OutlookCalendarFolder.Id)
                    })
                    .ToList();

                if (outlookCalendars.Count() == 0)
                {
                    return false;
                }

                if (State.EditedTimeline == null)
                {
                    // The plugin's type name is passed as both factory arguments and also used as
                    // SourceTypeName.
                    var timeline = (OutlookCalendarTimeline)_timelineFactory.Create(OutlookCalendarPlugin.TimelineTypeName, OutlookCalendarPlugin.TimelineTypeName);
                    timeline.SourceTypeName = OutlookCalendarPlugin.TimelineTypeName;
                    timeline.DisplayName = string.IsNullOrEmpty(Title) ? Translation.Current[TranslationKeys.CalendarImportStandard] : Title;
                    // The default fallback only applies to an empty string. CanMoveToNextPage has
                    // already replaced an empty value with the default, so that default is what
                    // normally applies.
                    timeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval) ? OutlookCalendarPlugin.DefaultUpdateIntervalInSeconds : int.Parse(UpdateInterval));
                    // Left empty; the chosen folders travel in OutlookCalendars instead.
                    timeline.SourceAddress = string.Empty;
                    timeline.UseCategories = UseCategories;
                    timeline.OutlookCalendars = outlookCalendars;

                    // import for day preview
                    OutlookCalendarImporter
                        .GetEvents(
                         outlookCalendars,
                         UseCategories,
                         () => _timelineEntityFactory.Create<Group>(timeline),
                         () => _timelineEntityFactory.Create<Activity>(timeline), 
                         Clock.Now().Date, Clock.Now().AddDays(2).Date, _globalAppSettings.GetSnapshot().GetDayStartShift());

                    // Reached only if the preview import, from today's date to the date two days
                    // ahead, did not throw; otherwise the catch runs and no timeline is added.
                    State.AddTimeline(timeline);
                }
                else
                {
                    // The edit path changes the existing object in place and runs no preview
                    // import before UpdateTimeline.
                    var timeline = (OutlookCalendarTimeline)State.EditedTimeline;
                    timeline.DisplayName = string.IsNullOrEmpty(Title) ?  Translation.Current[TranslationKeys.CalendarImportStandard] : Title; 
                    timeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval) ? OutlookCalendarPlugin.DefaultUpdateIntervalInSeconds : int.Parse(UpdateInterval));
                    timeline.SourceAddress = string.Empty;
                    timeline.UseCategories = UseCategories;
                    timeline.OutlookCalendars = outlookCalendars;
                    State.UpdateTimeline(timeline);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Returning false keeps the wizard on this page, and the caller then shows the
                // connection status.
                Error = ex;
                return false;
            }
        }

        /// <summary>
        /// Returns the saved color when editing and the id was saved before; otherwise the fixed
        /// RGB value 206, 235, 205. SingleOrDefault throws on duplicate saved ids, which
        /// ValidateConnection's catch turns into Error.
        /// </summary>
        private int GetCalendarColor(string id)
        {
            if (State.EditedTimeline != null)
            {
                var timeline = (OutlookCalendarTimeline)State.EditedTimeline;
                var calendar = timeline.OutlookCalendars.SingleOrDefault(a => a.OutlookCalendarId == id);
                if (calendar != null)
                {
                    return calendar.Color;
                }
            }

            return ColorHelper.RgbValuesToColor(206, 235, 205);
        }

        /// <summary>
        /// No page follows; IsLastPage below also reports true.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            return null;
        }

        public override bool IsLastPage => true;
    }
}
