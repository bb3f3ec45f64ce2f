/*
 * Wraps a catalog entry together with its catalog's attribute definitions, so the entry can be
 * shown as text and sorted. Equality and hashing depend on the entry alone.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public class CatalogEntryDescription : IComparable
	{
		#region fields

		private readonly AttributeDefinition[] _CatalogAttributes;

		#endregion

		#region constructors

		public CatalogEntryDescription(CatalogEntry entry, AttributeDefinition[] catalogAttributes)
		{
			Entry = entry;
			_CatalogAttributes = catalogAttributes;
		}

		#endregion

		#region properties

		public CatalogEntry Entry { get; }

		#endregion

		#region methods

		public override string ToString()
		{
			return Entry.GetDescription(_CatalogAttributes);
		}

		public override int GetHashCode()
		{
			return Entry?.GetHashCode() ?? 0;
		}

		public override bool Equals(object obj)
		{
			// Object.Equals is used, so two descriptions whose entries are both null are also
			// equal.
			return (obj is CatalogEntryDescription other) && Equals(other.Entry, Entry);
		}

		/// <summary>
		/// Entries with key 0 sort before all others, and two key-0 entries compare equal. Other
		/// entries are ordered by comparing their description strings with StringLogicalComparer.
		/// Any object that is not a CatalogEntryDescription compares as 0.
		/// </summary>
		public int CompareTo(object other)
		{
			if (other is CatalogEntryDescription otherEntry)
			{
				if (Entry.Key == 0 && otherEntry.Entry.Key == 0)
				{
					return 0;
				}

				if (Entry.Key == 0)
				{
					return -1;
				}

				if (otherEntry.Entry.Key == 0)
				{
					return 1;
				}

				return StringLogicalComparer.Default.Compare(ToString(), otherEntry.ToString());
			}

			return 0;
		}
		#endregion
	}
}
