using System;

/// <summary>
/// The plug-in's hidden string table; its text is not available in this source.
/// </summary>
internal static class n
{
	public static string eu(int id)
	{
		throw new NotSupportedException("Hidden string " + id + " is not available.");
	}
}

namespace Plugins.CustomTitle
{
	/// <summary>
	/// The plug-in's hidden resources; their text is not available in this source.
	/// </summary>
	internal static class Resource
	{
		public static string ii => throw new NotSupportedException("The default rules resource is not available.");
	}
}
