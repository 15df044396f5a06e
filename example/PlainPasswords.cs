using Finkit.ManicTime.Common.Servers.Repositories;

namespace Example
{
	/// <summary>
	/// The example keeps passwords and tokens as plain text, so decrypting gives them back as they are.
	/// </summary>
	public class PlainPasswords : IPE
	{
		public string DecryptPassword(string encrypted) => encrypted;
	}
}
