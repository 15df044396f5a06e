// Stand-in for the host's wizard framework and help topics.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Logging;

namespace Finkit.ManicTime.Client.Views
{
	public static class WebTopics
	{
		public const string HelpAddExchangeTimeline = nameof(HelpAddExchangeTimeline);
		public const string HelpAddGoogleTimeline = nameof(HelpAddGoogleTimeline);
		public const string HelpAddOutlookTimeline = nameof(HelpAddOutlookTimeline);
	}

	public enum MessageButtons
	{
		Ok,
		Cancel
	}

	public static class ViewHelper
	{
		/// <summary>
		/// The host shows the error in a window; here it is logged.
		/// </summary>
		public static void ShowError(object windowHost, Exception error)
		{
			if (error != null)
				ApplicationLog.WriteError(error);
		}
	}

	/// <summary>
	/// What the add/edit timeline wizard works on: the timeline being edited (null for a new one) and the timelines it hands back.
	/// </summary>
	public class TimelineEditorWizardState
	{
		public Timeline EditedTimeline { get; set; }
		public List<Timeline> AddedTimelines { get; } = new();
		public List<Timeline> UpdatedTimelines { get; } = new();

		public void AddTimeline(Timeline timeline) => AddedTimelines.Add(timeline);

		public void UpdateTimeline(Timeline timeline) => UpdatedTimelines.Add(timeline);
	}

	/// <summary>
	/// One page of a wizard.
	/// </summary>
	public abstract class WizardModel<TState> : INotifyPropertyChanged where TState : class
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public event Action<MessageButtons> CloseRequested;

		public string Name { get; set; }
		public string HelpTopic { get; set; }
		public TState State { get; set; }
		public object WindowHost { get; set; }
		public bool IsRefreshing { get; set; }
		public bool ShowCancelButton { get; set; }

		public abstract bool IsLastPage { get; }

		public virtual void OnViewLoaded(bool isReloaded)
		{
		}

		public abstract Task<bool> CanMoveToNextPage();

		public abstract WizardModel<TState> GetNextPage();

		public void Cancel() => OnCancel();

		protected virtual void OnCancel()
		{
		}

		protected void OnCloseRequested(MessageButtons result) => CloseRequested?.Invoke(result);

		protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
