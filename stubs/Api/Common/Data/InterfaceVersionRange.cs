// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.Common.Data.InterfaceVersionRange (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Data
{
	using System;

	/// <summary>The interface versions a server supports.</summary>
	[Serializable]
	public class InterfaceVersionRange
	{
		private Version[] _SupportedVersions = new Version[0];

		public Version[] SupportedVersions
		{
			get => _SupportedVersions;
			set => _SupportedVersions = value ?? new Version[0];
		}
	}
}
