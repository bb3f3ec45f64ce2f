// Stand-in for PiWeb's raw data entry of Zenlelio.WELVIREL.PiWeb.Serialization.Xml (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	using System;
	using System.IO;

	/// <summary>Bytes stored in a node by <see cref="IWritableNode.WriteRawData(string, byte[])"/>.</summary>
	public sealed class SerializedRawDataEntry
	{
		private readonly byte[] _Data;

		public SerializedRawDataEntry(byte[] data)
		{
			_Data = data ?? throw new ArgumentNullException(nameof(data));
		}

		/// <summary>A read-only stream over the bytes.</summary>
		public Stream GetSerializedObjectStream()
		{
			return new MemoryStream(_Data, false);
		}
	}
}
