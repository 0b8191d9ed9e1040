/*
 * What the tests share: the game's static state means they run one at a time; each starts with a
 * PlayerPrefs file of its own, and reads what the game prints.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Support
    {
        /// <summary>A first run: a PlayerPrefs file that does not exist yet.</summary>
        public static void NewPrefs(bool tutorialDone = false)
        {
            PlayerPrefs.File = Path.Combine(Path.GetTempPath(), "unravel-" + Guid.NewGuid() + ".json");
            if (tutorialDone) Unravel.SaveData.MarkMainTutComplete();
        }

        /// <summary>What the game printed while it did this.</summary>
        public static string Output(Action act)
        {
            var old = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try { act(); }
            finally { Console.SetOut(old); }
            return writer.ToString();
        }

        public static FieldInfo Field<T>(string name) => typeof(T).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
    }
}
