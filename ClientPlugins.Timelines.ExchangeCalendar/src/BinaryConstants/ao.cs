using System;
using System.IO;

namespace BinaryConstants
{
  /// <summary>
  /// Decoder of the part's hidden string table; the table's text is not available in this source.
  /// </summary>
  internal static class ao
  {
    public static Stream lp(Stream encoded) => throw new NotSupportedException("The hidden string table is not available.");
  }
}
