// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Statistics.Integration.ControlChartInterval (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Statistics.Integration
{
	/// <summary>Names the characteristic attributes that hold the configured limits of a control chart.</summary>
	public class ControlChartInterval
	{
		public ushort? LowerLimitKey { get; set; }

		public ushort? UpperLimitKey { get; set; }
	}
}
