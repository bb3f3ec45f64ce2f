// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest.RawData (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest
{
	/// <summary>
	/// A <see cref="RawDataInformation"/> together with the bytes of its file.
	/// </summary>
	public class RawData : RawDataInformation
	{
		public RawData()
		{
		}

		public RawData(RawDataInformation info, byte[] data) : base(info)
		{
			Data = data;
		}

		/// <summary>
		/// The content of the raw data file.
		/// </summary>
		public byte[] Data { get; set; }
	}
}
