/*
 * Tests for the static RawDataHelper functions. They check the raw data target built for parts,
 * characteristics, measurements and values, and the MIME type chosen when an entry is created.
 * They also convert a CAD file into a mesh model entry and load it back, compare cache keys before
 * and after an upload, and check that ExecuteRawData writes its file into a temporary folder.
 * RawDataModelTests.Connect supplies a server-backed part and characteristic for the tests that
 * need them.
 */
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Tests
{
	using System;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Text;
	using Xunit;
	using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;

	public class RawDataHelperTests
	{
		/// <summary>
		/// These bytes are the content for the theory rows marked zip, where the expected type
		/// depends on the file extension.
		/// </summary>
		private static readonly byte[] Zip = { 0x50, 0x4B, 0x03, 0x04, 1, 2 };

		[Fact]
		public void GetRawDataTargetEntity_NamesPartsCharacteristicsMeasurementsAndValues()
		{
			var (_, part, characteristic) = RawDataModelTests.Connect("mem://rawhelper-targets");
			var measurement = Guid.NewGuid();

			var targets = new[]
			{
				RawDataHelper.GetRawDataTargetEntity(part),
				RawDataHelper.GetRawDataTargetEntity(characteristic),
				RawDataHelper.GetRawDataTargetEntity(part, measurement),
				RawDataHelper.GetRawDataTargetEntity(characteristic, measurement)
			};

			Assert.Equal("Part Characteristic Measurement Value", string.Join(" ", targets.Select(t => t.Entity)));
			// With a measurement, a part target becomes Measurement with the measurement Uuid
			// alone. A characteristic target becomes Value with the Uuid
			// "measurement|characteristic".
			Assert.Equal(new[] { part.Uuid.ToString(), characteristic.Uuid.ToString(), measurement.ToString(), measurement + "|" + characteristic.Uuid }, targets.Select(t => t.Uuid));
		}

		[Theory]
		[InlineData("a.txt", false, "text/plain")]
		[InlineData("a.zip", true, "application/x-zip-compressed")]
		[InlineData("a.prpx", true, "application/x-zenlelio-piweb-properties")]
		[InlineData("a.pltx", true, "application/x-zenlelio-piweb-formplot")]
		[InlineData("a.meshModel", true, "application/x-zenlelio-piweb-meshmodel")]
		public void CreateRawDataEntry_TakesTheMimeTypeFromTheBytesAndPiWebZipTypesFromTheExtension(string name, bool zip, string mimeType)
		{
			var target = new RawDataTargetEntity(RawDataEntity.Part, Guid.NewGuid().ToString());
			// Rows not marked zip use the ASCII bytes of "text", which are expected to give
			// text/plain whatever the name.
			var data = zip ? Zip : Encoding.ASCII.GetBytes("text");

			var entry = RawDataHelper.CreateRawDataEntry(name, target, data);

			Assert.Equal(mimeType, entry.MimeType);
			// A newly created entry is expected to have no server key yet (Key -1, KeySpecified
			// false), and its Size equals the byte count.
			Assert.Equal(new object[] { name, target, data.Length, -1, false }, new object[] { entry.FileName, entry.Target, entry.Size, entry.Key, entry.KeySpecified });
		}

		[Fact]
		public void CreateModelRawDataEntry_StoresACadFileAsMeshModelThatLoadsBack()
		{
			var (model, part, _) = RawDataModelTests.Connect("mem://rawhelper-cad");
			var target = RawDataHelper.GetRawDataTargetEntity(part);
			// Each run works in a new temporary folder, which the finally block removes.
			var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rawhelper-" + Guid.NewGuid()));
			try
			{
				var cadFile = Path.Combine(folder.FullName, "Housing.stp");
				File.WriteAllBytes(cadFile, new byte[] { 1, 2, 3 });
				var pdfFile = Path.Combine(folder.FullName, "Drawing.pdf");
				File.WriteAllText(pdfFile, "%PDF-1.4");

				// The .stp file is expected to come out as Housing.meshModel with the mesh model
				// MIME type, while the PDF keeps its name and gets application/pdf.
				var entry = RawDataHelper.CreateModelRawDataEntry(cadFile, target, null, false);
				var pdf = RawDataHelper.CreateModelRawDataEntry(pdfFile, target, null, false);
				// A path to a file that does not exist gives null instead of an entry.
				Assert.Null(RawDataHelper.CreateModelRawDataEntry(Path.Combine(folder.FullName, "missing.stp"), target, null, false));
				Assert.Equal(new[] { "Housing.meshModel", "application/x-zenlelio-piweb-meshmodel", "Drawing.pdf", "application/pdf" }, new[] { entry.FileName, entry.MimeType, pdf.FileName, pdf.MimeType });
				model.RawDataModel.WriteRawDataAsync(entry, pdf).Wait();

				var infos = model.RawDataModel.GetRawDataInfoAsync(target, true).Result;
				// Of the two stored files, exactly one is expected to count as a valid CAD model.
				var cadInfo = RawDataHelper.GetValidCadModels(infos).Single();
				// Loading the PDF as a CAD model gives null, whereas the mesh model loads back
				// under the name Housing with the original three bytes.
				Assert.Null(RawDataHelper.LoadCadModelAsync(infos.Single(i => i.FileName == "Drawing.pdf"), model.RawDataModel).Result);
				var meshModel = RawDataHelper.GetMeshModel(RawDataHelper.LoadCadModelAsync(cadInfo, model.RawDataModel).Result);
				Assert.Equal("Housing", meshModel.Name);
				Assert.Equal(new byte[] { 1, 2, 3 }, meshModel.Data);
				Assert.Null(RawDataHelper.GetMeshModel(pdf));
			}
			finally
			{
				// This runs even when an assertion fails, and deletes the folder with its files.
				folder.Delete(true);
			}
		}

		[Fact]
		public void GetDataCacheKey_IsTheSameForAFileAndItsServerInformation()
		{
			var (model, part, _) = RawDataModelTests.Connect("mem://rawhelper-cachekey");
			var target = RawDataHelper.GetRawDataTargetEntity(part);
			var entry = RawDataModelTests.Entry(target, "a.txt", "alpha");
			// The key is taken from the local entry before upload and is expected to match the key
			// of the server's info for the same file.
			var key = entry.GetDataCacheKey();

			model.RawDataModel.WriteRawDataAsync(entry).Wait();
			var info = model.RawDataModel.GetRawDataInfoAsync(target, true).Result.Single();

			Assert.Equal(key, info.GetDataCacheKey());
			// Same name and length but one different character give a different key, so the key
			// depends on the content.
			Assert.NotEqual(key, RawDataModelTests.Entry(target, "a.txt", "alphb").GetDataCacheKey());
		}

		[Fact]
		public void ExecuteRawData_WritesTheFileToATempFolderForItsViewer()
		{
			// A unique file name lets the temp folder search below find exactly one match.
			var name = Guid.NewGuid() + ".txt";
			var entry = RawDataModelTests.Entry(new RawDataTargetEntity(RawDataEntity.Part, Guid.NewGuid().ToString()), name, "shown");
			try
			{
				// Launching a viewer may fail on a host without a file association, but the file
				// is expected to be written before that point, so the failure is ignored.
				RawDataHelper.ExecuteRawData(entry);
			}
			catch (Win32Exception)
			{
				// no program is associated with the file on this host
			}

			// The file is expected in exactly one direct subfolder of the temp path, and Single
			// fails on none or several.
			var file = Directory.GetDirectories(Path.GetTempPath()).Select(d => Path.Combine(d, name)).Single(File.Exists);
			Assert.Equal("shown", File.ReadAllText(file));
			// The whole subfolder is removed, not just the file.
			Directory.Delete(Path.GetDirectoryName(file), true);
		}
	}
}
