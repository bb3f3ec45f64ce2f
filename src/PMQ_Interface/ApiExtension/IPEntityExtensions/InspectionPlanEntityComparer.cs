using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

#pragma warning disable 0618
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	#region Classes

	/// <summary>
	/// A hierarchical comparer for the inspection plan.
	/// </summary>
	public sealed class InspectionPlanEntityComparer : IComparerBase, IComparer<IInspectionPlanEntity>, ISerializable
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="InspectionPlanEntityComparer"/> class.
		/// </summary>
		public InspectionPlanEntityComparer() : this(CompareMode.GroupedLogical)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="InspectionPlanEntityComparer"/> class.
		/// </summary>
		/// <param name="mode">The mode the comparer should operate in</param>
		InspectionPlanEntityComparer(CompareMode mode)
		{
			this.Mode = mode;
		}

		#endregion

		#region Properties

		public CompareMode Mode { get; private set; }

		#endregion

		#region Public
		/// <summary>
		/// Creates a new inspection plan entity comparer.
		/// </summary>
		/// <param name="mode">The mode which characteristics should be sorted.</param>
		/// <returns></returns>
		public static InspectionPlanEntityComparer Create(CompareMode mode)
		{
			return new InspectionPlanEntityComparer(mode);
		}

		/// <summary>
		/// A default comparer that sort logical.
		/// </summary>
		public static readonly InspectionPlanEntityComparer Default = new InspectionPlanEntityComparer();

		#endregion

		#region Overrides of ComparisonProviderBase

		/// <summary>
		/// Compares two values.
		/// </summary>
		/// <param name="e1">The first value to be compared.</param>
		/// <param name="e2">The second value to be compared.</param>
		/// <param name="recursive">Indicates if the parents of the entities should be compared first.</param>
		/// <returns></returns>
		int CompareInternal(IInspectionPlanEntity e1, IInspectionPlanEntity e2, bool recursive)
		{
			if (e1 == null && e2 == null)
			{
				return 0;
			}

			// A null entity sorts before any non-null one.
			if (e1 == null)
			{
				return -1;
			}

			if (e2 == null)
			{
				return 1;
			}

			// Entities under different parents are ordered by their ancestors first, which keeps
			// each subtree together.
			if (recursive && !ParentsAreEqual(e1, e2))
			{
				return CompareByParentPath(e1, e2);
			}

			if (e1.Type == e2.Type)
			{
				if (e1.Type == Api.DataService.Rest.InspectionPlanEntity.Part)
				{
					return CompareParts(e1, e2);
				}
				if (Mode == CompareMode.CharacteristicNumber)
				{
					string s1 = e1.GetString(WellKnownEntityAttributes.Characteristic.CharacteristicNumber) ?? "";
					string s2 = e2.GetString(WellKnownEntityAttributes.Characteristic.CharacteristicNumber) ?? "";
					if (s1 != s2)
					{
						return CompareCharacteristicNumbers(s1, s2);
					}
					// If char. number is equal then
					// compare characteristic
					return CompareCharacteristics(e1, e2);
				}
				// The operands are reversed, so a higher group type sorts first, before the
				// characteristics themselves are compared.
				int r = e2.GetCharacteristicGroupType().CompareTo(e1.GetCharacteristicGroupType());
				if (r != 0)
				{
					return r;
				}

				return CompareCharacteristics(e1, e2);
			}
			// When the types differ, a part always sorts before the other entity.
			if (e1.Type == Api.DataService.Rest.InspectionPlanEntity.Part)
			{
				return -1;
			}
			return 1;
		}

		static bool ParentsAreEqual(IInspectionPlanEntity e1, IInspectionPlanEntity e2)
		{
			InspectionPlanModelItem modelItem1 = e1 as InspectionPlanModelItem;
			InspectionPlanModelItem modelItem2 = e2 as InspectionPlanModelItem;

			if (modelItem1 != null && modelItem2 != null)
			{
				return Equals(modelItem1.Parent, modelItem2.Parent);
			}
			// Entities that are not model items are compared by their parent paths instead of
			// their parent objects.
			return Equals(e1.Path.ParentPath, e2.Path.ParentPath);
		}

		/// <summary>
		/// Compares two characteristic entities.
		/// </summary>
		/// <param name="e1">The first characteristic entity.</param>
		/// <param name="e2">The second charateristic entity.</param>
		/// <returns></returns>
		int CompareCharacteristics(IInspectionPlanEntity e1, IInspectionPlanEntity e2)
		{
			if (Mode == CompareMode.Logical)
			{
				bool e1IsXYZ = IsXYZ(e1.Path.Name);
				bool e2IsXYZ = IsXYZ(e2.Path.Name);

				if (e1IsXYZ && !e2IsXYZ)
				{
					return -1;
				}
				if (!e1IsXYZ && e2IsXYZ)
				{
					return 1;
				}

				return ComparePaths(e1.Path, e2.Path);
			}

			// Outside Logical mode, characteristics are ordered by category, then feature locator,
			// then coordinate names first, then path. Missing attributes count as empty strings.
			string attributeValue1 = e1.GetString(WellKnownEntityAttributes.Characteristic.Category) ?? "";
			string attributeValue2 = e2.GetString(WellKnownEntityAttributes.Characteristic.Category) ?? "";

			if (attributeValue1 == attributeValue2)
			{
				attributeValue1 = e1.GetString(WellKnownEntityAttributes.Characteristic.FeatureLocator) ?? "";
				attributeValue2 = e2.GetString(WellKnownEntityAttributes.Characteristic.FeatureLocator) ?? "";

				if (attributeValue1 == attributeValue2)
				{
					bool e1IsXYZ = IsXYZ(e1.Path.Name);
					bool e2IsXYZ = IsXYZ(e2.Path.Name);

					if (e1IsXYZ && !e2IsXYZ)
					{
						return -1;
					}
					if (!e1IsXYZ && e2IsXYZ)
					{
						return 1;
					}

					return ComparePaths(e1.Path, e2.Path);
				}
				return attributeValue1.CompareTo(attributeValue2);
			}
			return attributeValue1.CompareTo(attributeValue2);
		}

		static int CompareCharacteristicNumbers(string number1, string number2)
		{
			// Empty characteristic numbers sort after any non-empty one. The caller only gets here
			// with differing strings, so two empty numbers never arrive.
			if (string.IsNullOrEmpty(number1))
			{
				return 1;
			}
			if (string.IsNullOrEmpty(number2))
			{
				return -1;
			}
			return StringLogicalComparer.Default.Compare(number1, number2);
		}

		/// <summary>
		/// Compares two part entities.
		/// </summary>
		/// <param name="e1">The first part entity.</param>
		/// <param name="e2">The second part entity.</param>
		/// <returns></returns>
		int CompareParts(IInspectionPlanEntity e1, IInspectionPlanEntity e2)
		{
			// Part numbers are used only in CharacteristicNumber mode; every other mode orders
			// parts by path.
			if (Mode != CompareMode.CharacteristicNumber)
			{
				return ComparePaths(e1.Path, e2.Path);
			}

			string s1 = e1.GetString(WellKnownEntityAttributes.Part.PartNumber) ?? "";
			string s2 = e2.GetString(WellKnownEntityAttributes.Part.PartNumber) ?? "";

			if (s1 == s2)
			{
				return ComparePaths(e1.Path, e2.Path);
			}

			// Empty part numbers sort after any non-empty one.
			if (string.IsNullOrEmpty(s1))
			{
				return 1;
			}
			if (string.IsNullOrEmpty(s2))
			{
				return -1;
			}

			return StringLogicalComparer.Default.Compare(s1, s2);
		}

		/// <summary>
		/// Compares two entities by their hierarchy.
		/// </summary>
		/// <param name="e1">The first entitiy.</param>
		/// <param name="e2">The second entity</param>
		/// <returns></returns>
		int CompareByParentPath(IInspectionPlanEntity e1, IInspectionPlanEntity e2)
		{
			int i = 0;
			for (int min = Math.Min(e1.Path.Count, e2.Path.Count); i < min && e1.Path[i] == e2.Path[i]; i++)
			{
				//do nothing. Just increment the counter.
			}

			// e1's path is a prefix of e2's, so e1 is an ancestor and sorts before its
			// descendants. The next check is the mirror case.
			if (i == e1.Path.Count)
			{
				return -1;
			}
			if (i == e2.Path.Count)
			{
				return 1;
			}

			// Walks e1 up to its ancestor one level below the shared prefix, so both sides end up
			// as siblings under the same parent. For example, e1 at A/B/C/D and e2 at A/B/X share
			// i = 2, so e1 climbs one step to A/B/C while e2 stays at A/B/X. If a parent chain
			// ends early, the null ordering in CompareInternal applies.
			for (var count = e1.Path.Count - i - 1; e1 != null && count > 0; e1 = e1.Parent, count--)
			{
				//do nothing. Just decrement the count.
			}

			for (var count = e2.Path.Count - i - 1; e2 != null && count > 0; e2 = e2.Parent, count--)
			{
				//do nothing. Just decrement the count.
			}

			return CompareInternal(e1, e2, false);
		}

		static bool IsXYZ(string name)
		{
			// A name counts as a coordinate when it is a single letter, or ends in a dot plus one
			// letter, and that letter is X, Y or Z in either case. "X" and "Pt1.y" match; ".X",
			// "AX" and "Pt1.XY" do not.
			if (name.Length == 1 || name.Length > 2 && name[name.Length - 2] == '.')
			{
				char c = name[name.Length - 1];
				return c == 'X' || c == 'Y' || c == 'Z' || c == 'x' || c == 'y' || c == 'z';
			}
			return false;
		}

		static int ComparePaths(PathInformation p1, PathInformation p2)
		{
			var result = 0;
			// Segments go through the logical comparer only where they differ. If one path is a
			// prefix of the other, the shorter one comes first, so A/B sorts before A/B/C.
			for (int min = Math.Min(p1.Count, p2.Count), i = 0; i < min && result == 0; i++)
			{
				if (!p1[i].Value.Equals(p2[i].Value))
				{
					result = StringLogicalComparer.Default.Compare(p1[i].Value, p2[i].Value);
				}
			}

			if (result == 0)
			{
				result = p1.Count.CompareTo(p2.Count);
			}
			return result;
		}

		public static bool operator ==(InspectionPlanEntityComparer v1, InspectionPlanEntityComparer v2)
		{
			// Two non-null comparers are equal when their modes match. Otherwise the static
			// object.Equals gives true only when both are null.
			if (!ReferenceEquals(null, v1) && !ReferenceEquals(null, v2))
			{
				return v1.Mode == v2.Mode;
			}
			return Equals(v1, v2);
		}

		public static bool operator !=(InspectionPlanEntityComparer v1, InspectionPlanEntityComparer v2)
		{
			return !(v1 == v2);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as InspectionPlanEntityComparer);
		}

		bool Equals(InspectionPlanEntityComparer obj)
		{
			return !ReferenceEquals(obj, null) && this.Mode == obj.Mode;
		}

		public override int GetHashCode()
		{
			// Hashes on Mode alone, matching Equals.
			return this.Mode.GetHashCode();
		}

		#endregion

		#region IComparer<T> Members

		/// <summary>
		/// Gets the hierarchical comparing mode.
		/// </summary>
		public HierarchicalCompareMode HierarchicalComparingMode { get { return HierarchicalCompareMode.Hierarchical; } }

		/// <summary>
		/// Compares x with y.
		/// </summary>
		/// <param name="e1">The first character entity to be compared.</param>
		/// <param name="e2">The second character entity to be compared.</param>
		/// <returns>
		/// 'less then zero' if e1 has to be treated as lesser than e2.
		/// 'zero' if e1 has to be treated as equal to e2.
		/// 'greater than zero' if e1 has to be treated as greater than e2.
		/// </returns>
		public int Compare(IInspectionPlanEntity e1, IInspectionPlanEntity e2)
		{
			return CompareInternal(e1, e2, true);
		}

		/// <summary>
		/// Prepare a sort operation.
		/// </summary>
		/// <param name="itemsToSort"></param>
		public void BeginSortOperation(IEnumerable<IInspectionPlanEntity> itemsToSort)
		{
			//This comparer does not need any special handling for his method
		}

		/// <summary>
		/// Ends a sort operation.
		/// </summary>
		public void EndSortOperation()
		{
			//This comparer does not need any special handling for his method
		}


		#endregion

		#region Implement Interface Serializable

		public void Serialize(IWritableNode node)
		{
			node.WriteEnumElement("CompareMode", Mode);
		}

		public bool Deserialize(IReadableNode node)
		{
			switch (node.Name)
			{
				case "CompareMode":
					{
						Mode = node.ReadEnumElement<CompareMode>();
						return true;
					}
				// The "Mode" element holds a plain string, and "Alphabetical" is read as Logical.
				// An unrecognised string leaves Mode unchanged, but the node is still reported as
				// read.
				case "Mode":
					{
						switch (node.ReadStringElement())
						{
							case "Logical":
							case "Alphabetical":
								{
									Mode = CompareMode.Logical;
									break;
								}
							case "CharacteristicNumber":
								{
									Mode = CompareMode.CharacteristicNumber;
									break;
								}
						}
						return true;
					}
			}
			// Any other element name returns false, so the caller knows the node was not handled
			// here.
			return false;
		}

		#endregion
	}
	#endregion
}
