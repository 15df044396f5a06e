/*
 * Reports the file open in a running Inventor session. CheckForProcess matches only processes
 * named inventorM, in any letter case. GetDocumentInfo then attaches to the active COM application
 * object, reads ThisDocument's full file name and builds a DocumentInfo from it. An empty or null
 * path yields no document.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common.Win32.COM;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.AutoDeskInventor;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.No)]
public class InventorRetriever : DocumentRetreiverBase
{
	private readonly Dictionary<string, DocumentInfo?> _cache = new();

	protected override bool CheckForProcess(ApplicationInfo application)
	{
		return string.Equals(application.ProcessName, "inventorM", StringComparison.OrdinalIgnoreCase);
	}

	protected override DocumentInfo? GetDocumentInfo(ApplicationInfo application)
	{
		return GetActiveDocumentInfo();
	}

	private DocumentInfo? GetActiveDocumentInfo()
	{
		DocumentInfo? result = null;
		dynamic? inventorApplication = null;
		try
		{
			// There is no catch block, so an exception from this or the later COM calls propagates
			// once the finally has run.
			inventorApplication = MarshalEx.GetActiveObject("Inventor.Application");
			dynamic document = ReflectionDynamicWrapperExtension.Wrap(inventorApplication).ThisDocument;
			dynamic fullFileName = ReflectionDynamicWrapperExtension.Wrap(document).FullFileName;
			// Returning here still runs the finally, so the application reference is released even
			// when no document is reported.
			if (string.IsNullOrEmpty(fullFileName))
				return null;

			DocumentInfo documentInfo = new();
			// For example, C:\Parts\Bracket.ipt gives the group name Bracket.ipt, while
			// DocumentName keeps the full path.
			documentInfo.DocumentGroupName = System.IO.Path.GetFileName(fullFileName);
			documentInfo.DocumentName = fullFileName;
			documentInfo.DocumentType = "Inventor";
			result = documentInfo;
		}
		finally
		{
			// The finally releases the reference on every exit path, whether the method returns
			// normally, returns early or throws.
			if (inventorApplication != null)
				Marshal.ReleaseComObject(inventorApplication);
		}

		return result;
	}
}
