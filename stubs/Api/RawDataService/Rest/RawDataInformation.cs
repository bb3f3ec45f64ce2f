// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest.RawDataInformation (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest
{
	using System;

	/// <summary>
	/// The description of a raw data file: its target, its key among the target's files (-1 or not
	/// <see cref="KeySpecified"/> for a file the server has not numbered yet), name, MIME type, MD5, size and dates.
	/// </summary>
	[Serializable]
	public class RawDataInformation
	{
		public RawDataInformation()
		{
			Key = -1;
		}

		public RawDataInformation(RawDataTargetEntity target, int key)
		{
			Target = target;
			Key = key;
			KeySpecified = key >= 0;
		}

		/// <summary>Copies <paramref name="other"/> (its target too).</summary>
		public RawDataInformation(RawDataInformation other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));
			Target = other.Target == null ? null : new RawDataTargetEntity(other.Target.Entity, other.Target.Uuid);
			Key = other.Key;
			KeySpecified = other.KeySpecified;
			FileName = other.FileName;
			MimeType = other.MimeType;
			MD5 = other.MD5;
			Size = other.Size;
			Created = other.Created;
			LastModified = other.LastModified;
		}

		public RawDataTargetEntity Target { get; set; }

		public int Key { get; set; }

		public bool KeySpecified { get; set; }

		public string FileName { get; set; }

		public string MimeType { get; set; }

		public Guid MD5 { get; set; }

		public int Size { get; set; }

		public DateTime Created { get; set; }

		public DateTime LastModified { get; set; }

		public override string ToString()
		{
			return $"{FileName} ({Target}, key {Key})";
		}
	}
}
