// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Common.Util string helpers (outside code), written from their callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Common.Util
{
	public static class StringExtensions
	{
		/// <summary>True for null and "".</summary>
		public static bool IsEmpty(this string value) => string.IsNullOrEmpty(value);
	}
}
