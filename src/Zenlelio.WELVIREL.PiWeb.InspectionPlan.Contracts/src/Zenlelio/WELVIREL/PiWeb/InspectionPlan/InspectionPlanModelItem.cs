using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.DateTime;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	#region DocXml
	/// <summary>
	///   <para>Represents an inspection plan model item, either a characteristic or a part.</para>
	/// </summary>
	#endregion
	public sealed class InspectionPlanModelItem : IInspectionPlanEntity, IFormattable, IReadOnlyCadLocation, IAttributeCollection, IReadOnlyDrawingTarget
	{
		private const int BaseDigit = '0';
		/// <summary>
		/// Child lookups key on typed names through this comparer, so items match on type and name
		/// as PathElementComparer defines them.
		/// </summary>
		private static readonly IEqualityComparer<PathElement> PathElementEqualityComparer = new DataService.Rest.PathElementComparer();
		private static readonly AttributeValue[] EmptyAttributeArray = new AttributeValue[0];

	#region Fields
		/// <summary>
		/// Guards only the children collection and the sort keys. Attributes, flags and caches are
		/// read and written without it.
		/// </summary>
		private readonly object _CriticalSection = new object();

		private SlimDictionary<PathElement, InspectionPlanModelItem> _Children;
		private AttributeValue[] _Attributes;
		private DateTime _Timestamp = DateTime.MinValue;
		private DateTime _CharChangeDate;

		private InspectionPlanModelItemFlag _Flags;

		private int _SortKey;

		private Point? _CachedDrawingTarget;
		private Point3D? _CachedCadLocation;
		private Vector3D? _CachedCadDirection;

	#endregion

		private InspectionPlanModelItem(InspectionPlanModel model)
		{
			this.Model = model;
			this.Type = InspectionPlanEntity.Characteristic;
		}

		public InspectionPlanModelItem(InspectionPlanModel model, PathInformation path)
		{
			this.Path = path;

			this.Type = path.Type;
			this.Model = model;
		}

		[Flags]
		private enum InspectionPlanModelItemFlag
		{
			ChildrenFetched = 1 << 1,
			HasCharChangeDate = 1 << 2,
			Sorted = 1 << 3,
		}

		/// <summary>
		///   <para>Gets or sets the inspection plan attributes of this instance.</para>
		/// </summary>
		public AttributeValue[] Attributes
		{
			get => _Attributes;

			set
			{
				_Attributes = value;
				if (value != null)
				{
					// Sorts the caller's array in place. The item keeps that same array, so later
					// changes made through the caller's reference show up here.
					Array.Sort(value, AttributeValueComparer.Default);
				}

				// Replacing the attributes drops the cached drawing target and CAD values, which
				// are derived from them.
				ClearCachedValues();
			}
		}

		/// <summary>
		///   <para>Gets the child with the specified name, or <c>null</c> if there is no such child.</para>
		/// </summary>
		/// <param name="name">
		///   <para>The name of the child to get.</para>
		/// </param>
		public InspectionPlanModelItem this[PathElement name]
		{
			get
			{
				lock (this._CriticalSection)
				{
					if (this._Children == null)
					{
						return null;
					}

					InspectionPlanModelItem child;
					this._Children.TryGetValue(name, out child);
					return child;
				}
			}
		}

		/// <summary>
		///   <para>Gets the typed name of this item.</para>
		/// </summary>
		public PathElement TypedName => this.Path.TypedName;

		/// <summary>
		///   <para>Gets or sets the date of the last characteristic change, or <c>null</c> if there is none.</para>
		/// </summary>
		public DateTime? CharChangeDate
		{
			// Only a set flag yields a value, so a stored DateTime.MinValue never surfaces as a
			// date.
			get => this.GetFlag(InspectionPlanModelItemFlag.HasCharChangeDate) ? this._CharChangeDate : (DateTime?)null;

			set
			{
				// Null and DateTime.MinValue both mean "no date" and clear the flag. Other values
				// are stored in local time.
				this._CharChangeDate = value.GetValueOrDefault(DateTime.MinValue);
				if (this._CharChangeDate == DateTime.MinValue)
				{
					this.SetFlag(InspectionPlanModelItemFlag.HasCharChangeDate, false);
					return;
				}

				this.SetFlag(InspectionPlanModelItemFlag.HasCharChangeDate, true);
				this._CharChangeDate = this._CharChangeDate.ToLocalTime();
			}
		}

		/// <summary>
		///   <para>Gets the historical versions of this item, as held by the model.</para>
		/// </summary>
		public InspectionPlanModelItem[] HistoryItems => this.Model?.GetHistoryItems(this.Uuid);

		/// <summary>
		///   <para>Gets the model that this item is placed in.</para>
		/// </summary>
		public InspectionPlanModel Model { get; }

		/// <summary>
		///   <para>Gets the children of this virtual item.</para>
		/// </summary>
		/// <param name="sorted">
		///   <para>Specifies wether the children should be returned in sorted order.</para>
		/// </param>
		/// <returns>
		///   <para>An array of virtual items, which are the children of this instance.</para>
		/// </returns>
		public InspectionPlanModelItem[] GetChildren(bool sorted)
		{
			lock (this._CriticalSection)
			{
				if (this._Children == null)
				{
					return new InspectionPlanModelItem[0];
				}

				var children = this._Children.Values;
				// Unsorted requests, and lists with fewer than two children, return dictionary
				// order without sorting.
				if (sorted && children.Count > 1)
				{
					if (!this.Sorted)
					{
						this.Sort();
					}

					return children.OrderBy(i => i._SortKey).ToArray();
				}

				return children.ToArray();
			}
		}

		/// <summary>
		///   <para>Adds a child to the collection of children.</para>
		/// </summary>
		/// <param name="child">
		///   <para>The child to insert into the collection.</para>
		/// </param>
		public void AddChild(InspectionPlanModelItem child)
		{
			Debug.Assert(child != null, "child != null");
			lock (this._CriticalSection)
			{
				if (this._Children == null)
				{
					this._Children = new SlimDictionary<PathElement, InspectionPlanModelItem>(PathElementEqualityComparer);
				}

				// Throws when a child with an equal typed name is already present. Adding a child
				// invalidates the sort order.
				this._Children.Add(child.TypedName, child);

				child.Parent = this;
				this.Sorted = false;
			}
		}

		/// <summary>
		///   <para>Removes a child from the collection of children.</para>
		/// </summary>
		/// <param name="name">
		///   <para>Name of child.</para>
		/// </param>
		public void RemoveChild(PathElement name)
		{
			lock (this._CriticalSection)
			{
				if (this._Children == null)
				{
					return;
				}

				InspectionPlanModelItem item;
				if (this._Children.TryGetValue(name, out item))
				{
					this._Children.Remove(name);
					item.Parent = null;

					// An emptied collection is dropped, so every null check treats "no children"
					// uniformly.
					if (this._Children.Count == 0)
					{
						this._Children = null;
					}
				}
			}
		}

		/// <summary>
		///   <para>Tests for containing a child with the matching key.</para>
		/// </summary>
		/// <param name="name">
		///   <para>The key to test.</para>
		/// </param>
		/// <returns>
		///   <para>Whether the child was found in the collection.</para>
		/// </returns>
		public bool ContainsChild(PathElement name)
		{
			lock (this._CriticalSection)
			{
				if (this._Children == null)
				{
					return false;
				}

				return this._Children.ContainsKey(name);
			}
		}

		/// <summary>
		///   <para>Gets the child with the specified name.</para>
		/// </summary>
		/// <param name="path">
		///   <para>The name of the child to get.</para>
		/// </param>
		/// <param name="item">
		///   <para>The child.</para>
		/// </param>
		public bool TryGetChild(PathElement path, out InspectionPlanModelItem item)
		{
			lock (this._CriticalSection)
			{
				if (this._Children == null)
				{
					item = null;

					return false;
				}

				return this._Children.TryGetValue(path, out item);
			}
		}

		/// <summary>
		///   <para>Removes all parent/child relations for this instance.</para>
		/// </summary>
		public void ClearChildren()
		{
			// Detaches every child, drops the collection, and marks the children as not fetched.
			lock (this._CriticalSection)
			{
				if (this._Children != null)
				{
					this._Children.Values.ForEach(child => child.Parent = null);
					this._Children = null;
				}

				this.ChildrenFetched = false;
			}
		}

		/// <summary>
		/// Gives each child a sort key from its rank under the model's comparer, so sorted reads
		/// can use an ordering by key without comparing again. With one child or no model, nothing
		/// is ranked and Sorted stays false.
		/// </summary>
		private void Sort()
		{
			lock (this._CriticalSection)
			{
				if (this._Children == null)
				{
					return;
				}

				if (this._Children.Count <= 1 || this.Model == null)
				{
					return;
				}

				var sortKey = 0;
				foreach (var child in this._Children.Values.OrderBy<InspectionPlanModelItem, IInspectionPlanEntity>(i => i, this.Model.Comparer))
				{
					this._Children[child.TypedName]._SortKey = sortKey++;
				}

				this.Sorted = true;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		// ReSharper disable once RedundantNullableFlowAttribute
		private AttributeValue? GetInspectionPlanEntityValueForKey(ushort key)
		{
			var index = this.GetInspectionPlanEntityValueIndexForKey(key);

			if (this._Attributes != null && index >= 0 && index < this._Attributes.Length)
			{
				return this._Attributes[index];
			}

			return null;
		}

		/// <summary>
		/// A DBNull or null value removes the key. Any other value replaces the key's entry or adds
		/// a new one. Attribute access is not guarded by the lock that protects the children.
		/// </summary>
		private void SetInspectionPlanEntityValueForKey(ushort key, object value)
		{
			if (value == DBNull.Value)
			{
				value = null;
			}

			if (value != null)
			{
				if (this._Attributes == null)
				{
					this._Attributes = new[] { new AttributeValue(key, value) };
				}
				else
				{
					var index = this.GetInspectionPlanEntityValueIndexForKey(key);
					if (index >= 0)
					{
						this._Attributes[index] = new AttributeValue(key, value);
					}
					else
					{
						// A new key is appended and the array is re-sorted, because lookups
						// binary-search it and need key order.
						Array.Resize(ref this._Attributes, this._Attributes.Length + 1);
						this._Attributes[this._Attributes.Length - 1] = new AttributeValue(key, value);
						Array.Sort(this._Attributes, AttributeValueComparer.Default);
					}
				}
			}
			else if (this._Attributes != null && this.GetInspectionPlanEntityValueIndexForKey(key) >= 0)
			{
				// Removal builds a new array, so a caller still holding the previous array from
				// GetAllAttributes keeps the old contents.
				this._Attributes = this._Attributes.Where(a => a.Key != key).ToArray();
			}

			// The drawing target and CAD caches are built from attribute values, so any change
			// invalidates them.
			this.ClearCachedValues();

			// A changed attribute can change where this item sorts among its siblings, so the
			// parent's order is marked stale.
			var parent = this.Parent as InspectionPlanModelItem;
			if (parent != null)
			{
				parent.Sorted = false;
			}
		}

		/// <summary>
		/// Returns the binary-search result: a negative value when the key is absent. This is only
		/// valid while the array is in key order.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private int GetInspectionPlanEntityValueIndexForKey(ushort key)
		{
			return this._Attributes != null ? Array.BinarySearch(this._Attributes, new AttributeValue(key, null), AttributeValueComparer.Default) : -1;
		}

		#region ToString, Equals, GetHashCode
		/// <summary>
		///   <para>Returns a <see cref="String" /> that represents the current <see cref="Object" />.</para>
		/// </summary>
		/// <returns>
		///   <para>A <see cref="String" /> that represents the current <see cref="Object" />.</para>
		/// </returns>
		public override string ToString()
		{
			return this.Path.ToString();
		}

		/// <summary>
		///   <para>Determines whether the specified <see cref="Object" />, is equal to this instance.</para>
		/// </summary>
		/// <param name="obj">
		///   <para>The <see cref="Object" /> to compare with this instance.</para>
		/// </param>
		/// <returns>
		///   <para><c>true</c> if the specified <see cref="Object" /> is equal to this instance; otherwise, <c>false</c>.</para>
		/// </returns>
		public override bool Equals(object obj)
		{
			// Equality and the hash code use only the path. Items at the same path are equal
			// regardless of Uuid, version or timestamp, and that includes history entries
			// deserialized under this item's path.
			return ReferenceEquals(this, obj) || this.Equals(obj as IInspectionPlanEntity);
		}

		/// <summary>
		///   <para>Determines whether the specified <see cref="IInspectionPlanEntity" />, is equal to this instance.</para>
		/// </summary>
		/// <param name="otherEntity">
		///   <para>The <see cref="IInspectionPlanEntity" /> to compare with this instance.</para>
		/// </param>
		/// <returns>
		///   <para><c>true</c> if the specified <see cref="IInspectionPlanEntity" /> is equal to this instance; otherwise, <c>false</c>.</para>
		/// </returns>
		public bool Equals(IInspectionPlanEntity otherEntity)
		{
			return ReferenceEquals(this, otherEntity) || otherEntity != null && this.Path.Equals(otherEntity.Path);
		}

		/// <summary>
		///   <para>Returns a hash code for this instance.</para>
		/// </summary>
		/// <returns>
		///   <para>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</para>
		/// </returns>
		public override int GetHashCode()
		{
			return this.Path.GetHashCode();
		}
		#endregion

		/// <summary>
		/// True only when every bit of the given flag is set.
		/// </summary>
		private bool GetFlag(InspectionPlanModelItemFlag flag)
		{
			return (this._Flags & flag) == flag;
		}

		private void SetFlag(InspectionPlanModelItemFlag flag, bool value)
		{
			this._Flags = value ? this._Flags | flag : this._Flags & ~flag;
		}

		private void ClearCachedValues()
		{
			this._CachedCadDirection = null;
			this._CachedCadLocation = null;
			this._CachedDrawingTarget = null;
		}

		/// <summary>
		///   <para>Gets or sets the parent of this item, or <c>null</c> when this item is the root item.</para>
		/// </summary>
		public IInspectionPlanEntity Parent { get; private set; }

		/// <summary>
		///   <para>Whether the children are already fetched.</para>
		/// </summary>
		public bool ChildrenFetched
		{
			get => this.GetFlag(InspectionPlanModelItemFlag.ChildrenFetched);
			set => this.SetFlag(InspectionPlanModelItemFlag.ChildrenFetched, value);
		}

		/// <summary>
		///   <para>Whether the children of this instance are sorted or not.</para>
		/// </summary>
		public bool Sorted
		{
			get => this.GetFlag(InspectionPlanModelItemFlag.Sorted);
			set => this.SetFlag(InspectionPlanModelItemFlag.Sorted, value);
		}

		/// <summary>
		///   Gets or sets the attribute value with the given key.
		/// </summary>
		/// <param name="key">
		///   Key of the attribute value to retrieve.
		/// </param>
		/// <returns>
		///   The attribute value, or <c>null</c> if it does not exist.
		/// </returns>
		public object this[ushort key]
		{
			get => this.GetInspectionPlanEntityValueForKey(key)?.Value;
			set => this.SetInspectionPlanEntityValueForKey(key, value);
		}

		/// <summary>
		///   <para>Get the historical state of this entity at a given date in the past.</para>
		/// </summary>
		/// <param name="date">
		///   <para>The date at which to retrieve the state of this entity.</para>
		/// </param>
		/// <returns>
		///   <para>An <see cref="InspectionPlanModelItem" />, or <c>null</c> if this instance did not exist at the point in time given.</para>
		/// </returns>
		public IInspectionPlanEntity this[DateTime date]
		{
			get
			{
				if (!this.Model.UseHistory)
				{
					return this;
				}

				if (this.Model.Configuration.VersioningType == VersioningType.None)
				{
					// Only latest version is available if historization is not enabled
					return this;
				}

				// A date at or after this item's timestamp resolves to this item itself.
				if (DateTimeComparer.Comparison(date, this.Timestamp) >= 0)
				{
					// I am current version
					return this;
				}

				var history = this.HistoryItems;
				if (history == null || history.Length == 0)
				{
					// I do not have a history
					return null;
				}

				InspectionPlanModelItem item = null;
				// Walks the history from the end and returns the first entry whose timestamp is
				// not after the date. This relies on the history being in ascending timestamp
				// order. A date before every entry returns null.
				for (var i = history.Length - 1; i >= 0; i--)
				{
					var h = history[i];
					if (DateTimeComparer.Comparison(date, h.Timestamp) >= 0)
					{
						item = h;
						break;
					}
				}

				return item;
			}
		}

		/// <summary>
		///   <para>Retrieves an attribute value from a historical state of this entity at a given date in the past.</para>
		/// </summary>
		/// <param name="key">
		///   <para>The identifier if the entry to retrieve.</para>
		/// </param>
		/// <param name="date">
		///   <para>The date at which to retrieve the attribute value of this entity.</para>
		/// </param>
		/// <returns>
		///   <para>An attribute value, or <c>null</c> if no such value exists.</para>
		/// </returns>
		public object this[ushort key, DateTime date]
		{
			get
			{
				object value = null;

				var item = this[date];
				if (item != null)
				{
					value = item[key];
				}

				return value;
			}
		}

		/// <summary>
		///   <para>Gets the path of the entity.</para>
		/// </summary>
		public PathInformation Path { get; private set; }

		/// <summary>
		///   <para>Gets or sets the Uuid of the entity.</para>
		/// </summary>
		public Guid Uuid { get; set; }

		/// <summary>
		///   <para>Gets or sets the comment of the entity.</para>
		/// </summary>
		public string Comment { get; set; }

		/// <summary>
		///   <para>Name of the entity.</para>
		/// </summary>
		public string Name => this.Path.Name;

		/// <summary>
		///   <para>Timestamp of the entity.</para>
		/// </summary>
		public DateTime Timestamp
		{
			get => this._Timestamp;

			set
			{
				// Stored in local time. ToLocalTime treats an Unspecified kind as UTC.
				this._Timestamp = value.ToLocalTime();
			}
		}

		/// <summary>
		///   <para>Version of the entity.</para>
		/// </summary>
		public uint Version { get; set; }

		/// <summary>
		///   <para>Gets or sets the type of this entity.</para>
		/// </summary>
		public InspectionPlanEntity Type { get; private set; }

		/// <summary>
		///   <para>Gets the long history of this entity.</para>
		/// </summary>
		public IEnumerable<IInspectionPlanEntity> History => this.HistoryItems ?? new IInspectionPlanEntity[0];

		/// <summary>
		///   <para>Returns all attribute values in the exact order as defined in the metadata.</para>
		/// </summary>
		/// <returns>
		///   <para>All attributes values of this entity.</para>
		/// </returns>
		public AttributeValue[] GetAllAttributes()
		{
			// Returns the internal array itself, not a copy. Writing into it changes this item
			// without clearing the caches. An item without attributes gets a shared empty array.
			if (this.AttributeCount == 0)
			{
				return EmptyAttributeArray;
			}

			return this._Attributes;
		}

		/// <summary>
		///   <para>Returns a value indicating whether the attribute within this inspection plan entity exists or not.</para>
		/// </summary>
		/// <param name="key">
		///   <para>The attributes identifier.</para>
		/// </param>
		/// <returns>
		///   <para>True if the attribute exists, false otherwise.</para>
		/// </returns>
		public bool HasEntityValue(ushort key)
		{
			return this.EntityValueExists(key);
		}

		/// <summary>
		///   <para>Returns a value indicating whether the attribute within this inspection plan entity exists or not.</para>
		/// </summary>
		/// <param name="key">
		///   <para>The attributes identifier.</para>
		/// </param>
		/// <returns>
		///   <para>True if the attribute exists, false otherwise.</para>
		/// </returns>
		public bool EntityValueExists(ushort key)
		{
			var index = this.GetInspectionPlanEntityValueIndexForKey(key);
			return index >= 0;
		}

		/// <summary>
		///   <para>Returns a value indicating an attribute within this inspection plan entity.</para>
		/// </summary>
		/// <param name="key">
		///   <para>The attributes identifier.</para>
		/// </param>
		/// <returns>
		///   <para>The attributes value as number or null if it does not exists.</para>
		/// </returns>
		public double? GetNumber(ushort key)
		{
			// A value that cannot be converted to a number yields null instead of an exception.
			var value = this[key];

			if (value != null)
			{
				try
				{
					return Convert.ToDouble(value);
				}
				catch
				{
					// ignored
				}
			}

			return null;
		}

		/// <summary>
		///   <para>Returns a value indicating an attribute within this inspection plan entity.</para>
		/// </summary>
		/// <param name="key">
		///   <para>The attributes identifier.</para>
		/// </param>
		/// <param name="date">
		///   <para>The date at which to retrieve the attribute value of this entity.</para>
		/// </param>
		/// <returns>
		///   <para>The attributes value as number or null if it does not exists.</para>
		/// </returns>
		public double? GetNumber(ushort key, DateTime date)
		{
			var value = this[key, date];

			if (value != null)
			{
				try
				{
					return Convert.ToDouble(value);
				}
				catch
				{
					// ignored
				}
			}

			return null;
		}

		/// <summary>
		///   <para>Returns a value indicating an attribute within this inspection plan entity.</para>
		/// </summary>
		/// <param name="key">
		///   <para>The attributes identifier.</para>
		/// </param>
		/// <returns>
		///   <para>The attributes value as DateTime or null if it does not exists.</para>
		/// </returns>
		public DateTime? GetDate(ushort key)
		{
			// Unboxes the stored value. Null gives null, and a value of any type other than
			// DateTime throws InvalidCastException.
			return (DateTime?)this[key];
		}

		/// <summary>
		///   <para>Returns a value indicating an attribute within this inspection plan entity.</para>
		/// </summary>
		/// <param name="key">
		///   <para>The attributes identifier.</para>
		/// </param>
		/// <param name="date">
		///   <para>The date at which to retrieve the attribute value of this entity.</para>
		/// </param>
		/// <returns>
		///   <para>The attributes value as DateTime or null if it does not exists.</para>
		/// </returns>
		public DateTime? GetDate(ushort key, DateTime date)
		{
			return (DateTime?)this[key, date];
		}

		/// <summary>
		///   <para>Returns a value indicating an attribute within this inspection plan entity.</para>
		/// </summary>
		/// <param name="key">
		///   <para>The attributes identifier.</para>
		/// </param>
		/// <returns>
		///   <para>The attribute value as string or null if the attribute does not exists.</para>
		/// </returns>
		public string GetStringOrNull(ushort key)
		{
			var value = this[key];
			return value != null ? Convert.ToString(value) : null;
		}

		/// <summary>
		///   <para>Returns a value indicating an attribute within this inspection plan entity.</para>
		/// </summary>
		/// <param name="key">
		///   <para>The attributes identifier.</para>
		/// </param>
		/// <returns>
		///   <para>The attribute value as string or an empty string if the attribute does not exists.</para>
		/// </returns>
		public string GetString(ushort key)
		{
			// A missing attribute yields an empty string, because Convert.ToString returns an
			// empty string for null.
			return Convert.ToString(this[key]);
		}

		/// <summary>
		///   <para>Returns a value indicating an attribute within this inspection plan entity.</para>
		/// </summary>
		/// <param name="key">
		///   <para>The attributes identifier.</para>
		/// </param>
		/// <param name="provider">
		///   <para>An optional format provider.</para>
		/// </param>
		/// <returns>
		///   <para>The attribute value as string or an empty string if the attribute does not exists.</para>
		/// </returns>
		public string GetString(ushort key, IFormatProvider provider)
		{
			return Convert.ToString(this[key], provider);
		}

		/// <summary>
		///   <para>Returns a value indicating an attribute within this inspection plan entity.</para>
		/// </summary>
		/// <param name="key">
		///   <para>The attributes identifier.</para>
		/// </param>
		/// <param name="date">
		///   <para>The date at which to retrieve the attribute value of this entity.</para>
		/// </param>
		/// <returns>
		///   <para>The attribute value as string or an empty string if the attribute does not exists.</para>
		/// </returns>
		public string GetString(ushort key, DateTime date)
		{
			return Convert.ToString(this[key, date]);
		}

		/// <summary>
		///   <para>Returns a value indicating an attribute within this inspection plan entity.</para>
		/// </summary>
		/// <param name="key">
		///   <para>The attributes identifier.</para>
		/// </param>
		/// <param name="date">
		///   <para>The date at which to retrieve the attribute value of this entity.</para>
		/// </param>
		/// <param name="provider">
		///   <para>An optional format provider.</para>
		/// </param>
		/// <returns>
		///   <para>The attribute value as string or an empty string if the attribute does not exists.</para>
		/// </returns>
		public string GetString(ushort key, DateTime date, IFormatProvider provider)
		{
			return Convert.ToString(this[key, date], provider);
		}

		/// <summary>
		///   <para>Returns a value indicating a catalog attribute within this inspection plan entity.</para>
		/// </summary>
		/// <param name="key">
		///   <para>The attributes identifier.</para>
		/// </param>
		/// <returns>
		///   <para>The attributes value as catalog entry or null if it does not exists.</para>
		/// </returns>
		public CatalogEntry GetCatalogueEntry(ushort key)
		{
			return this[key] as CatalogEntry;
		}

		/// <summary>
		///   <para>Returns a value indicating a catalog attribute within this inspection plan entity.</para>
		/// </summary>
		/// <param name="key">
		///   <para>The attributes identifier.</para>
		/// </param>
		/// <param name="date">
		///   <para>The date at which to retrieve the attribute value of this entity.</para>
		/// </param>
		/// <returns>
		///   <para>The attributes value as catalog entry or null if it does not exists.</para>
		/// </returns>
		public CatalogEntry GetCatalogueEntry(ushort key, DateTime date)
		{
			return this[key, date] as CatalogEntry;
		}

		/// <summary>
		///   <para>Returns a value indicating an attribute within this inspection plan entity.</para>
		/// </summary>
		/// <param name="key">
		///   <para>The attributes identifier.</para>
		/// </param>
		/// <returns>
		///   <para>The attributes value as <see cref="object" /> or null if the attribute does not exists.</para>
		/// </returns>
		public object GetValue(ushort key)
		{
			return this[key];
		}

		/// <summary>
		///   <para>Returns the name if the format is 'S', otherwise the result of ToString()</para>
		/// </summary>
		/// <param name="format">
		///   <para>The format</para>
		/// </param>
		/// <param name="formatProvider">
		///   <para>The format provider</para>
		/// </param>
		/// <returns>
		///   <para>The string representation</para>
		/// </returns>
		public string ToString(string format, IFormatProvider formatProvider)
		{
			// The format "S" gives just the name. Every other format, including null, gives the
			// full path.
			if (format == "S")
			{
				return this.Path.Name;
			}
			return this.ToString();
		}


	#region Serialization
		/// <summary>
		///   <para>Gets the count of attributes, that this item provides.</para>
		/// </summary>
		public int AttributeCount => this._Attributes?.Length ?? 0;

		/// <summary>
		///   <para>Gets the amount of children, that this item provides.</para>
		/// </summary>
		public int ChildCount
		{
			get
			{
				lock (this._CriticalSection)
				{
					return this._Children?.Count ?? 0;
				}
			}
		}

		/// <summary>
		///   <para>Serializes this instance and it's children to the specified node.</para>
		/// </summary>
		/// <param name="node">
		///   <para>The current node.</para>
		/// </param>
		/// <param name="model">
		///   <para>The used inspection plan model.</para>
		/// </param>
		/// <param name="items">
		///   <para>The interned attribute values.</para>
		/// </param>
		/// <param name="serializeHistory">
		///   <para>Whether to serialize this instance's history as well.</para>
		/// </param>
		public void Serialize(IWritableNode node, InspectionPlanModel model, BidiDictionary<object, int> items, bool serializeHistory = true)
		{
			node.WriteStringElement("Name", this.Name);
			node.WriteGuidElement("Uuid", this.Uuid);

			// Only parts write a Type element. A reader that finds none keeps the default of
			// Characteristic.
			if (this.Type == InspectionPlanEntity.Part)
			{
				node.WriteEnumElement("Type", this.Type);
			}

			// Only a true value is written. A missing element reads as not fetched.
			if (this.ChildrenFetched)
			{
				node.WriteBooleanElement("Fetched", this.ChildrenFetched);
			}

			// Written as "X" plus the hexadecimal ToBinary value, which keeps the DateTimeKind.
			// ReadDateTime expects this form.
			node.WriteStringElement("Timestamp", "X" + this.Timestamp.ToBinary().ToString("X", CultureInfo.InvariantCulture));

			var charChangeDate = this.CharChangeDate;
			if (charChangeDate != null)
			{
				node.WriteStringElement("CharChangeDate", "X" + ((DateTime)charChangeDate).ToBinary().ToString("X", CultureInfo.InvariantCulture));
			}

			// Writes one index per configured definition, in configuration order, so the reader
			// can pair each position with a definition. A missing value is written as 0, which the
			// reader skips. A present value is written as its position in the shared items table,
			// and a value not yet in the table is added at the next free position.
			if (this._Attributes != null && this._Attributes.Length > 0)
			{
				var builder = new StringBuilder();
				foreach (var definition in this.Type == InspectionPlanEntity.Part ? model.Configuration.PartAttributes : model.Configuration.CharacteristicAttributes)
				{
					var index = 0;
					var value = this.GetInspectionPlanEntityValueForKey(definition.Key);
					if (value != null)
					{
						if (!items.TryGetValue(value.Value.Value, out index))
						{
							index = items.Count;
							items[value.Value.Value] = index;
						}
					}

					if (builder.Length > 0)
					{
						builder.Append(' ');
					}

					builder.Append(index.ToString(CultureInfo.InvariantCulture));
				}

				node.WriteStringElement("Attributes", builder.ToString());
			}

			if (serializeHistory)
			{
				var history = this.HistoryItems;
				if (history != null)
				{
					node.PushNode("History");
#region Actual history
					foreach (var h in history)
					{
						node.PushNode("Item");
						// History entries are written without their own history, so history does
						// not nest.
						h.Serialize(node, model, items, false);
						node.PopNode();
					}
#endregion
					node.PopNode();
				}
			}

			// Children are written under the lock so the collection cannot change while it is
			// enumerated.
			lock (this._CriticalSection)
			{
				if (this._Children != null)
				{
					node.PushNode("Children");
#region Actual children
					foreach (var child in this._Children.Values)
					{
						node.PushNode("Item");
						// Children are written with their history, unlike history entries.
						child.Serialize(node, model, items);
						node.PopNode();
					}
#endregion

					node.PopNode();
				}
			}
		}

		/// <summary>
		///   <para>Deserializes a node and returns a new instance of <see cref="InspectionPlanModelItem" />.</para>
		/// </summary>
		/// <param name="rootNode">
		///   <para>The current node.</para>
		/// </param>
		/// <param name="model">
		///   <para>The used inspection plan model.</para>
		/// </param>
		/// <param name="parent">
		///   <para>The parent relative path.</para>
		/// </param>
		/// <param name="items">
		///   <para>An array of interned attribute values.</para>
		/// </param>
		public static InspectionPlanModelItem Deserialize(IReadableNode rootNode, InspectionPlanModel model, PathInformation parent, KeyValuePair<object, List<AttributeValue>>[] items)
		{
			var inspectionPlanModelItem = new InspectionPlanModelItem(model);

			string name = null;

			foreach (var node in rootNode.ReadNodes())
			{
				switch (node.Name)
				{
					case "Name":
						name = node.ReadStringElement();
						break;

					case "Type":
						inspectionPlanModelItem.Type = node.ReadStringElement() == "Part" ? InspectionPlanEntity.Part : InspectionPlanEntity.Characteristic;
						break;

					case "Uuid":
						inspectionPlanModelItem.Uuid = node.ReadGuidElement();
						break;

					case "Fetched":
						inspectionPlanModelItem.ChildrenFetched = node.ReadBooleanElement();
						break;

					case "Timestamp":
						inspectionPlanModelItem.Timestamp = ReadDateTime(node.ReadStringElement());
						break;

					case "CharChangeDate":
						inspectionPlanModelItem.CharChangeDate = ReadDateTime(node.ReadStringElement());
						break;

					// The definitions come from the Type read so far, so a "Type" element must
					// come before "Attributes", or a part's values are matched against
					// characteristic definitions.
					case "Attributes":
						var definitions = inspectionPlanModelItem.Type == InspectionPlanEntity.Part ? model.Configuration.PartAttributes : model.Configuration.CharacteristicAttributes;
						var indices = GetAttributeIndices(node.ReadStringElement(), definitions.Length);

						if (!indices.IsNullOrEmpty())
						{
							var index = 0;
							var attributeValues = new List<AttributeValue>(definitions.Length);
							foreach (var i in indices)
							{
								// The definition index advances for every token, including skipped
								// ones, so each token stays aligned with its definition position.
								var key = definitions[index++].Key;
								// An index of 0, an index past the table, or a table entry with a
								// null value means the attribute has no value and is left out.
								if (i > 0 && i < items.Length && items[i].Key != null)
								{
									var internedValues = items[i].Value;
									// Items with equal interned value and key share one
									// AttributeValue instance through the table's list.
									if (!FindInternedAttributeValue(internedValues, key, out var internedValue))
									{
										internedValue = new AttributeValue(key, items[i].Key);
										internedValues.Add(internedValue);
									}

									attributeValues.Add(internedValue);
								}
							}

							// Assigned directly, without the sort the Attributes setter applies
							// and without clearing the caches. Key lookups binary-search this
							// array, so it relies on the definition order already being in key
							// order.
							inspectionPlanModelItem._Attributes = attributeValues.ToArray();
						}
						else
						{
							inspectionPlanModelItem._Attributes = EmptyAttributeArray;
						}

						break;

					// The path is built from the Name and Type read so far, so both must precede
					// "Children" for the children to get correct parent paths.
					case "Children":
#region Setup path
						inspectionPlanModelItem.Path = PathInformation.Combine(parent, new PathElement(inspectionPlanModelItem.Type, name));
#endregion

						foreach (var child in node.ReadNodes())
						{
#region Read child
							var childItem = Deserialize(child, model, inspectionPlanModelItem.Path, items);
							// For a duplicate child name, the copy with more children wins. On a
							// tie, the first one read is kept.
							if (inspectionPlanModelItem.ContainsChild(childItem.TypedName))
							{
								if (inspectionPlanModelItem._Children[childItem.TypedName].ChildCount < childItem.ChildCount)
								{
									inspectionPlanModelItem._Children[childItem.TypedName] = childItem;
									childItem.Parent = inspectionPlanModelItem;
								}
							}
							else
							{
								inspectionPlanModelItem.AddChild(childItem);
							}
#endregion
						}
						break;

					// History is stored under the Uuid read so far, so "Uuid" must come before
					// "History". History entries get this item's parent path, so they end up with
					// the same path as this item.
					case "History":
						model.SetHistoryItems(inspectionPlanModelItem.Uuid, node.ReadNodes().Select(historyNode => Deserialize(historyNode, model, parent, items)).ToArray());
						break;
				}
			}

			// Items without a "Children" element get their path here, after all elements are read.
			if (inspectionPlanModelItem.Path == null)
			{
#region Setup path
				inspectionPlanModelItem.Path = PathInformation.Combine(parent, new PathElement(inspectionPlanModelItem.Type, name));
#endregion
			}

			return inspectionPlanModelItem;
		}

		private static bool FindInternedAttributeValue(IEnumerable<AttributeValue> list, ushort key, out AttributeValue attributeValue)
		{
			foreach (var item in list)
			{
				if (item.Key == key)
				{
					attributeValue = item;
					return true;
				}
			}

			attributeValue = default(AttributeValue);
			return false;
		}

		/// <summary>
		/// Accepts "X" followed by the hexadecimal ToBinary value, as Serialize writes it, or a
		/// plain decimal ToBinary value. For example, "X1F" and "31" both read as
		/// DateTime.FromBinary(31).
		/// </summary>
		private static DateTime ReadDateTime(string value)
		{
			return value[0] == 'X' ? DateTime.FromBinary(long.Parse(value.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture)) : DateTime.FromBinary(long.Parse(value, CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Parses the space-separated decimal indices written by Serialize into an array with one
		/// slot per attribute definition. For example, "3 0 12" gives [3, 0, 12]. Slots without a
		/// token stay 0, and empty or null text gives all zeros. Characters are not checked, so any
		/// non-space character is taken as a digit.
		/// </summary>
		private static int[] GetAttributeIndices(string text, int attributeCount)
		{
			var indices = new int[attributeCount];
			if (!string.IsNullOrEmpty(text))
			{
				var position = 0;
				var value = 0;

				foreach (var ch in text)
				{
					if (ch == ' ')
					{
						indices[position++] = value;
						value = 0;
					}
					else
					{
						// Accumulates one decimal digit: with value 1 and ch '2', the result is 1
						// * 10 + ('2' - '0') = 12.
						value = value * 10 + ch - BaseDigit;
					}
				}
				// The last token has no trailing space, so it is stored after the loop.
				indices[position] = value;
			}

			return indices;
		}
	#endregion
	#region ToPiCadLocation


		/// <summary>
		/// Gets the drawing target of this characteristic.
		/// </summary>
		/// <returns>The drawing target.</returns>
		public Point? GetDrawingTarget()
		{
			// Only characteristics have a drawing target, so parts always get null. A result is
			// cached only when both keys 2812 and 2813 convert to numbers. Otherwise the lookup
			// runs again on each call.
			if (this.Type == InspectionPlanEntity.Characteristic && !this._CachedDrawingTarget.HasValue)
			{
				var dx = this.GetNumber(2812);
				var dy = this.GetNumber(2813);
				if (dx != null && dy != null)
				{
					this._CachedDrawingTarget = new Point(dx.Value, dy.Value);
				}
			}
			return this._CachedDrawingTarget;
		}
		/// <summary>
		/// Gets the CAD location of this characteristic.
		/// </summary>
		/// <returns>The CAD location.</returns>
		public Point3D? GetCadLocation()
		{
			// Only characteristics have a CAD location. It is cached only when all of keys 2543,
			// 2544 and 2545 convert to numbers.
			if (this.Type == InspectionPlanEntity.Characteristic && !this._CachedCadLocation.HasValue)
			{
				var dx = this.GetNumber(2543);
				var dy = this.GetNumber(2544);
				var dz = this.GetNumber(2545);
				if (dx != null && dy != null && dz != null)
				{
					this._CachedCadLocation = new Point3D(dx.Value, dy.Value, dz.Value);
				}
			}
			return this._CachedCadLocation;
		}
		/// <summary>
		/// Gets the CAD direction of this characteristic.
		/// </summary>
		/// <returns>The CAD direction.</returns>
		public Vector3D? GetCadDirection()
		{
			if (this.Type == InspectionPlanEntity.Characteristic && !this._CachedCadDirection.HasValue)
			{
				var dx = this.GetNumber(2540);
				var dy = this.GetNumber(2541);
				var dz = this.GetNumber(2542);
				if (dx != null && dy != null && dz != null)
				{
					// A direction whose three components all equal zero is not cached and comes
					// back as null.
					if (!dx.IsEqualTo(0.0) || !dy.IsEqualTo(0.0) || !dz.IsEqualTo(0.0))
					{
						this._CachedCadDirection = new Vector3D(dx.Value, dy.Value, dz.Value);
					}
				}
			}
			return this._CachedCadDirection;
		}
	#endregion
	}
}
