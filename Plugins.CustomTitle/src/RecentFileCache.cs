using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle
{
	/// <summary>
	/// Keeps the last answer for one application record; another record clears it.
	/// </summary>
	public class RecentFileCache
	{
		// How often a missing jump-list path is looked up again before the answer is cached anyway.
		private const int MaxJumpListFileRetries = 3;

		private ApplicationInfo? _application;
		private DocumentInfo? _document;
		private int _jumpListFileRetries;

		public DocumentInfo? GetOrClearFromCache(ApplicationInfo application)
		{
			if (!ReferenceEquals(application, _application))
			{
				_application = application;
				_document = null;
				_jumpListFileRetries = 0;
			}

			return _document;
		}

		public void Cache(ApplicationInfo application, DocumentInfo document)
		{
			_application = application;
			_document = document;
		}

		/// <summary>
		/// Counts one more retry when asked to, and tells whether the retries are used up.
		/// </summary>
		public bool CheckJumpListFileRetryExceeded(bool countRetry)
		{
			if (countRetry)
				_jumpListFileRetries++;
			return _jumpListFileRetries > MaxJumpListFileRetries;
		}
	}
}
