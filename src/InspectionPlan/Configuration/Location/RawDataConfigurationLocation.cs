/*
 * Reads and writes one configuration document stored as a raw-data file on the part Guid.Empty,
 * which the log lines show as '/'. Each operation gets a client from the factory and lists that
 * part's raw-data entries. It then takes the first entry whose file name matches _Filename
 * ignoring case. Loading downloads that entry's bytes and parses them with the stream converter.
 * Storing serializes the tree and then updates the matching entry, or creates one when none
 * matches. The synchronous methods block on the service tasks, while the async pair awaits them.
 * Every failure reaches the caller as a ConfigException or as the result of ThrowHelper.Wrap.
 */
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.ConfigurationLocations;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.Exceptions;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.StreamConverters;
using Zenlelio.WELVIREL.PiWeb.Logging.LogAdapter.Messages;
using Zenlelio.WELVIREL.PiWeb.Logging.LogAdapter.Messages.MessageLog;
using RawDataService.Rest;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration.Location
{
	public class RawDataConfigurationLocation : IConfigurationLocation
	{
		/// <summary>
		/// Attached to every log message as the LoggerName argument so these entries can be told
		/// apart.
		/// </summary>
		private const string LoggerName = "Conf.Backend.RawDataLoc";

		private readonly IRawDataServiceRestClientFactory _RawDataServiceRestClientFactory;
		private readonly string _Filename;
		private readonly IStreamConverter _StreamConverter;

		public RawDataConfigurationLocation(IRawDataServiceRestClientFactory rawDataServiceRestClientFactory, string filename, IStreamConverter streamConverter)
		{
			_RawDataServiceRestClientFactory = rawDataServiceRestClientFactory ?? throw new ArgumentNullException(nameof(rawDataServiceRestClientFactory));
			_Filename = filename ?? throw new ArgumentNullException(nameof(filename));
			_StreamConverter = streamConverter ?? throw new ArgumentNullException(nameof(streamConverter));
		}

		/// <summary>
		/// Blocks until the task finishes while still running the current thread's WPF dispatcher
		/// loop, so a UI thread keeps processing messages during the wait.
		/// </summary>
		private static void WaitWithPumping(Task task)
		{
			if (task == null)
			{
				throw new ArgumentNullException(nameof(task));
			}

			// PushFrame runs a nested message loop until the frame's Continue becomes false. The
			// continuation clears it and posts an empty Send-priority callback so the dispatcher
			// wakes up and notices. The continuation runs on the default scheduler, not the
			// dispatcher.
			var nestedFrame = new System.Windows.Threading.DispatcherFrame();
			var _ = task.ContinueWith(_ =>
			{
				nestedFrame.Continue = false;
				nestedFrame.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new System.Windows.Threading.DispatcherOperationCallback(arg => null), null);
			});
			System.Windows.Threading.Dispatcher.PushFrame(nestedFrame);
			// only included to propagate exceptions
			task.Wait();
		}
		
		public Newtonsoft.Json.Linq.JToken Load(IMessageLog logger)
		{
			if (logger == null)
			{
				throw new ArgumentNullException(nameof(logger));
			}
			try
			{
				logger.InfoFormat("Loading configuration from database raw data. Filename '{0}', Part '/'.", _Filename, new Argument(Key.LoggerName, LoggerName));
				var rawDataServiceClient = _RawDataServiceRestClientFactory.GetRawDataServiceRestClient();
				// The null-conditionals treat a null task or a null list as "no entry". .Result
				// blocks, and a failed task surfaces here as an AggregateException.
				var rawDataInfoMatch = rawDataServiceClient.ListRawDataForParts(new[] { Guid.Empty })?.Result
					?.FirstOrDefault(item => item.FileName.Equals(_Filename, StringComparison.OrdinalIgnoreCase));
				if (rawDataInfoMatch != null)
				{
					// The whole file is held in memory before the converter parses it.
					using (var memStream = new MemoryStream(rawDataServiceClient.GetRawDataForPart(Guid.Empty, rawDataInfoMatch.Key).Result))
					{
						return _StreamConverter.Read(memStream, logger);
					}
				}
				logger.InfoFormat("Raw data entry does not exist. Filename '{0}', Part '/'.", _Filename, new Argument(Key.LoggerName, LoggerName));
				// Null tells the caller that no stored configuration exists, as distinct from a
				// failure.
				return null;
			}
			catch (ConfigException)
			{
				// ConfigExceptions pass through as they are. Any other exception, including the
				// AggregateException from .Result, goes to ThrowHelper.Wrap, and whatever that
				// returns is thrown.
				throw;
			}
			catch (Exception ex)
			{
				throw ThrowHelper.Wrap(ex);
			}
		}

		public void Store(Newtonsoft.Json.Linq.JToken objectTree, IMessageLog logger)
		{
			if (logger == null)
			{
				throw new ArgumentNullException(nameof(logger));
			}
			try
			{
				logger.InfoFormat("Storing configuration to database raw data. Filename '{0}', Part '/'.", _Filename, new Argument(Key.LoggerName, LoggerName));
				var rawDataServiceClient = _RawDataServiceRestClientFactory.GetRawDataServiceRestClient();
				// Stays -1 when no entry matches. That key decides KeySpecified on the request
				// below.
				var existingKey = -1;
				var rawDataInfoMatch = rawDataServiceClient.ListRawDataForParts(new[] { Guid.Empty })?.Result?.FirstOrDefault(item => item.FileName.Equals(_Filename, StringComparison.OrdinalIgnoreCase));
				if (rawDataInfoMatch != null)
				{
					existingKey = rawDataInfoMatch.Key;
				}
				// The request targets the same part and file name that the lookup used, so an
				// update replaces the entry just found.
				var requestRawDataInformation = new RawDataInformation(RawDataTargetEntity.CreateForPart(Guid.Empty), existingKey)
				{
					FileName = _Filename
				};
				using (var memStream = new MemoryStream())
				{
					// The tree is fully serialized before any upload starts. A converter failure
					// therefore leaves the stored entry untouched.
					_StreamConverter.Write(memStream, objectTree, logger);
					// An existing entry is updated under its key; otherwise a new entry is
					// created. WaitWithPumping keeps the dispatcher responsive until the upload
					// ends.
					WaitWithPumping(requestRawDataInformation.KeySpecified
					? rawDataServiceClient.UpdateRawData(requestRawDataInformation, memStream.ToArray())
					: rawDataServiceClient.CreateRawData(requestRawDataInformation, memStream.ToArray()));
				}
				logger.InfoFormat("Raw data entry does not exist. Filename '{0}', Part '/'.", _Filename, new Argument(Key.LoggerName, LoggerName));
			}
			catch (ConfigException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw ThrowHelper.Wrap(ex);
			}
		}
		
		/// <summary>
		/// Same steps as Load, but awaited. ConfigureAwait(false) lets the rest run off the
		/// caller's context, and task failures arrive unwrapped rather than as an
		/// AggregateException.
		/// </summary>
		public async Task<Newtonsoft.Json.Linq.JToken> LoadAsync(IMessageLog logger)
		{
			if (logger == null)
			{
				throw new ArgumentNullException(nameof(logger));
			}
			try
			{
				logger.InfoFormat("Loading configuration from database raw data. Filename '{0}', Part '/'.", _Filename, new Argument(Key.LoggerName, LoggerName));
				var rawDataServiceClient = _RawDataServiceRestClientFactory.GetRawDataServiceRestClient();
				var rawDataInfoMatch = (await rawDataServiceClient.ListRawDataForParts(new[] { Guid.Empty }).ConfigureAwait(false))
					?.FirstOrDefault(item => item.FileName.Equals(_Filename, StringComparison.OrdinalIgnoreCase));
				if (rawDataInfoMatch != null)
				{
					using (var memStream = new MemoryStream(await rawDataServiceClient.GetRawDataForPart(Guid.Empty, rawDataInfoMatch.Key).ConfigureAwait(false)))
					{
						return _StreamConverter.Read(memStream, logger);
					}
				}
				logger.InfoFormat("Raw data entry does not exist. Filename '{0}', Part '/'.", _Filename, new Argument(Key.LoggerName, LoggerName));
				return null;
			}
			catch (ConfigException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw ThrowHelper.Wrap(ex);
			}
		}

		/// <summary>
		/// Same steps as Store, with the create-or-update call awaited instead of pumped.
		/// </summary>
		public async Task StoreAsync(Newtonsoft.Json.Linq.JToken objectTree, IMessageLog logger)
		{
			if (logger == null)
			{
				throw new ArgumentNullException(nameof(logger));
			}
			try
			{
				logger.InfoFormat("Storing configuration to database raw data. Filename '{0}', Part '/'.", _Filename, new Argument(Key.LoggerName, LoggerName));
				var rawDataServiceClient = _RawDataServiceRestClientFactory.GetRawDataServiceRestClient();
				var existingKey = -1;
				var rawDataInfoMatch = (await rawDataServiceClient.ListRawDataForParts(new[] { Guid.Empty }).ConfigureAwait(false))?.FirstOrDefault(item => item.FileName.Equals(_Filename, StringComparison.OrdinalIgnoreCase));
				if (rawDataInfoMatch != null)
				{
					existingKey = rawDataInfoMatch.Key;
				}
				var requestRawDataInformation = new RawDataInformation(RawDataTargetEntity.CreateForPart(Guid.Empty), existingKey)
				{
					FileName = _Filename
				};
				using (var memStream = new MemoryStream())
				{
					_StreamConverter.Write(memStream, objectTree, logger);
					if (requestRawDataInformation.KeySpecified)
					{
						await rawDataServiceClient.UpdateRawData(requestRawDataInformation, memStream.ToArray());
					}
					else
					{
						await rawDataServiceClient.CreateRawData(requestRawDataInformation, memStream.ToArray());
					}
				}
				logger.InfoFormat("Raw data entry does not exist. Filename '{0}', Part '/'.", _Filename, new Argument(Key.LoggerName, LoggerName));
			}
			catch (ConfigException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw ThrowHelper.Wrap(ex);
			}
		}

		/// <summary>
		/// Used in messages to say where the configuration lives.
		/// </summary>
		public string GetDescription()
		{
			return "database additional data path " + _Filename;
		}
	}
}
