/*
 * Drives a single-page wizard step for adding or editing an Exchange calendar timeline. It holds
 * the title and the update interval, tests the Office 365 connection, and validates before the
 * wizard finishes. Bindable properties raise change notifications only when their value actually
 * changes. When editing, OnViewLoaded copies settings from the edited timeline and starts a
 * connection test at once; otherwise a test runs when TestConnectionCommand fires. Finishing goes
 * through CanMoveToNextPage, which runs Validate on the UI dispatcher and lets the result of
 * SaveTimeline decide.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Common;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using BinaryConstants;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly Office365Authentication authentication;
        private readonly Office365Credentials credentials;
        private readonly Office365CalendarService calendarService;
        private readonly IPE passwordEncryptor;
        private readonly GlobalAppSettings globalAppSettings;
        /// <summary>
        /// Set once the view loads an existing timeline; it changes how TestConnection asks for the
        /// token refresh.
        /// </summary>
        private bool isEditing;
        private DelegateCommand testConnectionCommand;
        private string updateInterval;
        private string title;
        private bool connectionStatusVisible;
        private bool isAuthSuccess;
        /// <summary>
        /// Holds the last connection failure; it is cleared each time a test starts.
        /// </summary>
        private Exception error;

        public DelegateCommand TestConnectionCommand
        {
            get => testConnectionCommand;
            set => testConnectionCommand = value;
        }

        public string UpdateInterval
        {
            get => updateInterval;
            set
            {
                if (this.updateInterval == value)
                    return;
                this.updateInterval = value;
                // Property names passed to OnPropertyChanged come from the string table, so each
                // key must yield the exact property name or bound views won't update.
                this.OnPropertyChanged(BitStream.Lookup(36036));
            }
        }

        public string Title
        {
            get => title;
            set
            {
                if (this.title == value)
                    return;
                this.title = value;
                this.OnPropertyChanged(BitStream.Lookup(36072));
            }
        }

        public bool ConnectionStatusVisible
        {
            get => connectionStatusVisible;
            set
            {
                if (connectionStatusVisible == value)
                    return;
                connectionStatusVisible = value;
                this.OnPropertyChanged(BitStream.Lookup(35699));
            }
        }

        public bool IsAuthSuccess
        {
            get => isAuthSuccess;
            set
            {
                if (isAuthSuccess == value)
                    return;
                isAuthSuccess = value;
                this.OnPropertyChanged(BitStream.Lookup(35589));
            }
        }

        public Exception Error
        {
            get => error;
            set
            {
                // Compared by reference, so assigning a different exception object always
                // notifies, even when its message is the same.
                if (object.ReferenceEquals(this.error, value))
                    return;
                this.error = value;
                this.OnPropertyChanged(BitStream.Lookup(35617));
            }
        }

        public AddExchangeCalendarSourceTimelineViewModel(
          ITimelineFactory timelineFactory,
          ITimelineEntityFactory timelineEntityFactory,
          Office365Credentials credentials,
          Office365Authentication authentication,
          Office365CalendarService office365CalenderService,
          IPE passwordEncryptor,
          GlobalAppSettings globalAppSettings)
        {
            this.timelineFactory = timelineFactory;
            this.timelineEntityFactory = timelineEntityFactory;
            this.credentials = credentials;
            this.authentication = authentication;
            this.calendarService = office365CalenderService;
            this.passwordEncryptor = passwordEncryptor;
            this.globalAppSettings = globalAppSettings;
            // Name and Title start from the same translated text; OnViewLoaded replaces Title when
            // an existing timeline is being edited.
            this.Name = Translation.Current[BitStream.Lookup(35626)];
            this.Title = Translation.Current[BitStream.Lookup(35626)];
            // The interval is kept as text because the view binds to it; Validate parses it later.
            this.UpdateInterval = BitStream.Lookup(35740);
            this.HelpTopic = WebTopics.HelpAddExchangeTimeline;
            this.IsAuthSuccess = false;
            // CanExecute is set true once and never cleared here, so a test can be started again
            // while another is still running.
            this.TestConnectionCommand = new DelegateCommand(new Action(this.TestConnection))
            {
                CanExecute = true
            };
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);
            if (this.State.EditedTimeline != null)
            {
                // An empty display name falls back to a translated default instead of showing a
                // blank title.
                this.Title = string.IsNullOrEmpty(this.State.EditedTimeline.DisplayName) ? Translation.Current[BitStream.Lookup(35757)] : this.State.EditedTimeline.DisplayName;
                ExchangeCalendarTimeline editedTimeline = (ExchangeCalendarTimeline)this.State.EditedTimeline;
                // Stored credentials are applied only when the timeline has an access token, so
                // the refresh in TestConnection can reuse them.
                if (editedTimeline.AccessToken != null)
                    this.credentials.SetGlobalCredentialsFromTimelineOptions(editedTimeline);
                // The interval is shown in whole seconds as text; for example, a 15-minute
                // interval becomes "900".
                this.UpdateInterval = this.State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();
                this.isEditing = true;
                // Not awaited: TestConnection is async void and reports its outcome only through
                // Error, IsAuthSuccess and ConnectionStatusVisible.
                this.TestConnection();
            }
        }

        /// <summary>
        /// The calendar query for today is only a probe. Its items are thrown away, and success
        /// means both the token refresh and a service call worked. Every exception is caught here
        /// because an async void method has no caller that could receive it.
        /// </summary>
        private async void TestConnection()
        {
            try
            {
                this.Error = null;
                this.ConnectionStatusVisible = false;
                // Passes true for a new timeline and false when editing. ConfigureAwait(false)
                // lets the rest of the method continue without the captured context.
                await this.authentication.RefreshTokenSilentlyAsync(!this.isEditing).ConfigureAwait(false);
                await this.calendarService.GetCalendarItems(Clock.Now().Date, Clock.Now().Date, null);
                this.IsAuthSuccess = true;
            }
            catch (Exception ex)
            {
                this.Error = ex;
                ApplicationLog.WriteError(ex);
                this.IsAuthSuccess = false;
                this.ConnectionStatusVisible = true;
            }
        }

        /// <summary>
        /// Task.Run takes the wait off the caller, and ValidateOnDispatcher then sends Validate
        /// back to the UI thread, which owns these bound properties.
        /// </summary>
        public override Task<bool> CanMoveToNextPage() => Task.Run<bool>(new Func<bool>(this.ValidateOnDispatcher));

        /// <summary>
        /// New timelines get the default colour RGB 137, 201, 116; edited ones keep their stored
        /// colour.
        /// </summary>
        private int GetTimelineColor() => this.State.EditedTimeline == null ? ColorHelper.RgbValuesToColor(137, 201, 116) : ((ExchangeCalendarTimeline)this.State.EditedTimeline).Color;

        /// <summary>
        /// A null next page together with IsLastPage set to true makes this the final step of the
        /// wizard.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage() => null;

        public override bool IsLastPage => true;

        private bool ValidateOnDispatcher() => Application.Current.Dispatcher.Invoke<bool>(new Func<bool>(this.Validate));

        /// <summary>
        /// A missing or non-numeric interval is reset to a default instead of failing the page.
        /// Only the outcome of SaveTimeline decides whether the wizard may finish.
        /// </summary>
        private bool Validate()
        {
            // For example, "900" and "-5" parse and are kept, while "", "abc" or "1.5" are
            // replaced with the default from the table.
            if (string.IsNullOrEmpty(this.UpdateInterval) || !int.TryParse(this.UpdateInterval, out _))
                this.UpdateInterval = BitStream.Lookup(35578);
            if (this.SaveTimeline())
                return true;
            // A failed save keeps the wizard open and shows the connection status, just as a
            // failed test does.
            this.ConnectionStatusVisible = true;
            return false;
        }
    }
}
