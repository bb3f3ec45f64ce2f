namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Tests
{
	using System;
	using System.Linq;
	using Xunit;
	using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login;

	public class InspectionPlanModelTests
	{
		private static readonly IQualityDatabaseFactory Factory = new QualityDatabaseFactory();

		private static DatabaseConnection Seed(string url)
		{
			var connection = new DatabaseConnection(url, "test");
			using (var database = Factory.CreateQualityDatabase(connection, EmptyLoginRequestHandler.Instance))
			{
				var partPath = new PathInformation(new PathElement(InspectionPlanEntity.Part, "Engine"));
				database.DataServiceRest.CreateParts(new[] { new InspectionPlanPart { Uuid = Guid.NewGuid(), Path = partPath } }).Wait();
				var charPath = partPath + new PathElement(InspectionPlanEntity.Characteristic, "Bore");
				database.DataServiceRest.CreateCharacteristics(new[] { new InspectionPlanCharacteristic { Uuid = Guid.NewGuid(), Path = charPath } }).Wait();
			}
			return connection;
		}

		[Fact]
		public void Connect_ReadsThePartAndItsCharacteristic()
		{
			var model = new InspectionPlanModel(Factory);
			model.Connect(Seed("mem://smoke"));

			var part = model.GetChildren(PathInformation.Root, true).Single();
			Assert.Equal("Engine", part.Path.Name);
			var characteristic = model.GetChildren(part.Path, true).Single();
			Assert.Equal("Bore", characteristic.Path.Name);
			Assert.Equal(InspectionPlanEntity.Characteristic, characteristic.Path.Type);
		}
	}
}
