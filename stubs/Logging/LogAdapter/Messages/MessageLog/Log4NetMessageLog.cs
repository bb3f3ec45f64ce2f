// Stand-in for PiWeb's log4net message log (outside code): the IMessageLog that callers of src/ and ConfigurationSource pass in.
namespace Zenlelio.WELVIREL.PiWeb.Logging.LogAdapter.Messages.MessageLog
{
	using System.Globalization;
	using System.Linq;
	using log4net;

	/// <summary>Writes messages to the log4net logger named by the message's <see cref="Key.LoggerName"/> argument, or to a default one.</summary>
	public class Log4NetMessageLog : IMessageLog
	{
		private readonly string _DefaultLoggerName;

		public Log4NetMessageLog(string defaultLoggerName = "MessageLog")
		{
			_DefaultLoggerName = defaultLoggerName;
		}

		public void InfoFormat(string format, params object[] args)
		{
			args = args ?? new object[0];
			var loggerName = args.OfType<Argument>().LastOrDefault(a => a.Key == Key.LoggerName)?.Value as string;
			var values = args.Where(a => !(a is Argument)).ToArray();
			LogManager.GetLogger(loggerName ?? _DefaultLoggerName).Info(string.Format(CultureInfo.InvariantCulture, format, values));
		}
	}
}
