/*
 * Tests the Bluebeam Revu document lookup by writing a binary recent-files list into the test's
 * application-data folder and asking the host which document lies behind a window title. Each test
 * calls TestHost.Document with a process name, a title and major version 20, and that helper also
 * asserts that no retriever reported an error.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace Tests
{
	public class BluebeamRevuTests
	{
		/// <summary>
		/// Writes Revu.20/Recent.dat with a BinaryWriter: a uint 1, a long 0 and the entry count,
		/// then for each entry a long, a bool, the folder and file names as length-prefixed UTF-8
		/// strings, the write time in ticks, an int 3 and two more strings.
		/// </summary>
		private static void WriteRecentFiles(string appData, params (string Folder, string File, DateTime WriteTime)[] entries)
		{
			var folder = Directory.CreateDirectory(Path.Combine(appData, "Revu.20")).FullName;
			using var writer = new BinaryWriter(File.Create(Path.Combine(folder, "Recent.dat")), Encoding.UTF8);
			writer.Write(1u);
			writer.Write(0L);
			writer.Write((uint)entries.Length);
			foreach (var entry in entries)
			{
				writer.Write(0L);
				writer.Write(false);
				writer.Write(entry.Folder);
				writer.Write(entry.File);
				writer.Write(entry.WriteTime.Ticks);
				writer.Write(3);
				writer.Write("label");
				writer.Write(" category ");
			}
		}

		[Fact]
		public void TitleNamingListedFileGivesItsFolderPathAndName()
		{
			using var test = new TestHost();
			WriteRecentFiles(test.AppData,
				("/old", "plan.pdf", new DateTime(2024, 1, 1)),
				("/drawings", "plan.pdf", new DateTime(2025, 1, 1)),
				("/drawings", "other.pdf", new DateTime(2025, 1, 1)));

			// Two entries are named plan.pdf, and the test expects the one with the later write
			// time (2025, in /drawings) to win over /old, even with an asterisk after the name in
			// the title.
			var document = test.Document("Revu.exe", "Bluebeam Revu - plan* - Markups", 20);

			Assert.NotNull(document);
			Assert.Equal("plan.pdf", document!.DocumentGroupName);
			Assert.Equal(Path.Combine("/drawings", "plan.pdf"), document.DocumentName);
		}

		[Fact]
		public void TitleNamingNoListedFileGivesNothing()
		{
			using var test = new TestHost();
			WriteRecentFiles(test.AppData, ("/drawings", "plan.pdf", new DateTime(2025, 1, 1)));

			// No listed file is named after "section", so no document is expected.
			Assert.Null(test.Document("Revu.exe", "Bluebeam Revu - section - Markups", 20));
		}

		[Fact]
		public void MissingRecentFilesGivesNothing()
		{
			using var test = new TestHost();

			// No Recent.dat is written here; Document also asserts that no answer carries an
			// error, so a missing file must give no document rather than a failure.
			Assert.Null(test.Document("Bluebeam Revu.exe", "Bluebeam Revu - plan - Markups", 20));
		}
	}
}
