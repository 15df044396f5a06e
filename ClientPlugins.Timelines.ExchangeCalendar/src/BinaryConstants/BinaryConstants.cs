/*
 * Loads a string table from an embedded resource once, on first use, and serves its entries by
 * integer key. The resource name itself comes from DecodeResourceName with key 0. Entries are
 * keyed by their byte offset in the stream, so a caller's key must match an offset mixed exactly
 * as the Nodes constructor mixes it.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace BinaryConstants
{
  internal delegate string StringDecoder(int p0);

  internal sealed class Nodes
  {
    private static readonly StringDecoder decoder;
    public static readonly Nodes Instance;
    private readonly Dictionary<int, string> strings;

    static Nodes()
    {
      // The decoder must be assigned before Instance is created, because the constructor calls it;
      // in the reverse order the type initializer would fail.
      Nodes.decoder = new StringDecoder(BitStream.DecodeResourceName);
      Nodes.Instance = new Nodes();
    }

    private Nodes()
    {
      Stream manifestResourceStream = ao.lp(Assembly.GetExecutingAssembly().GetManifestResourceStream(Nodes.decoder(0)));
      this.strings = new Dictionary<int, string>();
      long length = (long)manifestResourceStream.Length;
      BinaryReader binaryReader = new BinaryReader(manifestResourceStream);
      // Each key is (offset + 7) XOR 36688, since + binds tighter than ^; the first string, at
      // offset 0, gets 7 ^ 36688 = 36695. Distinct offsets give distinct keys, so Add never sees a
      // duplicate.
      while (manifestResourceStream.Position < length)
        this.strings.Add((int)manifestResourceStream.Position + 7 ^ 36688, binaryReader.ReadString());
    }

    /// <summary>
    /// Throws KeyNotFoundException for a key that matches no string offset.
    /// </summary>
    public string Get(int key) => this.strings[key];
  }

  internal sealed class BitStream
  {
    public static string Lookup(int key) => Nodes.Instance.Get(key);

    public static string DecodeResourceName(int key)
    {
      char[] charArray = "×Ôáôö".ToCharArray();
      for (int index = charArray.Length - 1; index >= 0; --index)
        charArray[index] = (char)((int)charArray[index] ^ 135 ^ key);
      return new string(charArray);
    }
  }
}
