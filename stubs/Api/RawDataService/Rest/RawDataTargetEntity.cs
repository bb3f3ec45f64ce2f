// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest.RawDataTargetEntity (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest
{
	using System;

	/// <summary>
	/// The entity raw data is attached to: its kind and its uuid as a string (a value's uuid is
	/// "measurement|characteristic"). The part with the empty uuid is the root part.
	/// </summary>
	[Serializable]
	public class RawDataTargetEntity
	{
		public RawDataTargetEntity()
		{
		}

		public RawDataTargetEntity(RawDataEntity entity, string uuid)
		{
			Entity = entity;
			Uuid = uuid;
		}

		public RawDataEntity Entity { get; set; }

		public string Uuid { get; set; }

		public static RawDataTargetEntity CreateForPart(Guid partUuid)
		{
			return new RawDataTargetEntity(RawDataEntity.Part, partUuid.ToString());
		}

		public override string ToString()
		{
			return Entity + " " + Uuid;
		}
	}
}
