/*
 * Forwards GameAnalytics error events to the wrapper layer: the public NewEvent passes severity,
 * message and the optional field dictionary unchanged through a private helper to
 * GA_Wrapper.AddErrorEvent, with no checks of its own.
 */
using System.Collections.Generic;
using GameAnalyticsSDK.Wrapper;

namespace GameAnalyticsSDK.Events
{
	/// <summary>
	/// A static class for sending GameAnalytics error events.
	/// </summary>
	public static class GA_Error
	{
		/// <summary>
		/// New error event to GameAnalytics.
		/// </summary>
		/// <param name="severity">Severity of the error.</param>
		/// <param name="message">Error message.</param>
		/// <param name="fields">Additional information for each design event at some later point to be queried and analyzed</param>
		public static void NewEvent(GAErrorSeverity severity, string message, IDictionary<string, object> fields)
		{
			// This public entry adds nothing of its own, so error events reach the wrapper through
			// the single private path below.
			CreateNewEvent(severity, message, fields);
		}

		/// <summary>
		/// Base method for creating and sending error event.
		/// </summary>
		/// <param name="severity">Severity of the error.</param>
		/// <param name="message">Error message.</param>
		/// <param name="fields">Additional information for each design event at some later point to be queried and analyzed</param>
		private static void CreateNewEvent(GAErrorSeverity severity, string message, IDictionary<string, object> fields)
		{
			GA_Wrapper.AddErrorEvent(severity, message, fields);
		}
	}
}
