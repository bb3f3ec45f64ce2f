// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Common.Logging.Import.ImportLog (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Common.Logging.Import
{
	using System;
	using System.Collections.Generic;

	public enum LogState
	{
		Success,
		Warning,
		Failure
	}

	/// <summary>One entry of an <see cref="ImportLog"/>.</summary>
	public sealed class ImportLogItem
	{
		public ImportLogItem(LogState state, string message, System.DateTime time)
		{
			State = state;
			Message = message;
			Time = time;
		}

		public LogState State { get; }
		public string Message { get; }
		public System.DateTime Time { get; }

		public override string ToString() => $"{Time:yyyy-MM-dd HH:mm:ss} [{State}] {Message}";
	}

	/// <summary>The log of an import: keeps its entries in the order they were added.</summary>
	public class ImportLog
	{
		private readonly List<ImportLogItem> _Items = new List<ImportLogItem>();

		public IReadOnlyList<ImportLogItem> Items => _Items;

		/// <summary>Adds an entry with the state and message, stamped with the current time.</summary>
		public void AppendStandardFormatedLogItem(LogState state, string message)
		{
			_Items.Add(new ImportLogItem(state, message ?? string.Empty, System.DateTime.Now));
		}

		public override string ToString() => string.Join(System.Environment.NewLine, _Items);
	}
}
