/*
 * Turns a window title into a document group name and a document name, using regex rules keyed by
 * process name that are read from a local and a common tab-separated rules file. The rules are
 * loaded lazily and kept in _rules. The first time the local path is read, a watcher starts on
 * that file, and a change to it clears _rules so the next lookup reads both files again.
 * GetDocument, Dispose and the watcher callback all run under _fileLock. Results are cached per
 * application, and when the jump list retriever is enabled it can supply a full file path as the
 * document name.
 */
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using JumpList;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Plugins.CustomTitle
{
    [DocumentRetreiver(
        DocumentCacheOption = DocumentCacheOption.AllowCacheForEntireApplicationRecord,
        CallOrder = 11)]
    public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
    {
        private readonly string _commonRulesDir;
        private readonly string _localRulesDir;
        private readonly JumpListRecentFileRetriever _jumpListRecentFileRetreiver;
        private readonly RecentFileCache _recentFileCache;
        /// <summary>
        /// Guards _rules and _fileWatcher, because the watcher's Changed callback can clear _rules
        /// while GetDocument is reading them.
        /// </summary>
        private readonly object _fileLock = new object();
        private CustomTitleFileWatcher? _fileWatcher;
        private string? _localRulesFilePath;
        private string? _commonRulesFilePath;
        /// <summary>
        /// Null means the rules must be read again on the next access to Rules.
        /// </summary>
        private Rule[]? _rules;

        /// <summary>
        /// No file is read here; both rules files are first read on the first GetDocument call.
        /// </summary>
        public CustomTitleRetreiver(string commonRulesDir, string localRulesDir, JumpListRecentFileRetriever jumpListRecentFileRetriever)
        {
            _commonRulesDir = commonRulesDir;
            _recentFileCache = new RecentFileCache();
            _localRulesDir = localRulesDir;
            _jumpListRecentFileRetreiver = jumpListRecentFileRetriever;
        }

        private string LocalRulesFilePath
        {
            get
            {
                if (_localRulesFilePath == null)
                {
                    // The path is stored before StartWatcher runs, because StartWatcher reads
                    // LocalRulesFilePath again and would otherwise come back here.
                    _localRulesFilePath = GetLocalRulesFilePath();
                    StartWatcher();
                }

                return _localRulesFilePath;
            }
        }

        private string CommonRulesFilePath
        {
            get
            {
                return _commonRulesFilePath ??= GetCommonRulesFilePath();
            }
        }

        private Rule[] Rules
        {
            get
            {
                // Local rules come before common ones, so for the same process a local rule is
                // tried first.
                return _rules ??= ReadRules(LocalRulesFilePath).Union(ReadRules(CommonRulesFilePath)).ToArray();
            }
        }

        public string GetCommonRulesFilePath()
        {
            return Path.Combine(_commonRulesDir, "TitleWindowRules.ini");
        }

        public string GetLocalRulesFilePath()
        {
            return Path.Combine(_localRulesDir, "TitleWindowRules_Local.ini");
        }

        public DocumentInfo? GetDocument(ApplicationInfo application)
        {
            lock (_fileLock)
            {
                if (Rules != null)
                {
                    // A cached entry for this application is returned without matching any rule.
                    var entry = _recentFileCache.GetOrClearFromCache(application);
                    if (entry != null)
                        return entry;

                    // Rules are tried in file order, and the first one that yields a non-empty
                    // group name decides the result.
                    foreach (var rule in Rules.Where(
                        x => string.Equals(application.ProcessName, x.ProcessName, StringComparison.CurrentCultureIgnoreCase)))
                    {
                        string documentName = "";
                        string documentGroupName = "";

                        if (rule.TitleReplacement != null)
                        {
                            // When this pattern does not match, the rule is skipped.
                            if (!FileTitleGroupParser(application.WindowTitle, rule.TitlePattern, rule.TitleReplacement, out string? replacedTitle))
                                continue;

                            documentGroupName = replacedTitle!;
                        }
                        else
                        {
                            Match match = Regex.Match(application.WindowTitle, rule.TitlePattern);
                            if (match.Success && match.Groups.Count >= 2)
                            {
                                // The first capturing group that is non-empty after trimming wins;
                                // for pattern "(.*) - (\w+)" on title " - Editor", group 1 is
                                // empty and group 2 gives "Editor".
                                for (int i = 1; i < match.Groups.Count; i++)
                                {
                                    documentGroupName = match.Groups[i].ToString().Trim();
                                    if (!string.IsNullOrEmpty(documentGroupName))
                                        break;
                                }
                            }
                        }

                        if (rule.DocumentPattern != null)
                        {
                            if (rule.DocumentReplacement != null)
                            {
                                // A rule whose group pattern matched is still skipped when its
                                // document replacement pattern does not match.
                                if (!FileTitleGroupParser(application.WindowTitle, rule.DocumentPattern, rule.DocumentReplacement, out string? replacedDocument))
                                    continue;

                                documentName = replacedDocument!;
                            }
                            else
                            {
                                Match match = Regex.Match(application.WindowTitle, rule.DocumentPattern);
                                if (match.Success && match.Groups.Count >= 2)
                                {
                                    for (int i = 1; i < match.Groups.Count; i++)
                                    {
                                        documentName = match.Groups[i].ToString().Trim();
                                        if (!string.IsNullOrEmpty(documentName))
                                            break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no document pattern, the document name is the same as the group
                            // name.
                            documentName = documentGroupName;
                        }

                        // An empty group name makes the loop go on to the next rule.
                        if (!string.IsNullOrEmpty(documentGroupName))
                        {
                            if (_jumpListRecentFileRetreiver.IsEnabled)
                            {
                                // The jump list lookup needs the process id, which the code
                                // expects to be set here.
                                var (recentFileFullPath, canCache) = _jumpListRecentFileRetreiver.GetRecentFilePathDocument(documentGroupName, application.ProcessId!.Value);
                                var entryCandidate = new DocumentInfo
                                {
                                    DocumentGroupName = documentGroupName,
                                    DocumentName = recentFileFullPath ?? documentName,
                                    DocumentType = "File"
                                };

                                // The entry is returned either way, but it is cached only when the
                                // retriever allows caching and either a recent file path was found
                                // or the cache's jump-list retry check returns true.
                                if (canCache && (recentFileFullPath != null || _recentFileCache.CheckJumpListFileRetryExceeded(true)))
                                {
                                    _recentFileCache.Cache(application, entryCandidate);
                                }

                                return entryCandidate;
                            }
                            else
                            {
                                var entryCandidate = new DocumentInfo
                                {
                                    DocumentGroupName = documentGroupName,
                                    DocumentName = documentName,
                                    DocumentType = "File"
                                };

                                // Without the jump list, every match is cached.
                                _recentFileCache.Cache(application, entryCandidate);
                                return entryCandidate;
                            }
                        }
                    }
                }

                // Null means no rule for this process produced a group name.
                return null;
            }
        }

        /// <summary>
        /// Returns true when titleRegex matched at least once. Every match is replaced with
        /// replacement expanded through Match.Result, so $1 and ${name} refer to that match's groups,
        /// and the text outside the matches is kept. For example, title "a.txt - Editor" with
        /// pattern "(.+) - Editor" and replacement "$1" gives "a.txt".
        /// </summary>
        private bool FileTitleGroupParser(string fileTitle, string titleRegex, string replacement, out string? documentName)
        {
            // The evaluator counts the matches, because Regex.Replace returns the input unchanged
            // when nothing matches, and the count tells that case apart from a replacement that
            // happens to equal the title.
            int matchCount = 0;
            documentName = Regex.Replace(fileTitle, titleRegex,
                (m) =>
                {
                    matchCount++;
                    return m.Result(replacement);
                });
            return matchCount > 0;
        }

        public void Dispose()
        {
            // Taken under the lock so disposal cannot interleave with GetDocument starting a
            // watcher.
            lock (_fileLock)
            {
                StopWatcher();
            }
        }

        private void StartWatcher()
        {
            try
            {
                // Stopping first leaves at most one watcher subscribed to OnRulesFileChanged.
                StopWatcher();
                _fileWatcher = new CustomTitleFileWatcher(LocalRulesFilePath);
                _fileWatcher.Changed += OnRulesFileChanged;
                _fileWatcher.Start();
            }
            catch (Exception ex)
            {
                // A watcher that fails to start is only logged, so rules are still read, but
                // changes to the file will not be picked up.
                ApplicationLog.WriteError(ex);
            }
        }

        private void StopWatcher()
        {
            if (_fileWatcher != null)
            {
                _fileWatcher.Changed -= OnRulesFileChanged;
                _fileWatcher.Stop();
                _fileWatcher = null;
            }
        }

        private void OnRulesFileChanged(object? sender, EventArgs e)
        {
            lock (_fileLock)
            {
                // The path and the watcher are kept, so the next GetDocument reloads both files
                // without starting a new watcher.
                _rules = null;
            }
        }

        private static Rule[] ReadRules(string filePath)
        {
            try
            {
                string rulesText = "";
                // A missing file leaves the text empty, which yields no rules.
                IOHelper.PerformIOActionWithRetry(() => {
                    if (File.Exists(filePath))
                        rulesText = File.ReadAllText(filePath, Encoding.UTF8);
                });
                // Lines end with a carriage return, a line feed or both, whatever the platform.
                var lines = rulesText.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // Lines starting with ";" are skipped, and a line needs a tab after at least one
                // character, so a line that starts with a tab has no process name and is dropped.
                var rules = lines
                    .Where(x => !x.StartsWith(";") && x.IndexOfAny(new[] { '\t' }) > 0)
                    .Select(x =>
                    {
                        // Column layout: 0 process name, 1 title pattern, 2 document pattern, 3
                        // document replacement, 4 title replacement; for example "notepad\t(.+) -
                        // Notepad" sets only the first two.
                        string[] split = x.Split('\t');
                        return new Rule
                        {
                            ProcessName = split[0].Trim(),
                            TitlePattern = split[1].Trim(),
                            DocumentPattern = GetRulePart(split, 2),
                            TitleReplacement = GetRulePart(split, 4),
                            DocumentReplacement = GetRulePart(split, 3),
                        };
                    });

                return rules.ToArray();
            }
            catch (Exception ex)
            {
                // A read or parse error gives an empty rule set for this file only, since each
                // file is read by its own call.
                ApplicationLog.WriteError(ex);
                return Array.Empty<Rule>();
            }
        }

        /// <summary>
        /// If ruleParts contains the index, and if it's not null returns it. If it's null returns null. If it does not contain index, returns null.
        /// </summary>
        internal static string? GetRulePart(string[] ruleParts, int index)
        {
            // A whitespace-only column also gives null, because it is empty after trimming; for a
            // three-column line, index 4 gives null.
            if (ruleParts.Length > index)
            {
                var rulePart = ruleParts[index]?.Trim();
                if (rulePart != null && !string.IsNullOrEmpty(rulePart))
                {
                    return rulePart;
                }
            }

            return null;
        }

        /// <summary>
        /// One parsed rules line; the optional parts are null when their column is missing or
        /// blank.
        /// </summary>
        private class Rule
        {
            public string ProcessName { get; set; }
            public string TitlePattern { get; set; }
            public string? DocumentPattern { get; set; }
            public string? TitleReplacement { get; set; }
            public string? DocumentReplacement { get; set; }
        }
    }
}
