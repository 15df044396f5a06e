// Stand-in for a jump-list reading library: reads a plain text form of an automatic jump list.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace JumpList.Automatic
{
	/// <summary>
	/// One automatic jump list. Its text form has one entry a line: the time the file was last
	/// opened (ISO 8601), a tab, and the file's full path.
	/// </summary>
	public class AutomaticDestination
	{
		public AutomaticDestination(string sourceFile)
		{
			DestListEntries = File.ReadAllLines(sourceFile)
				.Where(x => x.Contains('\t'))
				.Select(x => x.Split('\t', 2))
				.Select(x => new DestListEntry(x[1].Trim(), DateTime.Parse(x[0], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal)))
				.ToList();
		}

		public List<DestListEntry> DestListEntries { get; }
	}

	public class DestListEntry
	{
		public DestListEntry(string path, DateTime lastModified)
		{
			Path = path;
			LastModified = lastModified;
		}

		public string Path { get; }

		public DateTime LastModified { get; }
	}
}
