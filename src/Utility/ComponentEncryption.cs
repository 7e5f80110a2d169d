using System;
using System.Security.Cryptography;
using System.Text;

namespace TrackIt.Utility.Encryption
{
	public static class ComponentEncryption
	{
		/// <summary>
		/// Derives a component's password from its name by a one-way hash, the same for the same
		/// name.
		/// </summary>
		public static string CreateComponentPassword(string name)
		{
			return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(name)));
		}
	}
}
