// Stand-in for the host's window tracker API that document retrievers plug into.
using System;

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
	/// <summary>
	/// The foreground window the tracker asks a document for.
	/// </summary>
	public class ApplicationInfo
	{
		public string? ProcessName { get; set; }
		public string? WindowTitle { get; set; }
		public int? ProductMajorPart { get; set; }
		public int? ProcessId { get; set; }
	}

	public class DocumentInfo
	{
		public string? DocumentGroupName { get; set; }
		public string? DocumentName { get; set; }
		public string? DocumentType { get; set; }
	}

	public interface IDocumentRetreiver
	{
		DocumentInfo? GetDocument(ApplicationInfo application);
	}

	public enum DocumentCacheOption
	{
		No,
		Page,
		UntilDocumentChanged,
		AllowCacheForEntireApplicationRecord
	}

	/// <summary>
	/// How the tracker caches a retriever's answers, and where it stands among the retrievers.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class DocumentRetreiverAttribute : Attribute
	{
		public DocumentCacheOption DocumentCacheOption { get; set; }
		public int CallOrder { get; set; }
	}
}

namespace ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
	using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

	/// <summary>
	/// A retriever that answers only for the windows of its own process.
	/// </summary>
	public abstract class DocumentRetreiverBase : IDocumentRetreiver
	{
		public DocumentInfo? GetDocument(ApplicationInfo application)
		{
			return CheckForProcess(application) ? GetDocumentInfo(application) : null;
		}

		protected abstract bool CheckForProcess(ApplicationInfo application);

		protected abstract DocumentInfo? GetDocumentInfo(ApplicationInfo application);
	}
}
