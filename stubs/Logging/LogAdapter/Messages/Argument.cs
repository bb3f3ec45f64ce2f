// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Logging.LogAdapter.Messages.Argument and Key (outside code), written from their callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Logging.LogAdapter.Messages
{
	/// <summary>The names of the values that can be attached to a log message.</summary>
	public enum Key
	{
		LoggerName
	}

	/// <summary>A named value attached to a log message instead of being formatted into its text.</summary>
	public sealed class Argument
	{
		public Argument(Key key, object value)
		{
			Key = key;
			Value = value;
		}

		public Key Key { get; }

		public object Value { get; }

		public override string ToString() => Key + "=" + Value;
	}
}
