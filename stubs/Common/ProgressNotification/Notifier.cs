// Plain stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification.Notifier (outside code): the models report
// their messages and progress to it for a user interface to show; nothing here shows them, so it keeps none.
namespace Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification
{
	using System;

	public class Notifier : INotifier
	{
		public IDisposable PushMessage(string message) => Popper.Instance;

		public IDisposable PushScope(int size, int offset, int steps) => Popper.Instance;

		public void SetProgress()
		{
		}

		public void Error(Exception exception, string message)
		{
		}

		public void AttachTo(INotifier source)
		{
		}

		public void DetachFrom(INotifier source)
		{
		}

		private sealed class Popper : IDisposable
		{
			public static readonly Popper Instance = new Popper();

			public void Dispose()
			{
			}
		}
	}
}
