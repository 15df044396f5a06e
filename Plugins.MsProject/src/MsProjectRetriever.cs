/*
 * Reports the project open in a running Microsoft Project instance as a tracked document for
 * processes named WINPROJ. CheckForProcess filters on that process name, and GetDocumentInfo then
 * reaches the application through COM late binding. It reads the active project's name and builds
 * the document record from it. Both COM references are released in a finally block, whether the
 * lookup returns or throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common.Win32.COM;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.MsProject;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.UntilDocumentChanged)]
public class MsProjectRetriever : DocumentRetreiverBase
{
    private const uint RpcServerCallRetryLater = 2147549450u;

    private readonly Dictionary<string, DocumentInfo> _workSheetDocInfos = new();

    protected override bool CheckForProcess(ApplicationInfo application)
    {
        // The comparison is ordinal and case-sensitive, so a process reported as "winproj" would
        // not match.
        return string.Equals(application.ProcessName, "WINPROJ", StringComparison.Ordinal);
    }

    protected override DocumentInfo? GetDocumentInfo(ApplicationInfo application)
    {
        return GetDocInfo();
    }

    private DocumentInfo GetDocInfo()
    {
        object projectApplication = null;
        object activeProject = null;
        try
        {
            projectApplication = MarshalEx.GetActiveObject("MSProject.Application");
            activeProject = projectApplication.GetType().InvokeMember("ActiveProject", BindingFlags.GetProperty, null, projectApplication, null);
            dynamic projectName = activeProject.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, activeProject, null);

            // A null or empty project name yields no document at all rather than a record with
            // blank fields.
            if (string.IsNullOrEmpty(projectName))
                return null;

            var docInfo = new DocumentInfo();
            // The extension is dropped only for the group, so "Plan.mpp" gives the group "Plan"
            // and the document name "Plan.mpp".
            docInfo.DocumentGroupName = System.IO.Path.GetFileNameWithoutExtension(projectName);
            docInfo.DocumentName = projectName;
            docInfo.DocumentType = "Document";

            return docInfo;
        }
        finally
        {
            // Either reference may still be null if an earlier call threw before assigning it,
            // hence the separate checks.
            if (activeProject != null)
                Marshal.ReleaseComObject(activeProject);
            if (projectApplication != null)
                Marshal.ReleaseComObject(projectApplication);
        }
    }
}
