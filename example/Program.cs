/*
 * Defines the part and characteristic attributes on the database, then writes a plan of two parts
 * and three characteristics through a writable model. It then reads the plan back through a
 * separate model and prints it depth first, indented by level. All three steps use one connection
 * object, so they reach the same database, and each step finishes before the next begins.
 */
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Example
{
	using System;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models;
	using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login;

	/// <summary>
	/// Writes a small inspection plan to the in-memory server of stubs/, then reads it back through a new
	/// <see cref="InspectionPlanModel"/> and prints the tree.
	/// </summary>
	internal static class Program
	{
		/// <summary>
		/// The same keys serve for the attribute definitions, for writing values and for reading
		/// them back, so all three always match.
		/// </summary>
		private const ushort PartNumber = WellKnownEntityAttributes.Part.PartNumber;
		private const ushort Nominal = WellKnownEntityAttributes.Characteristic.Nominal;
		private const ushort LowerTolerance = WellKnownEntityAttributes.Characteristic.LowerTolerance;
		private const ushort UpperTolerance = WellKnownEntityAttributes.Characteristic.UpperTolerance;

		private static void Main()
		{
			var factory = new QualityDatabaseFactory();
			var connection = new DatabaseConnection("mem://example", "Example");

			// The server starts empty: define the attributes the plan uses.
			using (var database = factory.CreateQualityDatabase(connection, EmptyLoginRequestHandler.Instance))
			{
				database.DataServiceRest.UpdateConfiguration(new Configuration
				{
					PartAttributes = new AbstractAttributeDefinition[] { new AttributeDefinition { Key = PartNumber, Description = "Part number", Type = AttributeType.AlphaNumeric } },
					CharacteristicAttributes = new AbstractAttributeDefinition[]
					{
						new AttributeDefinition { Key = Nominal, Description = "Nominal", Type = AttributeType.Float },
						new AttributeDefinition { Key = LowerTolerance, Description = "Lower tolerance", Type = AttributeType.Float },
						new AttributeDefinition { Key = UpperTolerance, Description = "Upper tolerance", Type = AttributeType.Float }
					}
				}).Wait();
			}

			// Write the plan through the library.
			var writer = new WritableInspectionPlanModel(factory);
			writer.Connect(connection);
			// The cylinder's path is built from the engine's path, which makes it a sub part of
			// the engine.
			var engine = Part(PathInformation.Root, "Engine", "E-100");
			var cylinder = Part(engine.Path, "Cylinder", "C-7");
			// Wait blocks until the write has finished, so the writer is not disconnected while
			// the write is still running.
			writer.AddRange(new[]
			{
				engine,
				cylinder,
				Characteristic(cylinder.Path, "Bore", 82.0, -0.02, 0.02),
				Characteristic(cylinder.Path, "Depth", 90.5, -0.1, 0.1),
				Characteristic(engine.Path, "Flatness", 0.0, 0.0, 0.05)
			}).Wait();
			writer.Disconnect();

			// Read it back with a model of its own.
			var model = new InspectionPlanModel(factory);
			model.Connect(connection);
			model.FetchAll();
			foreach (var entity in model.EnumerateDescendants(PathInformation.Root, EnumerationMode.AllDepthFirst, true, false))
			{
				// The indent is two spaces per level below the top: Engine has a path of 1 element
				// and gets none, Cylinder has 2 and gets 2 spaces, and Bore (Engine/Cylinder/Bore)
				// has 3 and gets 4.
				var indent = new string(' ', 2 * (entity.Path.Count - 1));
				// Every entity that is not a part is printed as a characteristic, with its nominal
				// and its lower and upper tolerance.
				if (entity.Type == InspectionPlanEntity.Part)
				{
					Console.WriteLine($"{indent}{entity.Path.Name} (part {entity.GetString(PartNumber)})");
				}
				else
				{
					Console.WriteLine($"{indent}{entity.Path.Name}: {entity.GetString(Nominal)} [{entity.GetString(LowerTolerance)}, {entity.GetString(UpperTolerance)}]");
				}
			}
			model.Disconnect();
		}

		private static SimpleInspectionPlanEntity Part(PathInformation parent, string name, string number)
		{
			// The new path is the parent path plus one part element named name.
			var part = new SimpleInspectionPlanEntity(parent + new PathElement(InspectionPlanEntity.Part, name), InspectionPlanEntity.Part);
			part[PartNumber] = number;
			return part;
		}

		private static SimpleInspectionPlanEntity Characteristic(PathInformation parent, string name, double nominal, double lower, double upper)
		{
			// The nominal and both tolerances are stored as doubles under the keys defined as
			// Float attributes, for example Bore with 82.0 and -0.02 to 0.02.
			var characteristic = new SimpleInspectionPlanEntity(parent + new PathElement(InspectionPlanEntity.Characteristic, name), InspectionPlanEntity.Characteristic);
			characteristic[Nominal] = nominal;
			characteristic[LowerTolerance] = lower;
			characteristic[UpperTolerance] = upper;
			return characteristic;
		}
	}
}
