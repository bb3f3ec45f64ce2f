// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Common.Localization.ResourceHelper (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Common.Localization
{
	using System;
	using System.Collections.Concurrent;
	using System.Globalization;
	using System.Resources;

	/// <summary>
	/// Reads the string resources of a type: the resources named after the type's full name in the type's assembly
	/// (what a .resx beside the type compiles to). A key that has no text yields the key itself.
	/// </summary>
	public static class ResourceHelper
	{
		private static readonly ConcurrentDictionary<Type, ResourceManager> _Managers = new ConcurrentDictionary<Type, ResourceManager>();

		public static string Get<T>(string key) => Get(typeof(T), key);

		public static string Get(Type type, string key)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			var manager = _Managers.GetOrAdd(type, t => new ResourceManager(t.FullName, t.Assembly));
			try
			{
				return manager.GetString(key, CultureInfo.CurrentUICulture) ?? key;
			}
			catch (MissingManifestResourceException)
			{
				return key;
			}
		}

		public static string Format<T>(string key, params object[] args) => Format(typeof(T), key, args);

		public static string Format(Type type, string key, params object[] args)
		{
			return string.Format(CultureInfo.CurrentCulture, Get(type, key), args);
		}
	}
}
