// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.PathInformation (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;

	/// <summary>
	/// An immutable path in the inspection plan: the parts and characteristics from the root down to an entity.
	/// Its string form is "/part/part/char", with a slash after every part ("/" is the root).
	/// </summary>
	[Serializable]
	public sealed class PathInformation : IEnumerable<PathElement>, IEquatable<PathInformation>
	{
		private readonly PathElement[] _Elements;

		public static readonly PathInformation Root = new PathInformation();

		public PathInformation(params PathElement[] elements)
			: this((IEnumerable<PathElement>)elements)
		{
		}

		public PathInformation(IEnumerable<PathElement> elements)
		{
			_Elements = elements?.ToArray() ?? new PathElement[0];
			if (_Elements.Any(e => e == null))
				throw new ArgumentException("A path must not contain null elements.", nameof(elements));
		}

		public int Count => _Elements.Length;

		public PathElement this[int index] => _Elements[index];

		public bool IsRoot => _Elements.Length == 0;

		/// <summary>The last element, or null for the root.</summary>
		public PathElement TypedName => IsRoot ? null : _Elements[_Elements.Length - 1];

		/// <summary>The name of the last element ("" for the root).</summary>
		public string Name => IsRoot ? "" : TypedName.Value;

		/// <summary>The type of the last element; the root counts as a part.</summary>
		public InspectionPlanEntity Type => IsRoot ? InspectionPlanEntity.Part : TypedName.Type;

		/// <summary>The path without its last element; the root's parent is the root.</summary>
		public PathInformation ParentPath => IsRoot ? Root : new PathInformation(_Elements.Take(_Elements.Length - 1));

		/// <summary>The nearest ancestor that is a part (or the root).</summary>
		public PathInformation ParentPartPath
		{
			get
			{
				var parent = ParentPath;
				while (!parent.IsRoot && parent.Type != InspectionPlanEntity.Part)
					parent = parent.ParentPath;
				return parent;
			}
		}

		/// <summary>The path with <paramref name="element"/> appended; an element without a name (the root's, as a saved plan names it) adds nothing.</summary>
		public static PathInformation Combine(PathInformation path, PathElement element)
		{
			return new PathInformation((path ?? Root)._Elements.Concat(new[] { element }).Where(e => !string.IsNullOrEmpty(e.Value)));
		}

		public static PathInformation Combine(PathInformation path, PathInformation relative)
		{
			return new PathInformation((path ?? Root)._Elements.Concat((relative ?? Root)._Elements));
		}

		/// <summary>True if this path equals <paramref name="parent"/> or lies beneath it.</summary>
		public bool IsBelow(PathInformation parent)
		{
			if (parent == null || parent.Count > Count)
				return false;
			for (var i = 0; i < parent.Count; i++)
			{
				if (!_Elements[i].Equals(parent._Elements[i]))
					return false;
			}
			return true;
		}

		/// <summary>The elements of this path after <paramref name="parent"/>; the whole path if it is not below it.</summary>
		public PathInformation RelativeTo(PathInformation parent)
		{
			if (parent == null || !IsBelow(parent))
				return this;
			return new PathInformation(_Elements.Skip(parent.Count));
		}

		public static PathInformation operator +(PathInformation path, PathInformation relative)
		{
			return Combine(path, relative);
		}

		public static PathInformation operator +(PathInformation path, PathElement element)
		{
			return Combine(path, element);
		}

		public static bool operator ==(PathInformation a, PathInformation b)
		{
			return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
		}

		public static bool operator !=(PathInformation a, PathInformation b)
		{
			return !(a == b);
		}

		public bool Equals(PathInformation other)
		{
			if (ReferenceEquals(other, null))
				return false;
			if (ReferenceEquals(other, this))
				return true;
			return _Elements.SequenceEqual(other._Elements);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as PathInformation);
		}

		public override int GetHashCode()
		{
			var hash = 17;
			foreach (var element in _Elements)
				hash = hash * 31 + element.GetHashCode();
			return hash;
		}

		public IEnumerator<PathElement> GetEnumerator()
		{
			return ((IEnumerable<PathElement>)_Elements).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public override string ToString()
		{
			var builder = new StringBuilder("/");
			for (var i = 0; i < _Elements.Length; i++)
			{
				if (i > 0 && _Elements[i - 1].Type == InspectionPlanEntity.Characteristic)
					builder.Append('/');
				builder.Append(_Elements[i]);
			}
			return builder.ToString();
		}
	}
}
