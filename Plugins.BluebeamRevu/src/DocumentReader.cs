/*
 * Parses a recent-files stream into DocumentEntry records: a header, then a count, then that many
 * entries, each prefixed by values that are read only to advance the stream.
 */
using System.IO;
using System.Linq;

internal static class DocumentReader
{
	public static DocumentEntry[] ReadAll(BinaryReader reader)
	{
		// These header values are read and discarded only to keep the reader aligned with the
		// count that follows.
		reader.ReadUInt32();
		reader.ReadInt64();
		uint count = reader.ReadUInt32();
		// A count of zero yields an empty array; each iteration consumes exactly one entry from
		// the stream.
		return Enumerable.Range(1, (int)count).Select(delegate(int _)
		{
			reader.ReadInt64();
			reader.ReadBoolean();
			return ReadFileInfo(reader);
		}).ToArray();
	}

	private static DocumentEntry ReadFileInfo(BinaryReader reader)
	{
		string folderPath = reader.ReadString();
		string fileName = reader.ReadString();
		// The stored value is used as ticks, so the result has an unspecified DateTime kind.
		System.DateTime lastWriteTimeUtc = new System.DateTime(reader.ReadInt64());
		int revision = reader.ReadInt32();
		string label = reader.ReadString();
		string category = reader.ReadString().Trim();
		return new DocumentEntry(folderPath, fileName, lastWriteTimeUtc, revision, label, category);
	}
}
