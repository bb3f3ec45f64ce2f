// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Common.Security.Cryptography.HashBuilder (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Common.Security.Cryptography
{
	using System;
	using System.Security.Cryptography;

	public static class HashBuilder
	{
		/// <summary>The MD5 hash of the bytes, as a Guid made of the 16 hash bytes (<c>new Guid(md5)</c>).</summary>
		public static Guid ComputeHash(this byte[] data)
		{
			if (data == null)
				throw new ArgumentNullException(nameof(data));

			using (var md5 = MD5.Create())
			{
				return new Guid(md5.ComputeHash(data));
			}
		}
	}
}
