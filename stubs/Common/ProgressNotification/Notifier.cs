// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification.Notifier (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class Notifier : INotifier
	{
		private readonly object _Lock = new object();
		private readonly List<string> _Messages = new List<string>();
		private readonly List<Scope> _Scopes = new List<Scope>();
		private readonly List<INotifier> _Sources = new List<INotifier>();
		private double _Progress;

		public string Message
		{
			get
			{
				lock (_Lock)
				{
					if (_Messages.Count > 0)
						return _Messages[_Messages.Count - 1];

					return _Sources.Select(s => s.Message).LastOrDefault(m => m != null);
				}
			}
		}

		public double Progress
		{
			get
			{
				lock (_Lock)
				{
					if (_Scopes.Count == 0 && _Sources.Count > 0)
						return _Sources.Max(s => s.Progress);

					return _Progress;
				}
			}
		}

		public Exception LastError { get; private set; }

		public event EventHandler Changed;

		public IDisposable PushMessage(string message)
		{
			lock (_Lock)
				_Messages.Add(message);

			RaiseChanged();
			return new Popper(() =>
			{
				lock (_Lock)
					_Messages.Remove(message);
			}, this);
		}

		public IDisposable PushScope(int size, int offset, int steps)
		{
			Scope scope;
			lock (_Lock)
			{
				double begin = 0, width = 1;
				if (_Scopes.Count > 0)
				{
					var parent = _Scopes[_Scopes.Count - 1];
					width = parent.StepWidth;
					begin = parent.Begin + parent.Done * width;
				}

				scope = new Scope
				{
					Begin = begin + width * offset / 100.0,
					Width = width * size / 100.0,
					Steps = Math.Max(1, steps)
				};
				_Scopes.Add(scope);
				_Progress = scope.Begin;
			}

			RaiseChanged();
			return new Popper(() =>
			{
				lock (_Lock)
				{
					_Scopes.Remove(scope);
					_Progress = Math.Max(_Progress, scope.Begin + scope.Width);
				}
			}, this);
		}

		public void SetProgress()
		{
			lock (_Lock)
			{
				if (_Scopes.Count == 0)
					return;

				var scope = _Scopes[_Scopes.Count - 1];
				scope.Done = Math.Min(scope.Steps, scope.Done + 1);
				_Progress = scope.Begin + scope.Done * scope.StepWidth;
			}

			RaiseChanged();
		}

		public void Error(Exception exception, string message)
		{
			LastError = new Exception(message, exception);
			RaiseChanged();
		}

		public void AttachTo(INotifier source)
		{
			if (source == null || source == this)
				return;

			lock (_Lock)
				_Sources.Add(source);

			source.Changed += OnSourceChanged;
		}

		public void DetachFrom(INotifier source)
		{
			if (source == null)
				return;

			lock (_Lock)
			{
				if (!_Sources.Remove(source))
					return;
			}

			source.Changed -= OnSourceChanged;
		}

		private void OnSourceChanged(object sender, EventArgs e)
		{
			if (sender is INotifier source && source.LastError != null && source.LastError != LastError)
				LastError = source.LastError;

			RaiseChanged();
		}

		private void RaiseChanged() => Changed?.Invoke(this, EventArgs.Empty);

		private sealed class Scope
		{
			public double Begin;
			public double Width;
			public int Steps;
			public int Done;

			public double StepWidth => Width / Steps;
		}

		private sealed class Popper : IDisposable
		{
			private Action _Pop;
			private readonly Notifier _Owner;

			public Popper(Action pop, Notifier owner)
			{
				_Pop = pop;
				_Owner = owner;
			}

			public void Dispose()
			{
				var pop = _Pop;
				_Pop = null;
				if (pop == null)
					return;

				pop();
				_Owner.RaiseChanged();
			}
		}
	}
}
