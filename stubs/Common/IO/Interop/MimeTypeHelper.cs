// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Common.IO.Interop.MimeTypeHelper (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Common.IO.Interop
{
	using System.Linq;
	using System.Text;

	/// <summary>Finds the MIME type of data from its first bytes (as Windows' FindMimeFromData does for the common formats).</summary>
	public static class MimeTypeHelper
	{
		private static readonly (byte[] Magic, string Mime)[] _Signatures =
		{
			(new byte[] { 0x50, 0x4B, 0x03, 0x04 }, "application/x-zip-compressed"),
			(new byte[] { 0x50, 0x4B, 0x05, 0x06 }, "application/x-zip-compressed"),
			(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, "image/png"),
			(new byte[] { 0xFF, 0xD8, 0xFF }, "image/jpeg"),
			(Encoding.ASCII.GetBytes("GIF8"), "image/gif"),
			(Encoding.ASCII.GetBytes("BM"), "image/bmp"),
			(new byte[] { 0x49, 0x49, 0x2A, 0x00 }, "image/tiff"),
			(new byte[] { 0x4D, 0x4D, 0x00, 0x2A }, "image/tiff"),
			(Encoding.ASCII.GetBytes("%PDF"), "application/pdf"),
			(new byte[] { 0x1F, 0x8B }, "application/x-gzip-compressed"),
			(Encoding.ASCII.GetBytes("<?xml"), "text/xml"),
		};

		public static string GetMime(byte[] data)
		{
			if (data == null || data.Length == 0)
				return "application/octet-stream";

			foreach (var (magic, mime) in _Signatures)
			{
				if (data.Length >= magic.Length && data.Take(magic.Length).SequenceEqual(magic))
					return mime;
			}

			return IsText(data) ? "text/plain" : "application/octet-stream";
		}

		private static bool IsText(byte[] data)
		{
			return data.Take(512).All(b => b >= 0x20 || b == 0x09 || b == 0x0A || b == 0x0D);
		}
	}
}
