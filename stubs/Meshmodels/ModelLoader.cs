// Plain stand-in for PiWeb's CAD model loader Zenlelio.WELVIREL.PiWeb.Meshmodels.ModelLoader (outside code): it does not convert CAD formats, it keeps the file's bytes and name.
namespace Zenlelio.WELVIREL.PiWeb.Meshmodels
{
	using System;
	using System.IO;
	using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
	using MeshModel = Zenlelio.WELVIREL.PiWeb.MeshModel.MeshModel;

	/// <summary>Loads model files.</summary>
	public static class ModelLoader
	{
		/// <summary>The format of the file, told by its extension.</summary>
		public static ModelFileFormat GetModelFileFormat(string fileName)
		{
			var extension = Path.GetExtension(fileName ?? "");
			if (string.Equals(extension, ".pdf", StringComparison.OrdinalIgnoreCase))
			{
				return ModelFileFormat.pdf;
			}

			return string.Equals(extension, ".meshModel", StringComparison.OrdinalIgnoreCase) ? ModelFileFormat.meshmodel : ModelFileFormat.unknown;
		}

		/// <summary>
		/// A model of the file: its bytes, named after the file; null when the file is missing or empty.
		/// The stand-in makes no preview image and reports no progress.
		/// </summary>
		public static MeshModel LoadModel(string fileName, Notifier notifier, bool generatePreviewImage)
		{
			if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
			{
				return null;
			}

			var data = File.ReadAllBytes(fileName);
			return data.Length == 0 ? null : new MeshModel(Path.GetFileNameWithoutExtension(fileName), data);
		}
	}
}
