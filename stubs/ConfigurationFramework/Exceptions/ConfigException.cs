// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.Exceptions.ConfigException (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.Exceptions
{
	using System;

	/// <summary>A configuration could not be loaded, read or stored.</summary>
	[Serializable]
	public class ConfigException : Exception
	{
		public ConfigException(string message, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
