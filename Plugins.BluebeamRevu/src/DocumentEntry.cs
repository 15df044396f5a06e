/*
 * Holds one immutable record read from a recent-files database by DocumentReader, carrying a
 * file's folder, name, last write time, revision, label and category so the retriever can rebuild
 * its full path.
 */
using System;

internal class DocumentEntry
{
	private readonly string _FolderPath;

	private readonly string _FileName;

	private readonly DateTime _LastWriteTimeUtc;

	private readonly int _Revision;

	private readonly string _Label;

	private readonly string _Category;

	public string FolderPath => _FolderPath;

	public string FileName => _FileName;

	public DateTime LastWriteTimeUtc => _LastWriteTimeUtc;

	public int Revision => _Revision;

	public string Label => _Label;

	public string Category => _Category;

	/// <summary>
	/// Values are stored as given with no checks, so null strings pass through unchanged.
	/// </summary>
	public DocumentEntry(string FolderPath, string FileName, DateTime LastWriteTimeUtc, int Revision, string Label, string Category)
	{
		_FolderPath = FolderPath;
		_FileName = FileName;
		_LastWriteTimeUtc = LastWriteTimeUtc;
		_Revision = Revision;
		_Label = Label;
		_Category = Category;
	}
}
