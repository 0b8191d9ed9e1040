/*
 * Stand-ins for the Facebook SDK (Facebook.Unity) and the GameAnalytics SDK's service side
 * (GameAnalyticsSDK): nothing is sent; each call prints what it was asked, with all its values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Unlike the Facebook SDK, which initializes in the background and calls onInitComplete
        /// later, this stub sets IsInitialized and calls back at once.
        /// </summary>
        public static void Init(Action onInitComplete)
        {
            Console.WriteLine("FB.Init");
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() => Console.WriteLine("FB.ActivateApp");
    }
}

namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus { Undefined, Start, Complete, Fail }
    public enum GAErrorSeverity { Undefined, Debug, Info, Warning, Error, Critical }
    public enum GAResourceFlowType { Undefined, Source, Sink }

    public static class GameAnalytics
    {
        public static void Initialize() => Console.WriteLine("GameAnalytics.Initialize");
    }
}

namespace GameAnalyticsSDK.Wrapper
{
    public static class GA_Wrapper
    {
        /// <summary>
        /// Where the GameAnalytics SDK queues events to send, each call here only prints one line.
        /// </summary>
        static void Print(string kind, IDictionary<string, object> fields, params object[] values)
            => Console.WriteLine($"GA {kind} {string.Join(" ", values)} {{{string.Join(", ", (fields ?? new Dictionary<string, object>()).Select(f => f.Key + "=" + f.Value))}}}");

        public static void AddProgressionEvent(GAProgressionStatus status, string progression01, string progression02, string progression03, IDictionary<string, object> fields)
            => Print("progression", fields, status, progression01, progression02, progression03);

        public static void AddProgressionEventWithScore(GAProgressionStatus status, string progression01, string progression02, string progression03, int score, IDictionary<string, object> fields)
            => Print("progression", fields, status, progression01, progression02, progression03, score);

        public static void AddErrorEvent(GAErrorSeverity severity, string message, IDictionary<string, object> fields)
            => Print("error", fields, severity, message);

        public static void AddResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId, IDictionary<string, object> fields)
            => Print("resource", fields, flowType, currency, amount, itemType, itemId);
    }
}
