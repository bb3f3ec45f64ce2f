/*
 * Tests for the RawDataModel of a connected InspectionPlanModel, covering how files attached to
 * parts and characteristics are written, listed, read, renamed and deleted. They also check
 * thumbnails, Changed events, caching of the info lists, and lookup by file name and by filter.
 * Connect seeds a server with part Engine and characteristic Bore, and returns the model's own
 * entities for them. ConnectRaw turns those entities into raw data targets, and Entry builds UTF-8
 * text entries through RawDataHelper.
 */
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Tests
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using System.Threading;
	using Xunit;
	using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Filter.Conditions;
	using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login;
	using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;

	public class RawDataModelTests
	{
		internal static readonly IQualityDatabaseFactory Factory = new QualityDatabaseFactory();

		/// <summary>A model connected to a new server with the part "Engine" and its characteristic "Bore".</summary>
		internal static (InspectionPlanModel Model, IInspectionPlanEntity Part, IInspectionPlanEntity Characteristic) Connect(string url)
		{
			var connection = new DatabaseConnection(url, "test");
			using (var database = Factory.CreateQualityDatabase(connection, EmptyLoginRequestHandler.Instance))
			{
				var partPath = new PathInformation(new PathElement(InspectionPlanEntity.Part, "Engine"));
				database.DataServiceRest.CreateParts(new[] { new InspectionPlanPart { Uuid = Guid.NewGuid(), Path = partPath } }).Wait();
				var charPath = partPath + new PathElement(InspectionPlanEntity.Characteristic, "Bore");
				database.DataServiceRest.CreateCharacteristics(new[] { new InspectionPlanCharacteristic { Uuid = Guid.NewGuid(), Path = charPath } }).Wait();
			}
			var model = new InspectionPlanModel(Factory);
			model.Connect(connection);
			// Single requires exactly one root part and one child. The returned entities are the
			// ones the model loaded, not the objects sent through REST.
			var part = model.GetChildren(PathInformation.Root, true).Single();
			return (model, part, model.GetChildren(part.Path, true).Single());
		}

		private static (RawDataModel Raw, RawDataTargetEntity Part, RawDataTargetEntity Characteristic) ConnectRaw(string url)
		{
			var (model, part, characteristic) = Connect(url);
			return (model.RawDataModel, RawDataHelper.GetRawDataTargetEntity(part), RawDataHelper.GetRawDataTargetEntity(characteristic));
		}

		internal static RawData Entry(RawDataTargetEntity target, string name, string text)
		{
			return RawDataHelper.CreateRawDataEntry(name, target, Encoding.UTF8.GetBytes(text));
		}

		private static string Text(RawData data) => Encoding.UTF8.GetString(data.Data);

		[Fact]
		public void WriteRawData_ListsAndReadsTheFilesOfPartsAndCharacteristics()
		{
			var (raw, part, characteristic) = ConnectRaw("mem://raw-write");
			var changes = new List<RawDataChangedEventArgs>();
			raw.Changed += (s, e) => changes.Add(e);
			var png = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 7 };

			raw.WriteRawDataAsync(Entry(part, "a.txt", "alpha"), RawDataHelper.CreateRawDataEntry("b.png", characteristic, png)).Wait();

			var infos = raw.GetRawDataInfoAsync(new[] { part, characteristic }, true).Result;
			// One call lists the files of both targets, and the test sorts the names instead of
			// relying on any order.
			Assert.Equal(new[] { "a.txt", "b.png" }, infos.Select(i => i.FileName).OrderBy(n => n));
			var datas = raw.GetRawDataAsync(infos).Result;
			Assert.Equal("alpha", Text(datas.Single(d => d.FileName == "a.txt")));
			Assert.Equal(png, raw.GetRawDataAsync(infos.Single(i => i.FileName == "b.png")).Result.Data);
			// The image file's thumbnail is expected to equal its own bytes, while the text file
			// has none and gives null.
			Assert.Equal(png, raw.GetRawDataThumbnailAsync(infos.Single(i => i.FileName == "b.png"), CancellationToken.None).Result);
			Assert.Null(raw.GetRawDataThumbnailAsync(infos.Single(i => i.FileName == "a.txt"), CancellationToken.None).Result);
			// Writing to two targets raises one Write event per target, in the order the entries
			// were passed.
			Assert.Equal("Part Characteristic", string.Join(" ", changes.Select(c => c.Entity.Entity)));
			Assert.All(changes, c => Assert.Equal(RawDataChangeType.Write, c.Change));
		}

		[Fact]
		public void WriteRawData_TwoNewFilesReadBackTheirOwnBytes()
		{
			var (raw, part, _) = ConnectRaw("mem://raw-two-new");
			var first = Entry(part, "first.txt", "one");
			var second = Entry(part, "second.txt", "two");

			// Each new entry object is afterwards used directly to read back its own content.
			raw.WriteRawDataAsync(first, second).Wait();

			Assert.Equal("one", Text(raw.GetRawDataAsync(first).Result));
			Assert.Equal("two", Text(raw.GetRawDataAsync(second).Result));
		}

		[Fact]
		public void WriteRawData_UploadsAChangedFileButNotAnUnchangedOne()
		{
			var (raw, part, _) = ConnectRaw("mem://raw-rewrite");
			raw.WriteRawDataAsync(Entry(part, "a.txt", "alpha")).Wait();
			var written = raw.GetRawDataInfoAsync(part, "a.txt", false).Result;
			var changes = 0;
			raw.Changed += (s, e) => changes++;

			// Rewriting identical content is expected to upload nothing, so LastModified stays the
			// same and no Changed event fires.
			raw.WriteRawDataAsync(Entry(part, "a.txt", "alpha")).Wait();
			Assert.Equal(written.LastModified, raw.GetRawDataInfoAsync(part, "a.txt", false).Result.LastModified);
			Assert.Equal(0, changes);

			// Changed content keeps the server Key of the existing file and raises exactly one
			// event.
			raw.WriteRawDataAsync(Entry(part, "a.txt", "beta")).Wait();
			var changed = raw.GetRawDataInfoAsync(part, true).Result.Single();
			Assert.Equal(written.Key, changed.Key);
			Assert.Equal("beta", Text(raw.GetRawDataAsync(changed).Result));
			Assert.Equal(1, changes);
		}

		[Fact]
		public void GetRawDataInfo_CachedListStaysUntilInvalidated()
		{
			var (raw, part, _) = ConnectRaw("mem://raw-cache");
			raw.WriteRawDataAsync(Entry(part, "a.txt", "alpha")).Wait();
			Assert.Single(raw.GetRawDataInfoAsync(part, true).Result);
			// A second connection to the same URL under another user adds b.txt without going
			// through the model.
			var connection = new DatabaseConnection("mem://raw-cache", "other");
			using (var database = Factory.CreateQualityDatabase(connection, EmptyLoginRequestHandler.Instance))
			{
				database.RawDataServiceRest.CreateRawData(Entry(part, "b.txt", "beta"), Encoding.UTF8.GetBytes("beta")).Wait();
			}
			RawDataChangedEventArgs change = null;
			raw.Changed += (s, e) => change = e;

			// The cached list (true) still shows one file, while a fresh read (false) shows both.
			Assert.Single(raw.GetRawDataInfoAsync(part, true).Result);
			Assert.Equal(2, raw.GetRawDataInfoAsync(part, false).Result.Length);
			// After invalidation the cached list shows both files, and Changed fires with the
			// change type None.
			raw.InvalidateCacheAsync(part).Wait();

			Assert.Equal(2, raw.GetRawDataInfoAsync(part, true).Result.Length);
			Assert.Equal(RawDataChangeType.None, change.Change);
		}

		[Fact]
		public void GetRawDataInfo_ByFileNameGivesOnePerTargetAndByFilterOnlyMatches()
		{
			var (raw, part, characteristic) = ConnectRaw("mem://raw-select");
			raw.WriteRawDataAsync(Entry(part, "Note.txt", "p"), Entry(part, "other.txt", "longer"), Entry(characteristic, "note.txt", "c")).Wait();

			// The name match ignores case, so "NOTE.TXT" finds Note.txt on the part and note.txt
			// on the characteristic, one per target.
			var byName = raw.GetRawDataInfoAsync(new[] { part, characteristic }, "NOTE.TXT", true).Result;
			Assert.Equal(new[] { part.Uuid, characteristic.Uuid }, byName.Select(i => i.Target.Uuid).OrderBy(u => u == part.Uuid ? 0 : 1));
			// A name with no file gives null instead of an empty result.
			Assert.Null(raw.GetRawDataInfoAsync(part, "missing.txt", true).Result);

			// Sizes are 1 ("p"), 6 ("longer") and 1 ("c"), so only other.txt has Size greater than
			// 1.
			var filtered = raw.GetRawDataInfoAsync(new[] { part, characteristic }, new FilterCondition(i => i.Size > 1)).Result;
			Assert.Equal("other.txt", filtered.Single().FileName);
		}

		[Fact]
		public void RenameAndDeleteRawData_ChangeTheServersFiles()
		{
			var (raw, part, _) = ConnectRaw("mem://raw-rename");
			raw.WriteRawDataAsync(Entry(part, "old.txt", "content")).Wait();
			var changes = new List<RawDataChangeType>();
			raw.Changed += (s, e) => changes.Add(e.Change);

			// The rename returns the renamed info, which is then used for the delete.
			var renamed = raw.RenameRawDataAsync(raw.GetRawDataInfoAsync(part, "old.txt", true).Result, "new.txt").Result;
			var listed = raw.GetRawDataInfoAsync(part, true).Result.Single();
			Assert.Equal("new.txt", listed.FileName);
			Assert.Equal("content", Text(raw.GetRawDataAsync(listed).Result));

			raw.DeleteRawDataAsync(renamed).Wait();
			Assert.Empty(raw.GetRawDataInfoAsync(part, true).Result);
			// The rename is reported as a Write change and the delete as a Delete change.
			Assert.Equal("Write Delete", string.Join(" ", changes));
		}
	}
}
