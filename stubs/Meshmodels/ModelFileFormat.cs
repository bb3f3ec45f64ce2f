// Plain stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Meshmodels.ModelFileFormat (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Meshmodels
{
	/// <summary>The kinds of model files, told by their extension.</summary>
	public enum ModelFileFormat
	{
		/// <summary>Any other file: handed to the generic loader.</summary>
		unknown,

		pdf,

		meshmodel
	}
}
