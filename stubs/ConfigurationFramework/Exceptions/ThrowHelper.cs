// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.Exceptions.ThrowHelper (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.Exceptions
{
	using System;

	/// <summary>Turns exceptions of configuration locations into <see cref="ConfigException"/>s.</summary>
	public static class ThrowHelper
	{
		/// <summary>A <see cref="ConfigException"/> to throw for <paramref name="exception"/> (which is returned as it is if it is one).</summary>
		public static ConfigException Wrap(Exception exception)
		{
			if (exception is AggregateException aggregate && aggregate.InnerExceptions.Count == 1)
			{
				exception = aggregate.InnerException;
			}

			return exception as ConfigException ?? new ConfigException(exception?.Message ?? "Configuration error.", exception);
		}
	}
}
