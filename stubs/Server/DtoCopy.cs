// Part of the stand-in for the PiWeb server (outside code): copies of the objects it stores and hands out.
namespace Zenlelio.WELVIREL.PiWeb.Server
{
	using System.IO;
	using System.Linq;
	using System.Runtime.Serialization.Formatters.Binary;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	/// <summary>
	/// Copies of data-service objects, so that neither the server's stored objects nor the callers' objects are shared.
	/// Attributes are kept as the server keeps them: key and string value.
	/// </summary>
	internal static class DtoCopy
	{
		/// <summary>A deep copy of a serializable object.</summary>
		public static T DeepCopy<T>(T value) where T : class
		{
			if (value == null)
				return null;
			var formatter = new BinaryFormatter();
			using (var stream = new MemoryStream())
			{
				formatter.Serialize(stream, value);
				stream.Position = 0;
				return (T)formatter.Deserialize(stream);
			}
		}

		public static Attribute[] Copy(Attribute[] attributes)
		{
			return attributes?.Where(a => a != null).Select(a => new Attribute(a.Key, a.Value)).ToArray() ?? new Attribute[0];
		}

		public static CatalogEntry Copy(CatalogEntry entry)
		{
			return new CatalogEntry { Key = entry.Key, Attributes = Copy(entry.Attributes) };
		}

		public static Catalog Copy(Catalog catalog)
		{
			return new Catalog
			{
				Uuid = catalog.Uuid,
				Name = catalog.Name,
				ValidAttributes = catalog.ValidAttributes.ToArray(),
				CatalogEntries = catalog.CatalogEntries.Where(e => e != null).Select(Copy).ToArray()
			};
		}

		/// <summary>A copy of an entity without its history, of the same kind (part or characteristic).</summary>
		public static InspectionPlanBase Copy(InspectionPlanBase entity)
		{
			InspectionPlanBase copy;
			if (entity is InspectionPlanPart part)
				copy = new InspectionPlanPart { CharChangeDate = part.CharChangeDate };
			else
				copy = new InspectionPlanCharacteristic();

			copy.Uuid = entity.Uuid;
			copy.Path = entity.Path;
			copy.Attributes = Copy(entity.Attributes);
			copy.Comment = entity.Comment;
			copy.Version = entity.Version;
			copy.Timestamp = entity.Timestamp;
			return copy;
		}
	}
}
