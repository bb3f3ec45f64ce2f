// Plain stand-in for PiWeb's CAD mesh model Zenlelio.WELVIREL.PiWeb.MeshModel.MeshModel (outside code): it does not read CAD geometry, it keeps the bytes and the name.
namespace Zenlelio.WELVIREL.PiWeb.MeshModel
{
	using System;
	using System.IO;
	using System.IO.Compression;

	/// <summary>A CAD model as the library stores it in a ".meshModel" raw data file: a name and the model's bytes.</summary>
	public class MeshModel
	{
		private const string EntryExtension = ".model";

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

		/// <summary>The ".meshModel" file contents: a zip archive with one entry, named after the model, holding the bytes.</summary>
		public byte[] Serialize()
		{
			using (var stream = new MemoryStream())
			{
				using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
				using (var entry = archive.CreateEntry((Name ?? "") + EntryExtension).Open())
				{
					entry.Write(Data, 0, Data.Length);
				}

				return stream.ToArray();
			}
		}

		/// <summary>Reads contents written by <see cref="Serialize"/>; throws for anything else.</summary>
		public static MeshModel Deserialize(Stream stream)
		{
			using (var archive = new ZipArchive(stream, ZipArchiveMode.Read, true))
			{
				if (archive.Entries.Count != 1 || !archive.Entries[0].FullName.EndsWith(EntryExtension, StringComparison.Ordinal))
				{
					throw new InvalidDataException("The data is not a mesh model.");
				}

				using (var entry = archive.Entries[0].Open())
				using (var data = new MemoryStream())
				{
					entry.CopyTo(data);
					return new MeshModel(Path.GetFileNameWithoutExtension(archive.Entries[0].FullName), data.ToArray());
				}
			}
		}
	}
}
