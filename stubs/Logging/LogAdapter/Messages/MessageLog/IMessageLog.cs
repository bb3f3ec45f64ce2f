// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Logging.LogAdapter.Messages.MessageLog.IMessageLog (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Logging.LogAdapter.Messages.MessageLog
{
	/// <summary>
	/// A log that takes format messages. Among the arguments, <see cref="Argument"/>s are not formatted into the text:
	/// they are named values attached to the message (e.g. the logger name).
	/// </summary>
	public interface IMessageLog
	{
		void InfoFormat(string format, params object[] args);
	}
}
