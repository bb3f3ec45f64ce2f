// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.Common.Data.InterfaceVersionRange (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Data
{
	using System;

	/// <summary>The interface versions a server supports.</summary>
	[Serializable]
	public class InterfaceVersionRange
	{
	}
}
