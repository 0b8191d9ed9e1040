/*
 * Starts the game as the Unity player would: `dotnet run --project example [-- editor|rope]
 * [--prefs FILE]`, then reads the player's commands from standard input, one a line.
 */
using System;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int prefs = Array.IndexOf(args, "--prefs");
            PlayerPrefs.File = prefs >= 0 ? args[prefs + 1] : "playerprefs.json";
            var host = new Host(Array.Find(args, a => a == "editor" || a == "rope") ?? "game");
            Console.WriteLine(host.State());
            string line;
            while (!host.Quit && (line = Console.ReadLine()) != null)
                Console.WriteLine(host.Do(line));
        }
    }
}
