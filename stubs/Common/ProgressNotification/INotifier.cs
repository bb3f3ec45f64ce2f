// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification.INotifier (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification
{
	using System;

	/// <summary>Reports what a long operation is doing (a stack of messages) and how far it got (nested scopes of steps).</summary>
	public interface INotifier
	{
		/// <summary>Shows the message until the returned object is disposed.</summary>
		IDisposable PushMessage(string message);

		/// <summary>Opens a scope of <paramref name="steps"/> steps that covers <paramref name="size"/> percent of the current step, starting at <paramref name="offset"/> percent; disposing closes it.</summary>
		IDisposable PushScope(int size, int offset, int steps);

		/// <summary>Marks one step of the innermost scope done.</summary>
		void SetProgress();

		void Error(Exception exception, string message);

		/// <summary>Relays the messages and progress of <paramref name="source"/> through this notifier.</summary>
		void AttachTo(INotifier source);

		void DetachFrom(INotifier source);
	}
}
