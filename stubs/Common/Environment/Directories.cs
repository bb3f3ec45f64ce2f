// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Common.Environment.Directories (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Common.Environment
{
	using System.IO;
	using SystemEnvironment = System.Environment;

	/// <summary>
	/// The folders of a PiWeb installation. Each comes from a settable property; its default is taken from an
	/// environment variable (PIWEB_BASE_DIRECTORY, PIWEB_ALLUSER_SETTINGS_DIRECTORY, PIWEB_USER_SETTINGS_DIRECTORY)
	/// or else from the usual Windows folders, so a test can point them at its own folder.
	/// </summary>
	public static class Directories
	{
		private static string _PiWebBaseDirectory;
		private static string _PiWebAllUserSettingsDir;
		private static string _PiWebUserSettingsDir;

		/// <summary>The folder of the PiWeb programs, without a trailing separator.</summary>
		public static string PiWebBaseDirectory
		{
			get => _PiWebBaseDirectory ?? TrimEnd(Read("PIWEB_BASE_DIRECTORY", System.AppDomain.CurrentDomain.BaseDirectory));
			set => _PiWebBaseDirectory = value == null ? null : TrimEnd(value);
		}

		/// <summary>The settings folder shared by all users, without a trailing separator.</summary>
		public static string PiWebAllUserSettingsDir
		{
			get => _PiWebAllUserSettingsDir ?? TrimEnd(Read("PIWEB_ALLUSER_SETTINGS_DIRECTORY",
				Path.Combine(SystemEnvironment.GetFolderPath(SystemEnvironment.SpecialFolder.CommonApplicationData), "Zenlelio", "PiWeb")));
			set => _PiWebAllUserSettingsDir = value == null ? null : TrimEnd(value);
		}

		/// <summary>The settings folder of the current user, with a trailing separator.</summary>
		public static string PiWebUserSettingsDir
		{
			get => _PiWebUserSettingsDir ?? TrimEnd(Read("PIWEB_USER_SETTINGS_DIRECTORY",
				Path.Combine(SystemEnvironment.GetFolderPath(SystemEnvironment.SpecialFolder.ApplicationData), "Zenlelio", "PiWeb"))) + Path.DirectorySeparatorChar;
			set => _PiWebUserSettingsDir = value == null ? null : TrimEnd(value) + Path.DirectorySeparatorChar;
		}

		private static string Read(string variable, string fallback)
		{
			var value = SystemEnvironment.GetEnvironmentVariable(variable);
			return string.IsNullOrEmpty(value) ? fallback : value;
		}

		private static string TrimEnd(string path) => path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
	}
}
