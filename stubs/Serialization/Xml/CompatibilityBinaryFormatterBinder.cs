// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Serialization.Xml.CompatibilityBinaryFormatterBinder (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Serialization.Xml
{
	using System;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.Serialization;

	/// <summary>
	/// Lets a <see cref="System.Runtime.Serialization.Formatters.Binary.BinaryFormatter"/> read data written by other versions of
	/// an assembly: a type is looked up by its name in the loaded assembly of the same simple name, whatever its version.
	/// </summary>
	public sealed class CompatibilityBinaryFormatterBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			var simpleName = new AssemblyName(assemblyName).Name;
			var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == simpleName);
			var type = assembly?.GetType(typeName, false) ?? Type.GetType(typeName + ", " + assemblyName, false);
			if (type == null)
			{
				throw new SerializationException($"Type '{typeName}' of assembly '{assemblyName}' could not be found.");
			}

			return type;
		}
	}
}
