// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest.RawDataTargetEntityComparer (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest
{
	using System;
	using System.Collections.Generic;

	/// <summary>Compares targets by kind and uuid (the uuid's letter case does not count).</summary>
	public sealed class RawDataTargetEntityComparer : IEqualityComparer<RawDataTargetEntity>
	{
		public bool Equals(RawDataTargetEntity x, RawDataTargetEntity y)
		{
			if (ReferenceEquals(x, y))
				return true;
			if (x == null || y == null)
				return false;
			return x.Entity == y.Entity && string.Equals(x.Uuid, y.Uuid, StringComparison.OrdinalIgnoreCase);
		}

		public int GetHashCode(RawDataTargetEntity obj)
		{
			if (obj == null)
				return 0;
			return ((int)obj.Entity * 397) ^ (obj.Uuid == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Uuid));
		}
	}
}
