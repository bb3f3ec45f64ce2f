// Part of the stand-in for PiWeb's REST clients (outside code): how a call to the in-memory server becomes a task.
namespace Zenlelio.WELVIREL.PiWeb.Server
{
	using System;
	using System.Threading;
	using System.Threading.Tasks;

	/// <summary>Runs a call on the in-memory server and hands its result, error or cancellation back as a task, as a REST call would.</summary>
	internal static class ClientCall
	{
		public static Task<T> Run<T>(bool disposed, CancellationToken cancellationToken, Func<T> work)
		{
			try
			{
				if (disposed)
					throw new ObjectDisposedException("The client has been disposed.");
				cancellationToken.ThrowIfCancellationRequested();
				return Task.FromResult(work());
			}
			catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
			{
				return Task.FromCanceled<T>(cancellationToken);
			}
			catch (Exception ex)
			{
				return Task.FromException<T>(ex);
			}
		}

		public static Task Run(bool disposed, CancellationToken cancellationToken, Action work)
		{
			return Run<object>(disposed, cancellationToken, () =>
			{
				work();
				return null;
			});
		}
	}
}
