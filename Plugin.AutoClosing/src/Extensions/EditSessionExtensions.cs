/*
 * Submits an edit session with the plugin credentials, turning a constraint violation into a
 * logged error and a null result; other exceptions propagate to the caller.
 */
using Resto.Front.Api;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Serilog;

namespace Plugin.AutoClosing.App.Extensions
{
    public static class EditSessionExtensions
    {
		public static ISubmittedEntities SubmitChanges(this IEditSession editSession, IOperationService operationService = null)
		{
			try
			{
				// With no service given, the plugin's shared operation service is used.
				operationService = operationService ?? PluginContext.Operations;
				return operationService.SubmitChanges(editSession, PluginContext.Credentials);
			}
			catch (ConstraintViolationException e)
			{
				Log.Error("Failed to apply changes from session: {ErrorMessage}", e.Message);
				return null;
			}
		}
	}
}
