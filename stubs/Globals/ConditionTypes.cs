// Stand-in for WELVIREL's Zenlelio.WELVIREL.Globals condition types (outside code), written from their callers in src/.
namespace Zenlelio.WELVIREL.Globals
{
	using System;

	/// <summary>The kind of value a search condition compares.</summary>
	public enum FieldType
	{
		String,
		Int,
		Float,
		DateTime
	}

	/// <summary>How a search condition compares its value.</summary>
	public enum Operation
	{
		Equals,
		NotEquals,
		Like
	}

	/// <summary>A search condition that stands for a fixed choice instead of a value.</summary>
	public enum SpecialOperation
	{
		None,
		DisplayAll,
		DisplayNone
	}

	/// <summary>An object whose owner tells it when to raise its <see cref="Changed"/> event.</summary>
	public interface IRaiseChangedExplicitly
	{
		event EventHandler<ChangeRaisedEventArgs> Changed;

		void RaiseChanged(object raisedBy);
	}

	public class ChangeRaisedEventArgs : EventArgs
	{
		public ChangeRaisedEventArgs(object raisedBy)
		{
			RaisedBy = raisedBy;
		}

		public object RaisedBy { get; }
	}
}
