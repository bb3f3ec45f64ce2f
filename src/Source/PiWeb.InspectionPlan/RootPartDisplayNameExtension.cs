/*
 * Builds a display name for a connected model. It starts from the connection name and appends the
 * user name in brackets when the server has security enabled. For PiWeb integration the user name
 * is the operating system user; otherwise it comes from the cached credentials for the database
 * URL. A disconnected model or a null model gives null.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers.Caching;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan
{
	public static class RootPartDisplayNameExtension
	{
		private const ushort RootPartNameAttributeKey = 1002;

		public static string GetRootPartDisplayName(this AbstractInspectionPlanModel model)
		{
			if (model == null || !model.IsConnected || string.IsNullOrEmpty(model.Connection?.DatabaseUrl))
			{
				return null;
			}

			string result = model.Connection?.Name;

			if (model.ServiceInformation.SecurityEnabled)
			{
				string username = model.Connection.ClientAuthenticationMode == ClientAuthenticationMode.PiWebIntegration
					? Environment.UserName
					: CredentialCache.Default.GetUsername(new Uri(model.Connection.DatabaseUrl), model.Connection.ClientAuthenticationMode);

				if (!string.IsNullOrEmpty(username))
				{
					result += " [" + username + "]";
				}
			}

			// A non-blank string under this attribute key on the root entity replaces the whole
			// result, including any appended user name.
			string rootPartName = model[PathInformation.Root]?.GetString(RootPartNameAttributeKey);
			if (!string.IsNullOrWhiteSpace(rootPartName))
			{
				result = rootPartName;
			}

			return result;
		}
	}
}
