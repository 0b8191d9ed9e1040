/*
 * Keeps progress in PlayerPrefs: a tutorial flag, a 0/1 completion flag stored under each level's
 * own name, and the next level's name. It also holds the in-memory LevelProgression order, which
 * is not saved.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Unravel
{
    public static class SaveData
    {
        public static List<string> LevelProgression = new List<string>();

        public static bool DoMainTutorial()
        {
            return PlayerPrefs.GetInt("MainTut", 0) == 0;
        }

        public static void MarkMainTutComplete()
        {
            PlayerPrefs.SetInt("MainTut", 1);
        }

        public static bool GetLevelComplete(string level)
        {
            // Only a stored 1 counts as complete; an unset key reads as 0.
            return PlayerPrefs.GetInt(level, 0) == 1;
        }

        public static void SetLevelComplete(string level, bool complete = true)
        {
            PlayerPrefs.SetInt(level, complete ? 1 : 0);
        }

        public static string NextLevel()
        {
            return PlayerPrefs.GetString("NextLevel", "");
        }

        public static void SetNextLevel(string value)
        {
            PlayerPrefs.SetString("NextLevel", value);
        }
    }
}
