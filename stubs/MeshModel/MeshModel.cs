// Plain stand-in for PiWeb's CAD mesh model Zenlelio.WELVIREL.PiWeb.MeshModel.MeshModel (outside code): it does not read CAD geometry, it keeps the bytes and the name.
namespace Zenlelio.WELVIREL.PiWeb.MeshModel
{
	using System;
	using System.IO;
	using System.Text;

	/// <summary>A CAD model as the library stores it in a ".meshModel" raw data file: a name and the model's bytes.</summary>
	public class MeshModel
	{
		private const string FormatMark = "MeshModel stand-in 1";

		public MeshModel(string name, byte[] data)
		{
			Name = name;
			Data = data ?? throw new ArgumentNullException(nameof(data));
		}

		public string Name { get; private set; }

		/// <summary>The bytes of the model file it was loaded from.</summary>
		public byte[] Data { get; }

		/// <summary>Takes the name of the file the model is stored in (without extension) as the model's name.</summary>
		public void SynchronizeMetadataName(string fileName)
		{
			if (!string.IsNullOrEmpty(fileName))
			{
				Name = Path.GetFileNameWithoutExtension(fileName);
			}
		}

		/// <summary>The ".meshModel" file contents: a format mark, the name and the bytes.</summary>
		public byte[] Serialize()
		{
			using (var stream = new MemoryStream())
			{
				using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
				{
					writer.Write(FormatMark);
					writer.Write(Name ?? "");
					writer.Write(Data.Length);
					writer.Write(Data);
				}

				return stream.ToArray();
			}
		}

		/// <summary>Reads contents written by <see cref="Serialize"/>; throws for anything else.</summary>
		public static MeshModel Deserialize(Stream stream)
		{
			using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
			{
				if (reader.ReadString() != FormatMark)
				{
					throw new InvalidDataException("The data is not a mesh model.");
				}

				var name = reader.ReadString();
				var data = reader.ReadBytes(reader.ReadInt32());
				return new MeshModel(name, data);
			}
		}
	}
}
