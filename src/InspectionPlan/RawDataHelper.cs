/*
 * Opens raw data in external programs by writing it into a fresh temporary directory and starting
 * a process whose Exited handler deletes that directory; the file kind (mesh model, upload log,
 * form plot or other) picks the program. Every temporary file path goes through GetTempFilePath,
 * which keeps the file inside its directory. The file also builds RawDataTargetEntity values for
 * parts, characteristics, measurements and values, and creates timestamped RawData records with
 * content-based mime types. It turns CAD files into mesh model raw data, builds 20-byte cache keys
 * from length and MD5, and deserializes mesh models.
 */
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows.Forms;
	using log4net;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Common.IO.Interop;
	using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
	using Zenlelio.WELVIREL.PiWeb.Common.Security.Cryptography;
	using Zenlelio.WELVIREL.PiWeb.Meshmodels;
	using MeshModel = Zenlelio.WELVIREL.PiWeb.MeshModel.MeshModel;

	public static class RawDataHelper
	{
		#region Fields

		private static readonly ILog Log = LogManager.GetLogger(typeof(RawDataHelper));

		#endregion

		public static RawDataInformation[] GetValidCadModels(RawDataInformation[] infos)
		{
			// A null array yields an empty one; otherwise only entries whose file name passes
			// IsValidCadModel remain.
			return infos?.Where(info => IsValidCadModel(info.FileName)).ToArray() ?? new RawDataInformation[0];
		}

		public static Task<RawData> LoadCadModelAsync(RawDataInformation info, RawDataModel model)
		{
			// Fetches through the model only for mesh model file names; in every other case the
			// task completes at once with null.
			if (model != null && info != null && IsValidCadModel(info.FileName))
				return model.GetRawDataAsync(info, CancellationToken.None);

			return Task.FromResult((RawData)null);
		}

		public static void ExecuteRawData(RawData rawData)
		{
			if (rawData == null)
				return;

			// The checks run in order. A mesh model comes first. An upload log, matched by name or
			// mime, comes next, but only when LogViewer.exe exists beside the application. A form
			// plot, matched by name or mime, comes after that. Anything else is opened through its
			// shell file association.
			if (IsValidCadModel(rawData.FileName))
			{
				//// If we have a cad model we are executing MibaGenerator to import
				//// the data in MIBA and launching MIBA to look at it.
				ExecuteRawDataForCadData(rawData);
			}
			else if ((string.Equals(rawData.FileName, "uploadlog.logx", StringComparison.OrdinalIgnoreCase) || rawData.MimeType == MimeTypes.UploadLog) &&
				TryGetLogViewerPath(out string logViewerPath))
			{
				ExecuteRawDataForUploadLog(rawData, logViewerPath);
			}
			else if (string.Equals(rawData.FileName, "formplotdata.zip", StringComparison.OrdinalIgnoreCase) ||
				rawData.MimeType == MimeTypes.Formplot)
			{
				ExecuteRawDataForFormPlots(rawData);
			}
			else
			{
				// Single raw data
				var directoryInfo = CreateTempDirectory();
				var startInfo = new ProcessStartInfo
				{
					FileName = GetTempFilePath(directoryInfo.FullName, rawData.FileName),
					UseShellExecute = true
				};
				// The file must exist before StartProcess opens it through the shell; the
				// directory is deleted when that process exits.
				File.WriteAllBytes(startInfo.FileName, rawData.Data);
				StartProcess(startInfo, directoryInfo.FullName);
			}
		}

		public static void ExecuteRawDataForFormPlots(params RawData[] rawDatas)
		{
			var directoryInfo = CreateTempDirectory();
			// Looks for Monitor.exe beside the application, then at a path relative to a
			// development build output. If neither exists, the empty temp directory is removed and
			// nothing starts.
			var monitorFileName = Path.Combine(Application.StartupPath, "Monitor.exe");
			if (!File.Exists(monitorFileName))
			{
				monitorFileName = Path.Combine(Application.StartupPath, "..", "..", "..", "Monitor", "bin", "Debug", "Monitor.exe");
			}

			if (!File.Exists(monitorFileName))
			{
				directoryInfo.Delete(true);
				return;
			}

			foreach (var rawData in rawDatas)
			{
				// Each item gets its own GUID-named subfolder so two inputs with the same file
				// name do not overwrite each other.
				var monitorFileDirectory = Directory.CreateDirectory(Path.Combine(directoryInfo.FullName, Guid.NewGuid().ToString()));
				File.WriteAllBytes(GetTempFilePath(monitorFileDirectory.FullName, rawData.FileName), rawData.Data);
			}

			// With no inputs no file is written, so the directory is removed instead of starting
			// the viewer on an empty folder.
			if (!directoryInfo.GetFiles("*", SearchOption.AllDirectories).Any())
			{
				directoryInfo.Delete(true);
				return;
			}

			// The directory is quoted so a path with spaces reaches Monitor as one argument;
			// UseShellExecute false runs the executable directly with those arguments.
			var startInfo = new ProcessStartInfo
			{
				UseShellExecute = false,
				Arguments = "-viewFormplot \"" + directoryInfo.FullName + "\"",
				FileName = monitorFileName
			};
			StartProcess(startInfo, directoryInfo.FullName);
		}

		private static void ExecuteRawDataForCadData(RawData data)
		{
			//// If we have a cad model we are executing MibaGenerator to import
			//// the data in MIBA and launching MIBA to look at it.
			if (data == null)
				return;

			var startInfo = new ProcessStartInfo();
			var directoryPath = CreateTempDirectory().FullName;
			// Defaults to opening the written file through the shell. The block below swaps in
			// MibaGenerator, with the file path as its quoted argument, when that executable is
			// found beside the application or in the development build path.
			startInfo.FileName = GetTempFilePath(directoryPath, data.FileName);
			startInfo.UseShellExecute = true;
			File.WriteAllBytes(startInfo.FileName, data.Data);

			string generatorFilePath = Path.Combine(Application.StartupPath, "MibaGenerator.exe");
			if (!File.Exists(generatorFilePath))
			{
				generatorFilePath = Path.Combine(Application.StartupPath, "..", "..", "..", "MibaGenerator", "bin", "Debug", "MibaGenerator.exe");
			}

			if (IsValidCadModel(data.FileName) && File.Exists(generatorFilePath))
			{
				startInfo.UseShellExecute = false;
				startInfo.Arguments = $"\"{startInfo.FileName}\"";
				startInfo.FileName = generatorFilePath;
			}

			StartProcess(startInfo, directoryPath);
		}

		private static void ExecuteRawDataForUploadLog(RawData rawData, string logViewerFilePath)
		{
			if (rawData == null)
				return;

			var directoryInfo = CreateTempDirectory();
			var filePath = GetTempFilePath(directoryInfo.FullName, rawData.FileName);

			File.WriteAllBytes(filePath, rawData.Data);

			StartProcess(new ProcessStartInfo
			{
				FileName = logViewerFilePath,
				Arguments = '"' + filePath + '"',
			}, directoryInfo.FullName);
		}

		private static void StartProcess(ProcessStartInfo startInfo, string tempDirectoryPath)
		{
			// EnableRaisingEvents is required for Exited to fire; without it the temporary
			// directory would never be deleted.
			var process = new Process
			{
				StartInfo = startInfo,
				EnableRaisingEvents = true
			};

			//// Delete temp directory after process end
			process.Exited += (s, e) =>
			{
				// A failed delete is logged rather than thrown, because it runs inside the Exited
				// handler, where no caller can catch it.
				try
				{
					if (Directory.Exists(tempDirectoryPath))
					{
						Directory.Delete(tempDirectoryPath, true);
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex.Message);
				}
			};
			process.Start();
		}

		private static bool TryGetLogViewerPath(out string filePath)
		{
			var fullPath = Path.Combine(Application.StartupPath, "LogViewer.exe");
			if (File.Exists(fullPath))
			{
				filePath = fullPath;
				return true;
			}

			filePath = null;
			return false;
		}

		private static string GetTempFilePath(string directoryPath, string fileName)
		{
			// Trailing separators are trimmed so the comparison below can match GetDirectoryName,
			// which returns no trailing separator.
			var basePath = Path.GetFullPath(directoryPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			// GetFileName drops any directory parts, so 'sub\a.txt' becomes 'a.txt'. A name such
			// as '..' survives that step but resolves to the parent directory, fails the check and
			// throws.
			var filePath = Path.GetFullPath(Path.Combine(basePath, Path.GetFileName(fileName)));
			if (!string.Equals(Path.GetDirectoryName(filePath), basePath, StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException($"Invalid raw data file name '{fileName}'", nameof(fileName));

			return filePath;
		}

		private static DirectoryInfo CreateTempDirectory()
		{
			// GetTempFileName creates a unique empty file; deleting it and creating a directory at
			// the same path reuses that unique name.
			var tempDirectoryPath = Path.GetTempFileName();
			File.Delete(tempDirectoryPath);

			return Directory.CreateDirectory(tempDirectoryPath);
		}

		public static RawDataTargetEntity GetRawDataTargetEntity(IInspectionPlanEntity entity)
		{
			return new RawDataTargetEntity
			{
				Entity = entity.Type == InspectionPlanEntity.Part ? RawDataEntity.Part : RawDataEntity.Characteristic,
				Uuid = entity.Uuid.ToString()
			};
		}

		public static RawDataTargetEntity GetRawDataTargetEntity(IInspectionPlanEntity entity, Guid measurementGuid)
		{
			return new RawDataTargetEntity
			{
				Entity = entity.Type == InspectionPlanEntity.Part ? RawDataEntity.Measurement : RawDataEntity.Value,
				Uuid = entity.Type == InspectionPlanEntity.Part ? measurementGuid.ToString() : CreateRawDataEntityValueUuid(measurementGuid, entity.Uuid)
			};
		}

		public static string CreateRawDataEntityValueUuid(Guid measurement, Guid characteristic)
		{
			// Joins the two Guids in their default hyphenated form with '|' between them,
			// measurement first.
			return measurement + "|" + characteristic;
		}

		public static RawData CreateRawDataEntry(string filename, RawDataTargetEntity entity, byte[] data, int key = -1)
		{
			var now = DateTime.UtcNow;
			// The default key of -1 leaves KeySpecified false, while keys of 0 and above set it;
			// Size is 0 when data is null.
			var result = new RawData
			{
				Data = data,
				Size = data?.Length ?? 0,
				FileName = filename,
				MimeType = MimeTypeHelper.GetMime(data),
				Key = key,
				KeySpecified = key > -1,
				Target = entity,
				Created = now,
				LastModified = now
			};

			var extension = Path.GetExtension(filename);
			// Only content detected as zip is refined further. The extension comparisons are
			// ordinal and therefore case-sensitive, and a zip whose extension matches none of them
			// keeps the zip mime type.
			if (!string.Equals(result.MimeType, MimeTypes.Zip, StringComparison.Ordinal))
				return result;

			//// Match the extensions to get the mime type for zipped piweb raw datas
			if (string.Equals(extension, MimeTypes.PropertiesFileExtension, StringComparison.Ordinal))
			{
				result.MimeType = MimeTypes.Properties;
			}
			else if (string.Equals(extension, MimeTypes.FormplotFileExtension, StringComparison.Ordinal))
			{
				result.MimeType = MimeTypes.Formplot;
			}
			else if (string.Equals(extension, MimeTypes.MeshModelFileExtension, StringComparison.Ordinal))
			{
				result.MimeType = MimeTypes.MeshModel;
			}

			return result;
		}

		public static RawData CreateRawDataEntry(byte[] data, RawDataInformation meta)
		{
			var now = DateTime.UtcNow;
			// Name, mime, key and target come from meta, but the timestamps are reset to now and
			// Size is taken from data.
			return new RawData
			{
				Data = data,
				Size = data?.Length ?? 0,
				FileName = meta.FileName,
				MimeType = meta.MimeType,
				Key = meta.Key,
				KeySpecified = meta.Key > -1,
				Target = meta.Target,
				Created = now,
				LastModified = now
			};
		}

		public static RawData CreateModelRawDataEntry(string filename, RawDataTargetEntity entity, Notifier notifier, bool generatePreviewImage)
		{
			if (filename == null || entity == null)
				return null;

			// C# matches cases regardless of their order, so default handles every format other
			// than pdf and meshmodel. It loads and serializes the model and names it after the
			// source file with the mesh model extension; if loading fails, it logs a warning and
			// returns null.
			switch (ModelLoader.GetModelFileFormat(filename))
			{
				default:
					//// Use generic loader
					var meshModel = ModelLoader.LoadModel(filename, notifier, generatePreviewImage);
					if (meshModel != null)
						return CreateRawDataEntry(Path.GetFileNameWithoutExtension(filename) + MimeTypes.MeshModelFileExtension, entity, meshModel.Serialize());
					
					Log.Warn($"Error loading cad model '{filename}'");
					break;

				case ModelFileFormat.pdf:
					// A file reported as pdf whose name lacks a .pdf ending yields null.
					if (!filename.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
						break;
					return CreateRawDataEntry(Path.GetFileName(filename), entity, File.ReadAllBytes(filename));

				case ModelFileFormat.meshmodel:
					// Mesh model files are stored byte for byte under their original name.
					return CreateRawDataEntry(Path.GetFileName(filename), entity, File.ReadAllBytes(filename));
			}

			return null;
		}

		public static byte[] GetDataCacheKey(this RawData data)
		{
			// Bytes 0 to 3 hold the data length from BitConverter and bytes 4 to 19 hold the
			// 16-byte MD5; when no MD5 is stored, the hash is computed from the bytes.
			var key = new byte[20];
			BitConverter.GetBytes(data.Data.Length).CopyTo(key, 0);
			if (data.MD5 != Guid.Empty)
			{
				data.MD5.ToByteArray().CopyTo(key, 4);
			}
			else
			{
				data.Data.ComputeHash().ToByteArray().CopyTo(key, 4);
			}
			return key;
		}

		public static byte[] GetDataCacheKey(this RawDataInformation info)
		{
			var key = new byte[20];
			// Builds the same layout from the stored Size and MD5, so no data bytes are needed.
			BitConverter.GetBytes(info.Size).CopyTo(key, 0);
			info.MD5.ToByteArray().CopyTo(key, 4);
			return key;
		}

		#region Private

		private static bool IsMeshModelFile(string filename)
		{
			return filename != null && filename.EndsWith(MimeTypes.MeshModelFileExtension, StringComparison.OrdinalIgnoreCase);
		}

		public static bool IsImageFile(string filename)
		{
			// Only .jpg and .png endings count, compared without case.
			return filename != null && (filename.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
				filename.EndsWith(".png", StringComparison.OrdinalIgnoreCase));
		}

		public static bool IsValidCadModel(string filename)
		{
			// Path parts are stripped before the extension test, and a null name stays null, so
			// IsMeshModelFile returns false.
			filename = Path.GetFileName(filename)?.Trim().ToLower();
			return IsMeshModelFile(filename);
		}

		public static MeshModel GetMeshModel(RawData data)
		{
			if (data == null)
			{
				return null;
			}

			try
			{
				// Any failure, including null Data, which makes the MemoryStream constructor
				// throw, is logged and turns into a null result.
				using (var ms = new MemoryStream(data.Data))
				{
					var model = MeshModel.Deserialize(ms);
					model.SynchronizeMetadataName(data.FileName);
					return model;
				}
			}
			catch (Exception ex)
			{
				Log.Warn("Cannot load MeshModel from RawData", ex);
				Log.WarnFormat("Cannot load MeshModel from RawData '{0}' ({1}:{2})", data.FileName, data.Target.Entity, data.Target.Uuid);
			}

			return null;
		}

		#endregion
	}
}
