namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Example
{
	internal static class Program
	{
		private static void Main()
		{
		}
	}
}
