/*
 * Tests the custom-title retriever, which reads tab-separated rules from
 * TitleWindowRules_Local.ini in its plug-in content folder and, with the UseCustomTitleRetriever
 * setting on, looks up full paths in automatic jump lists under application data. WriteLocalRules
 * and WriteJumpList write those inputs per test, the jump list in the one-entry-a-line text form
 * that AutomaticDestination parses. Most tests ask through TestHost.Document, while Ask reads the
 * retriever's own answer for a given ApplicationInfo object so the caching tests can reuse one
 * record.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Xunit;

namespace Tests
{
	public class CustomTitleTests
	{
		private static void WriteLocalRules(TestHost test, params string[] lines)
		{
			var folder = Directory.CreateDirectory(Path.Combine(test.DataDir, "Plugins", "Plugins.CustomTitle", "Content")).FullName;
			File.WriteAllText(Path.Combine(folder, "TitleWindowRules_Local.ini"), string.Join(Environment.NewLine, lines));
		}

		private static void WriteJumpList(TestHost test, params string[] entries)
		{
			var folder = Directory.CreateDirectory(Path.Combine(test.AppData, "Microsoft", "Windows", "Recent", "AutomaticDestinations")).FullName;
			File.WriteAllLines(Path.Combine(folder, "editor.automaticDestinations-ms"), entries);
		}

		/// <summary>
		/// Single throws unless exactly one answer comes from CustomTitleRetreiver; unlike
		/// TestHost.Document this does not assert that the other answers carry no error.
		/// </summary>
		private static DocumentInfo? Ask(TestHost test, ApplicationInfo application)
		{
			return test.Host.FindDocuments(application).Single(x => x.Retriever == "CustomTitleRetreiver").Document;
		}

		/// <summary>
		/// ProcessId 42 is the same id the jump-list tests pass to Document.
		/// </summary>
		private static ApplicationInfo Window(string title) => new() { ProcessName = "Editor", WindowTitle = title, ProcessId = 42 };

		[Fact]
		public void TitlePatternCaptureIsTheDocumentGroup()
		{
			using var test = new TestHost();
			// The line starting with ";" is skipped as a comment; the rule names process "editor"
			// while the window reports "EDITOR", so matching is expected to ignore case, and the
			// capture serves as both group and document name with type File.
			WriteLocalRules(test, "; comment", "editor\t^(.+) - Editor$");

			var document = test.Document("EDITOR", "report.txt - Editor");

			Assert.Equal(("report.txt", "report.txt", "File"), (document!.DocumentGroupName, document.DocumentName, document.DocumentType));
		}

		[Fact]
		public void TitleReplacementAndDocumentPattern()
		{
			using var test = new TestHost();
			// Columns here are process, title pattern, document pattern, an empty column and a
			// replacement: $2/$1 gives "work/report.txt" as the group, while the document
			// pattern's capture gives "work" as the name.
			WriteLocalRules(test, "editor\t^(.+) \\[(.+)\\] - Editor$\t\\[(.+)\\]\t\t$2/$1");

			var document = test.Document("editor", "report.txt [work] - Editor");

			Assert.Equal(("work/report.txt", "work"), (document!.DocumentGroupName, document.DocumentName));
		}

		[Fact]
		public void RuleWhoseReplacementDoesNotMatchIsSkipped()
		{
			using var test = new TestHost();
			// The first rule's title pattern fails on "report.txt - Editor", so the test expects
			// the second rule to answer; process "viewer" has no rule at all and gets nothing.
			WriteLocalRules(test, "editor\t^(.+) - Other$\t\t\t$1", "editor\t^(.+) - Editor$");

			Assert.Equal("report.txt", test.Document("editor", "report.txt - Editor")!.DocumentGroupName);
			Assert.Null(test.Document("viewer", "report.txt - Editor"));
		}

		[Fact]
		public void RulesFileWithOtherLineEndingsThanThePlatformsKeepsEveryRule()
		{
			using var test = new TestHost();
			// Joins with "\r" where the platform uses "\n" and with "\n" otherwise, so the file
			// never has the platform's line ending, yet both rules must still be read.
			WriteLocalRules(test, string.Join(Environment.NewLine == "\n" ? "\r" : "\n", "editor\t^(.+) - Other$", "editor\t^(.+) - Editor$"));

			Assert.Equal("report.txt", test.Document("editor", "report.txt - Editor")!.DocumentGroupName);
		}

		[Fact]
		public void AnswerIsCachedForItsApplicationRecordOnly()
		{
			using var test = new TestHost();
			WriteLocalRules(test, "editor\t^(.+) - Editor$");
			var application = Window("first.txt - Editor");
			Ask(test, application);

			// Changing the title on the same record must still give first.txt, while a new record
			// with the new title gets second.txt, so the answer is expected to be kept per record
			// object and not per title.
			application.WindowTitle = "second.txt - Editor";

			Assert.Equal("first.txt", Ask(test, application)!.DocumentGroupName);
			Assert.Equal("second.txt", Ask(test, Window("second.txt - Editor"))!.DocumentGroupName);
		}

		[Fact]
		public void EditOfLocalRulesIsPickedUp()
		{
			using var test = new TestHost();
			WriteLocalRules(test, "editor\t^(.+) - Editor$");
			Assert.NotNull(test.Document("editor", "report.txt - Editor"));

			WriteLocalRules(test, "editor\t^(.+) - Other$");

			// The edited rules are expected to be picked up in the background, so the test polls
			// every 100 ms for up to 10 seconds before the final assertion.
			var watch = Stopwatch.StartNew();
			while (test.Document("editor", "report.txt - Editor") != null && watch.Elapsed < TimeSpan.FromSeconds(10))
				Thread.Sleep(100);
			Assert.Null(test.Document("editor", "report.txt - Editor"));
		}

		[Fact]
		public void WithSettingOnDocumentNameIsNewestJumpListPath()
		{
			using var test = new TestHost();
			// Set before Host is first used, because TestHost copies Settings into the PluginHost
			// only when it creates it.
			test.Settings["UseCustomTitleRetriever"] = "true";
			WriteLocalRules(test, "editor\t^(.+) - Editor$");
			// /docs/other.txt is newest but has another file name, and /old/report.txt is older
			// than /docs/report.txt, so the expected path is the newest entry whose file name
			// equals the title capture.
			WriteJumpList(test, "2025-01-01T10:00:00Z\t/old/report.txt", "2025-03-01T10:00:00Z\t/docs/report.txt", "2025-06-01T10:00:00Z\t/docs/other.txt");

			Assert.Equal("/docs/report.txt", test.Document("editor", "report.txt - Editor", processId: 42)!.DocumentName);
		}

		[Fact]
		public void AnswerWithoutJumpListPathIsAskedAgain()
		{
			using var test = new TestHost();
			test.Settings["UseCustomTitleRetriever"] = "true";
			WriteLocalRules(test, "editor\t^(.+) - Editor$");
			var application = Window("report.txt - Editor");

			// With no jump list yet the name falls back to the title capture; the test expects
			// that answer not to be kept, since the same record asked again after the jump list
			// appears gets the full path.
			Assert.Equal("report.txt", Ask(test, application)!.DocumentName);
			WriteJumpList(test, "2025-03-01T10:00:00Z\t/docs/report.txt");

			Assert.Equal("/docs/report.txt", Ask(test, application)!.DocumentName);
		}

		[Fact]
		public void TurningSettingOnAfterStartReachesJumpLists()
		{
			using var test = new TestHost();
			WriteLocalRules(test, "editor\t^(.+) - Editor$");
			WriteJumpList(test, "2025-03-01T10:00:00Z\t/docs/report.txt");
			Assert.Equal("report.txt", test.Document("editor", "report.txt - Editor", processId: 42)!.DocumentName);

			// Changed through the host's own settings, since editing test.Settings after Host
			// exists no longer reaches it.
			test.Host.Settings.Set("UseCustomTitleRetriever", "true");

			Assert.Equal("/docs/report.txt", test.Document("editor", "report.txt - Editor", processId: 42)!.DocumentName);
		}
	}
}
