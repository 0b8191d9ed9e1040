/*
 * Builds GameAnalytics progression events from one to three progression strings, with or without a
 * score, and hands them to the wrapper. Each of the six public NewEvent overloads fills the levels
 * it does not take with null. Each also passes the score as either null or a converted int, so all
 * of them funnel into the private CreateEvent. CreateEvent then picks the wrapper's plain or
 * with-score call based only on whether a score was given. No state is kept between calls.
 */
using System.Collections.Generic;
using GameAnalyticsSDK.Wrapper;

namespace GameAnalyticsSDK.Events
{
	/// <summary>
	/// A static class for sending GameAnalytics progression events.
	/// </summary>
	public static class GA_Progression
	{
		/// <summary>
		/// Starting new progression event, with no score.
		/// </summary>
		/// <param name="progressionStatus">Progression status (Complete, Fail, Start)</param>
		/// <param name="progression01">Progression world</param>
		/// <param name="fields">Additional information for each design event at some later point to be queried and analyzed</param>
		public static void NewEvent(GAProgressionStatus progressionStatus, string progression01, IDictionary<string, object> fields)
		{
			// Only the first level is set; null for the second and third marks them as absent, and
			// the null score routes the call to the scoreless wrapper method.
			CreateEvent(progressionStatus, progression01, null, null, null, fields);
		}

		/// <summary>
		/// Starting new progression event, with no score.
		/// </summary>
		/// <param name="progressionStatus">Progression status (Complete, Fail, Start)</param>
		/// <param name="progression01">Progression world</param>
		/// <param name="progression02">Progression level</param>
		/// <param name="fields">Additional information for each design event at some later point to be queried and analyzed</param>
		public static void NewEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, IDictionary<string, object> fields)
		{
			// Levels one and two are set and the third is left null; with no score, CreateEvent
			// takes the plain branch.
			CreateEvent(progressionStatus, progression01, progression02, null, null, fields);
		}

		/// <summary>
		/// Starting new progression event, with no score.
		/// </summary>
		/// <param name="progressionStatus">Progression status (Complete, Fail, Start)</param>
		/// <param name="progression01">Progression world</param>
		/// <param name="progression02">Progression level</param>
		/// <param name="progression03">Progression phase</param>
		/// <param name="fields">Additional information for each design event at some later point to be queried and analyzed</param>
		public static void NewEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, string progression03, IDictionary<string, object> fields)
		{
			// All three levels without a score; the trailing null keeps score.HasValue false.
			CreateEvent(progressionStatus, progression01, progression02, progression03, null, fields);
		}

		/// <summary>
		/// Starting new progression event.
		/// </summary>
		/// <param name="progressionStatus">Progression status (Complete, Fail, Start)</param>
		/// <param name="progression01">Progression world</param>
		/// <param name="score">Score related to the progression that can be used for funnel calculations.</param>
		/// <param name="fields">Additional information for each design event at some later point to be queried and analyzed</param>
		public static void NewEvent(GAProgressionStatus progressionStatus, string progression01, int score, IDictionary<string, object> fields)
		{
			// The int converts implicitly to int?, so even a score of 0 counts as given and takes
			// the with-score branch, unlike the scoreless overloads.
			CreateEvent(progressionStatus, progression01, null, null, score, fields);
		}

		/// <summary>
		/// Starting new progression event.
		/// </summary>
		/// <param name="progressionStatus">Progression status (Complete, Fail, Start)</param>
		/// <param name="progression01">Progression world</param>
		/// <param name="progression02">Progression level</param>
		/// <param name="score">Score related to the progression that can be used for funnel calculations.</param>
		/// <param name="fields">Additional information for each design event at some later point to be queried and analyzed</param>
		public static void NewEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, int score, IDictionary<string, object> fields)
		{
			// Same as the overload above, plus a second level; the third stays null.
			CreateEvent(progressionStatus, progression01, progression02, null, score, fields);
		}

		/// <summary>
		/// Starting new progression event.
		/// </summary>
		/// <param name="progressionStatus">Progression status (Complete, Fail, Start)</param>
		/// <param name="progression01">Progression world</param>
		/// <param name="progression02">Progression level</param>
		/// <param name="progression03">Progression phase</param>
		/// <param name="score">Score related to the progression that can be used for funnel calculations.</param>
		/// <param name="fields">Additional information for each design event at some later point to be queried and analyzed</param>
		public static void NewEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, string progression03, int score, IDictionary<string, object> fields)
		{
			// Every argument is passed through unchanged, so this overload and CreateEvent see
			// identical values.
			CreateEvent(progressionStatus, progression01, progression02, progression03, score, fields);
		}

		/// <summary>
		/// Sending GameAnalytics progression event.
		/// </summary>
		/// <param name="progressionStatus">Progression status (Complete, Fail, Start)</param>
		/// <param name="progression01">Progression world</param>
		/// <param name="progression02">Progression level</param>
		/// <param name="progression03">Progression phase</param>
		/// <param name="score">Score related to the progression that can be used for funnel calculations.</param>
		/// <param name="fields">Additional information for each design event at some later point to be queried and analyzed</param>
		private static void CreateEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, string progression03, int? score, IDictionary<string, object> fields)
		{
			// The nullable score is the only switch between the two wrapper calls: any present
			// value, including 0 or a negative number, sends a scored event, and null sends an
			// unscored one.
			if (score.HasValue)
			{
				// score.Value cannot throw here because HasValue was checked first; null levels
				// from the shorter overloads are passed on unchanged.
				GA_Wrapper.AddProgressionEventWithScore(progressionStatus, progression01, progression02, progression03, score.Value, fields);
			}
			else
			{
				// The unscored call takes the same three levels and fields, leaving out only the
				// score.
				GA_Wrapper.AddProgressionEvent(progressionStatus, progression01, progression02, progression03, fields);
			}
		}
	}
}
