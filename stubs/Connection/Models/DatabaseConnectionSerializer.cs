// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Connection.Models.DatabaseConnectionSerializer (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Connection.Models
{
	using System;
	using System.Linq;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

	/// <summary>Writes a <see cref="DatabaseConnection"/> into a node and reads it back.</summary>
	public static class DatabaseConnectionSerializer
	{
		public static void Serialize(DatabaseConnection connection, IWritableNode node)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));
			if (node == null)
				throw new ArgumentNullException(nameof(node));

			node.WriteStringElement("DatabaseUrl", connection.DatabaseUrl ?? "");
			node.WriteStringElement("Name", connection.Name ?? "");
			node.WriteStringElement("ClientAuthenticationMode", connection.ClientAuthenticationMode.ToString());
			if (connection.RootPart != null)
			{
				node.PushNode("RootPart");
				foreach (var element in connection.RootPart)
				{
					node.PushNode("N");
					node.WriteStringAttribute("T", element.Type == InspectionPlanEntity.Part ? "P" : "C");
					node.WriteString(element.Value);
					node.PopNode();
				}
				node.PopNode();
			}
		}

		/// <summary>Reads a connection written by <see cref="Serialize"/>; null if <paramref name="node"/> is null.</summary>
		public static DatabaseConnection Deserialize(IReadableNode node)
		{
			if (node == null)
				return null;

			var connection = new DatabaseConnection();
			foreach (var child in node.ReadNodes())
			{
				switch (child.Name)
				{
					case "DatabaseUrl":
						connection.DatabaseUrl = NullIfEmpty(child.ReadStringElement());
						break;
					case "Name":
						connection.Name = NullIfEmpty(child.ReadStringElement());
						break;
					case "ClientAuthenticationMode":
						if (Enum.TryParse(child.ReadStringElement(), out ClientAuthenticationMode mode))
							connection.ClientAuthenticationMode = mode;
						break;
					case "RootPart":
						connection.RootPart = new PathInformation(child.ReadNodes().Select(e => new PathElement(
							e.ReadStringAttribute("T") == "P" ? InspectionPlanEntity.Part : InspectionPlanEntity.Characteristic,
							e.ReadStringElement())));
						break;
				}
			}
			return connection;
		}

		private static string NullIfEmpty(string value)
		{
			return string.IsNullOrEmpty(value) ? null : value;
		}
	}
}
