/*
 * On construction, the plugin turns the jump-list retriever on or off from the
 * "UseCustomTitleRetriever" setting. It then moves a rules file from the data directory to the
 * local rules path when that is allowed, and writes the default rules text if no local file
 * exists. Finally it subscribes so that later settings changes apply the flag again. Dispose
 * releases the subscription and the title retriever.
 */
using System;
using System.IO;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;
using JumpList;

namespace Plugins.CustomTitle;

[Plugin]
public class CustomTitlePlugin : IDisposable
{
    private readonly IDisposable _safeSubscription;
    private readonly CustomTitleRetreiver _customTitleRetreiver;
    private readonly JumpListRecentFileRetriever _jumpListRecentFileRetriever;

    public CustomTitlePlugin(
        GlobalAppSettings appSettings, JumpListRecentFileRetriever jumpListRecentFileRetriever, CustomTitleRetreiver customTitleRetreiver)
    {
        _jumpListRecentFileRetriever = jumpListRecentFileRetriever;
        var settingsSnapshot = appSettings.GetSnapshot();
        _customTitleRetreiver = customTitleRetreiver;
        // Applies the flag from the initial snapshot; the subscription made at the end of the
        // constructor covers later changes.
        ApplyUseCustomTitleRetriever(settingsSnapshot);
        MergeRulesFiles(Path.Combine(settingsSnapshot.DataDir(), "CustomApplicationTitleRulesApplied.txt"), _customTitleRetreiver.GetLocalRulesFilePath());
        CreateDefaultRulesFile(_customTitleRetreiver.GetLocalRulesFilePath());
        _safeSubscription = appSettings.SafeSubscribe(ApplyUseCustomTitleRetriever);
    }

    private void ApplyUseCustomTitleRetriever(IGlobalAppSettingsSnapshot appSettings)
    {
        // A missing or null setting counts as false, so the retriever stays disabled by default.
        var useCustomTitleRetriever = appSettings.Get<bool?>("UseCustomTitleRetriever") ?? false;
        _jumpListRecentFileRetriever.SetIsEnabled(useCustomTitleRetriever);
    }

    /// <summary>
    /// Outcomes: an incoming file equal to Resource.ii is deleted. Otherwise, if no local file
    /// exists, the incoming file is moved in. If the local file still equals Resource.ii, it is
    /// replaced. If the local file was customized, both files stay untouched.
    /// </summary>
    private void MergeRulesFiles(string newRulesFilePath, string rulesFilePath)
    {
        try
        {
            if (!File.Exists(newRulesFilePath))
                return;
            if (File.ReadAllText(newRulesFilePath) == Resource.ii)
                File.Delete(newRulesFilePath);
            else if (!File.Exists(rulesFilePath))
            {
                // File.Move fails when the destination folder is missing, so the folder is created
                // first.
                CreateParentDirectory(rulesFilePath);
                File.Move(newRulesFilePath, rulesFilePath);
            }
            else if (File.ReadAllText(rulesFilePath) == Resource.ii)
            {
                File.Delete(rulesFilePath);
                File.Move(newRulesFilePath, rulesFilePath);
            }
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed so that plugin construction continues.
            ApplicationLog.WriteError(ex);
        }
    }

    private void CreateDefaultRulesFile(string applicationTitleFilePath)
    {
        try
        {
            // Writes only when the file is missing, so an existing or customized file is never
            // overwritten.
            if (!File.Exists(applicationTitleFilePath))
            {
                CreateParentDirectory(applicationTitleFilePath);
                File.WriteAllText(applicationTitleFilePath, Resource.ii);
                ApplicationLog.WriteInfo("Creating OrderedApplicationTitleRules file. Path:{0}", applicationTitleFilePath);
            }
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
        }
    }

    private static void CreateParentDirectory(string filePath)
    {
        var directory = Path.GetDirectoryName(filePath);
        // GetDirectoryName returns null for a root path, so the null check avoids calling
        // CreateDirectory with null.
        if (directory != null && !Directory.Exists(directory))
            Directory.CreateDirectory(directory);
    }

    public void Dispose()
    {
        _safeSubscription.Dispose();
        _customTitleRetreiver.Dispose();
    }
}
