/*
 * The host's part of the Unity player: the game's scenes, built in code as the Unity scenes hold
 * them (the main scene, the level editor scene and the demo rope scene), with every field and
 * button wired as the scene wires it. Engine scenes are not written as files.
 */
using System;
using System.Collections.Generic;
using BELROREN;
using FENMERO.UI;
using TMPro;
using Unravel;
using Unravel.LevelGeneration;
using Unravel.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Builds each scene in code and records its buttons in Buttons, which the host's tap command
    /// searches.
    /// </summary>
    public static class Scenes
    {
        /// <summary>The scene's buttons in the order they lie on screen, bottom first, with what each calls.</summary>
        public static readonly List<(GameObject button, Action click)> Buttons = new List<(GameObject, Action)>();

        /// <summary>
        /// Views are created inactive, and Analytics and Boot are added last, after every view and
        /// button they might look up already exists.
        /// </summary>
        public static void Game()
        {
            Start(() =>
            {
                Camera();
                var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));

                View<Splash>(canvas, "Splash");

                var main = View<UIView_Main>(canvas, "Main");
                // The scroll view's content and the main view's ScrollContent are the same
                // RectTransform.
                main.scroller = Child(main.gameObject, "Scroll View").AddComponent<ScrollRect>();
                main.ScrollContent = (RectTransform)Child(main.scroller.gameObject, "Content").transform;
                main.scroller.content = main.ScrollContent;
                // Each fade is an inactive child carrying an Animator.
                main.FadeIn = Fade(main.gameObject, "FadeIn");
                main.FadeOut = Fade(main.gameObject, "FadeOut");
                // Registration order is screen order: "menu" exists on both the game and tally
                // screens, and the tally's is registered later, so a tap on "menu" reaches the
                // tally's while both are active.
                Button(main.gameObject, "settings", main.OpenSettings);

                var settings = View<UIView_Settings>(canvas, "Settings");
                settings.ToggleText = Child(settings.gameObject, "Haptics Label").AddComponent<TextMeshProUGUI>();
                Button(settings.gameObject, "haptics", settings.HapticsToggle);
                Button(settings.gameObject, "rate", settings.Rate);
                Button(settings.gameObject, "back", settings.OpenMainMenu);

                var game = View<GameScreen>(canvas, "Game");
                Child(game.gameObject, "Input").AddComponent<SubscribeEventsPointer>();
                game.MainTutorial = Child(game.gameObject, "MainTutorial");
                game.ReminderTutorial = Child(game.gameObject, "ReminderTutorial");
                game.FadeIn = Fade(game.gameObject, "FadeIn");
                game.FadeOut = Fade(game.gameObject, "FadeOut");
                // Set here in the scene build instead of being left at the component's default.
                game.camWinResetTime = 1;
                Button(game.gameObject, "retry", game.Retry);
                Button(game.gameObject, "menu", game.ToMain);

                var tally = View<UIView_Tally>(canvas, "Tally");
                tally.FadeIn = Fade(tally.gameObject, "FadeIn");
                // Keeps the next button's RectTransform so the tally can show or hide it; the host
                // reads that button's activeSelf when it reports the tally.
                tally.nextButton = (RectTransform)Button(tally.gameObject, "next", tally.NextLevel).transform;
                Button(tally.gameObject, "menu", tally.OpenMainMenu);

                // Added after the canvas and every view exist.
                new GameObject("Analytics").AddComponent<Analytics>();
                new GameObject("Boot").AddComponent<Boot>();
            });
        }

        /// <summary>
        /// gen is assigned inside the build callback and returned after Start returns.
        /// </summary>
        public static ECSRopeGen Editor()
        {
            ECSRopeGen gen = null;
            Start(() =>
            {
                Camera();
                gen = new GameObject("Level Generator").AddComponent<ECSRopeGen>();
                gen.m = new Material { name = "Rope" };
            });
            return gen;
        }

        public static void Rope()
        {
            Start(() =>
            {
                // Sets the camera's world position; the pivot stays at the origin.
                Camera().transform.position = new Vector3(0, 1.5f, -5);
                new GameObject("Rope").AddComponent<Unravel.Rope.Mono.Rope>().RopeMaterial = new Material { name = "Rope" };
            });
        }

        /// <summary>Replaces whatever ran before, as loading a scene in a new run of the player does.</summary>
        static void Start(Action build)
        {
            // Order matters: the old loop and the recorded buttons go first, so a tap cannot reach
            // the previous scene's buttons, and level progress is cleared before the new scene's
            // build runs.
            PlayerLoop.Reset();
            Buttons.Clear();
            SaveData.LevelProgression.Clear();
            PlayerLoop.LoadScene(build);
        }

        /// <summary>
        /// Puts the camera under a pivot object and returns the child camera.
        /// </summary>
        static Camera Camera()
        {
            var pivot = new GameObject("Camera Pivot");
            var camera = new GameObject("Main Camera", typeof(Camera));
            camera.transform.SetParent(pivot.transform, false);
            return camera.GetComponent<Camera>();
        }

        /// <summary>
        /// The view starts inactive, so it only becomes active when something shows it.
        /// </summary>
        static T View<T>(GameObject canvas, string name) where T : View
        {
            var view = Child(canvas, name);
            view.SetActive(false);
            return view.AddComponent<T>();
        }

        static GameObject Child(GameObject parent, string name)
        {
            // Passing false keeps the child's local position, rotation and scale instead of
            // keeping its world placement.
            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        /// <summary>
        /// The fade is inactive until it is turned on.
        /// </summary>
        static GameObject Fade(GameObject parent, string name)
        {
            var fade = Child(parent, name);
            fade.AddComponent<Animator>();
            fade.SetActive(false);
            return fade;
        }

        static GameObject Button(GameObject parent, string name, Action click)
        {
            var button = Child(parent, name);
            // Appended as created, which gives the bottom-first order that Tap relies on.
            Buttons.Add((button, click));
            return button;
        }
    }
}
