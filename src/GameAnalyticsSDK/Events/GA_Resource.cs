/*
 * Sends a GameAnalytics resource event, a currency amount flowing into or out of the game for a
 * given item type and id, by passing every argument directly to GA_Wrapper.AddResourceEvent.
 */
using System.Collections.Generic;
using GameAnalyticsSDK.Wrapper;

namespace GameAnalyticsSDK.Events
{
	/// <summary>
	/// A static class for sending GameAnalytics resource events.
	/// </summary>
	public static class GA_Resource
	{
		/// <summary>
		/// New resource event to GameAnalytics.
		/// </summary>
		/// <param name="flowType">Resource flow type sink/source</param>
		/// <param name="currency">Currency type used</param>
		/// <param name="amount">Amount of currency</param>
		/// <param name="itemType">Item type purchased</param>
		/// <param name="itemId">Item Id purchased</param>
		/// <param name="fields">Additional information for each design event at some later point to be queried and analyzed</param>
		public static void NewEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId, IDictionary<string, object> fields)
		{
			// Amount is a float and is forwarded as given, with no rounding or sign check here.
			GA_Wrapper.AddResourceEvent(flowType, currency, amount, itemType, itemId, fields);
		}
	}
}
