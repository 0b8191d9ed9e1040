/*
 * The host's part of the Unity player: runs the frames at the fixed step and turns typed commands
 * into the player's input (taps, drags, keys, pauses), then says what is on screen.
 */
using System;
using System.IO;
using System.Linq;
using FENMERO.UI;
using Unity.Collections;
using Unity.Entities;
using Unravel;
using Unravel.Gameplay;
using Unravel.LevelGeneration;
using Unravel.Rope.Data;
using Unravel.UI;
using Unravel.UI.Widgets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Keeps the scene mode for reporting, and in editor mode the level generator that the load,
    /// export and clear commands act on.
    /// </summary>
    public class Host
    {
        /// <summary>
        /// Chooses the shape of State: "game" reports the screens, any other mode reports the
        /// rope's points, the camera and the mesh.
        /// </summary>
        readonly string mode;
        /// <summary>
        /// Assigned only in editor mode and null in the other modes.
        /// </summary>
        readonly ECSRopeGen gen;

        /// <summary>Loads the scene of a mode: "game" (the main scene), "editor" or "rope".</summary>
        public Host(string mode = "game")
        {
            this.mode = mode;
            Application.identifier = "com.fenmero.unravel";
            if (mode == "editor") gen = Scenes.Editor();
            else if (mode == "rope") Scenes.Rope();
            else Scenes.Game();
            // Runs one frame so the freshly built scene has been through a frame before the first
            // State is read.
            Frames(1);
        }

        public bool Quit => Application.quitRequested;

        /// <summary>Carries out one command and returns what is on screen after it.</summary>
        public string Do(string line)
        {
            // Empty entries are dropped, so repeated spaces make no empty words, and a blank line
            // gives zero words and only reports the state.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return State();
            // Parses with the invariant culture so "1.5" reads the same in every locale; a word
            // past the end gives the default instead.
            float Number(int i, float otherwise) => words.Length > i ? float.Parse(words[i], System.Globalization.CultureInfo.InvariantCulture) : otherwise;
            switch (words[0])
            {
                case "tap": Tap(words[1]); break;
                // For example, "drag 100 200 0 -50" starts at (100, 400 replaced by 200) (100,
                // 200), moves by (0, -50) and takes the default 10 frames; a bare "drag" starts at
                // (240, 400) and does not move.
                case "drag": Drag(new Vector2(Number(1, 240), Number(2, 400)), new Vector2(Number(3, 0), Number(4, 0)), (int)Number(5, 10)); break;
                // The key name is matched ignoring case; the default of 0 seconds still holds the
                // key for one frame, because Seconds never returns less than 1.
                case "key": Key(Enum.Parse<KeyCode>(words[1], true), Number(2, 0)); break;
                case "wait": Frames(Seconds(Number(1, 1))); break;
                case "pause":
                case "resume":
                    // The same message goes out for both commands, carrying true for pause and
                    // false for resume.
                    PlayerLoop.Send("OnApplicationPause", words[0] == "pause");
                    Frames(1);
                    break;
                case "load":
                    gen.LoadLevel(Resources.Load<SerializedLevel>("Levels/" + words[1]));
                    Frames(1);
                    break;
                // Writes the file without running a frame, so the reported state is the same as
                // before the command.
                case "export": File.WriteAllText(words[1], Serialization.Write(gen.Export())); break;
                case "clear": gen.ClearWorld(); Frames(1); break;
                case "move":
                    // FindObjectsOfTypeAll also returns inactive objects and assets, and the scene
                    // check keeps only scene objects; First throws if no "Begin" exists, and any
                    // missing coordinate is 0.
                    Resources.FindObjectsOfTypeAll<Transform>().First(t => t.name == "Begin" && t.gameObject.scene.IsValid()).position = new Vector3(Number(1, 0), Number(2, 0), Number(3, 0));
                    Frames(1);
                    break;
                case "state": break;
                case "quit": Application.Quit(); break;
                // An unknown command returns only this message, without the state.
                default: return "unknown command: " + words[0];
            }
            return State();
        }

        /// <summary>
        /// Turns seconds into frames at the fixed step: if deltaTime were 0.02, 1 second would give
        /// 50 frames, and 0.001 seconds would round to 0 and be raised to 1.
        /// </summary>
        static int Seconds(float seconds) => Math.Max(1, (int)Math.Round(seconds / Time.deltaTime));

        /// <summary>
        /// The events callback runs only in the first frame; the loop stops as soon as a quit is
        /// requested, so no frames run after Application.Quit.
        /// </summary>
        public static void Frames(int count, Action events = null)
        {
            for (int i = 0; i < count && !Application.quitRequested; i++)
                PlayerLoop.RunFrame(i == 0 ? events : null);
        }

        /// <summary>A wired button that is on screen, the topmost first, or a level button by its level's name.</summary>
        static void Tap(string name)
        {
            // Buttons lie bottom first, so the last active match is the topmost one; with no match
            // the default tuple has a null click.
            var button = Scenes.Buttons.LastOrDefault(b => b.button.name == name && b.button.activeInHierarchy);
            if (button.click != null) Frames(1, button.click);
            else
            {
                var level = LevelButtons().FirstOrDefault(b => b.name == name);
                // Only prints a message; Do still returns the state afterwards.
                if (level == null) Console.WriteLine("nothing to tap: " + name);
                else Frames(1, () => level.OnPointerClick(new PointerEventData { position = new Vector2(level.transform.position.x, level.transform.position.y) }));
            }
        }

        /// <summary>
        /// Only objects that are in a loaded scene and active in the hierarchy count, and they stay
        /// in the order FindObjectsOfTypeAll gives.
        /// </summary>
        static LevelButton[] LevelButtons()
            => Resources.FindObjectsOfTypeAll<LevelButton>().Where(b => b.gameObject.scene.IsValid() && b.gameObject.activeInHierarchy).ToArray();

        /// <summary>A pointer held down from start, moved by delta over the frames, then let go, as
        /// the event system hands it to the drag handlers of the object under it.</summary>
        static void Drag(Vector2 start, Vector2 delta, int frames)
        {
            var game = View.Find<GameScreen>();
            // The game screen's drag receiver while the game screen is active, otherwise the first
            // level button, which throws if there is none.
            object target = game.gameObject.activeInHierarchy ? game.GetComponentInChildren<SubscribeEventsPointer>() : (object)LevelButtons().First();
            var ped = new PointerEventData { position = start };
            // Splits delta evenly over the frames, so (100, 0) over 10 frames gives (10, 0) per
            // frame; Max avoids a division by zero when frames is 0, and then the loop runs no
            // times.
            var step = delta * (1f / Math.Max(1, frames));
            Input.SetMouseButton(true);
            for (int i = 0; i < frames; i++)
            {
                // The position moves before each event, so the begin event already sees start plus
                // one step.
                ped.position += step;
                ped.delta = step;
                if (i == 0) Frames(1, () => ((IBeginDragHandler)target).OnBeginDrag(ped));
                else Frames(1, () => ((IDragHandler)target).OnDrag(ped));
            }
            // The button is released before the end event, so handlers reading Input see the
            // pointer as up when the drag ends.
            Input.SetMouseButton(false);
            ped.delta = Vector2.zero;
            Frames(1, () => ((IEndDragHandler)target).OnEndDrag(ped));
            // A click follows only while the event is still eligible for a click and the target
            // also takes clicks.
            if (ped.eligibleForClick && target is IPointerClickHandler click) Frames(1, () => click.OnPointerClick(ped));
        }

        static void Key(KeyCode key, float seconds)
        {
            Input.Press(key);
            Frames(Seconds(seconds));
            Input.Release();
        }

        public static Point[] Points()
        {
            // Every entity that holds a Point, in the order the query gives.
            var query = World.Active.EntityManager.CreateEntityQuery(ComponentType.ReadWrite<Point>());
            var points = query.ToComponentDataArray<Point>(Allocator.TempJob);
            // Sorting uses Point's own comparison, so points[^1] below is the greatest Point.
            points.Sort();
            // Copies into a managed array so the temporary buffer can be disposed before
            // returning.
            var result = points.ToArray();
            points.Dispose();
            return result;
        }

        /// <summary>What is on screen, a line a part.</summary>
        public string State()
        {
            var lines = new System.Collections.Generic.List<string>();
            var camera = UnityEngine.Camera.main.transform;
            var points = Points();
            // The rope length is the last sorted point's TotalLength, or 0 when there are no
            // points.
            string rope = $"rope: {points.Length} points, length {(points.Length > 0 ? points[^1].TotalLength : 0):0.00}";
            if (mode == "game")
            {
                var views = Resources.FindObjectsOfTypeAll<View>().Where(v => v.gameObject.scene.IsValid() && v.gameObject.activeInHierarchy);
                lines.Add("views: " + string.Join(", ", views.Select(v => v.GetType().Name)));
                // For each level button, "complete" when its preview is shown, otherwise the
                // button's text.
                if (View.Find<UIView_Main>().gameObject.activeInHierarchy)
                    lines.Add("levels: " + string.Join(", ", LevelButtons().Select(b => $"{b.name} {(b.Preview.activeSelf ? "complete" : b.Text.text)}")));
                if (View.Find<UIView_Settings>().gameObject.activeInHierarchy)
                    lines.Add("settings: " + View.Find<UIView_Settings>().ToggleText.text);
                var game = View.Find<GameScreen>();
                if (game.gameObject.activeInHierarchy)
                {
                    var tutorials = new[] { game.MainTutorial, game.ReminderTutorial }.Where(t => t.activeSelf).Select(t => t.name);
                    // "(not loaded)" marks a level name with no current level; with no tutorial
                    // shown the list reads "none".
                    lines.Add($"level: {GameScreen.LevelName}{(game.CurrentLevel == null ? " (not loaded)" : "")}; tutorial: {string.Join(", ", tutorials.DefaultIfEmpty("none"))}");
                    // The tension glow reads 0 while GameController.settings is null.
                    lines.Add($"{rope}; tension glow {GameController.settings?.TentionRatio ?? 0:0.00}; camera at {camera.position}");
                }
                var tally = View.Find<UIView_Tally>();
                // When the next button is hidden, the line reads "hidden" and SaveData.NextLevel
                // is not called.
                if (tally.gameObject.activeInHierarchy)
                    lines.Add("tally: next " + (tally.nextButton.gameObject.activeSelf ? SaveData.NextLevel() : "hidden"));
            }
            else
            {
                lines.Add(rope + ": " + string.Join(" ", points.Select(p => ((Vector3)p.position).ToString())));
                lines.Add($"camera at {camera.position}, rotation {camera.rotation}");
                var mesh = GameController.settings?.mesh;
                // The triangle array holds three indices for each triangle, so 36 indices report
                // 12 triangles.
                if (mesh != null) lines.Add($"mesh: {mesh.vertices.Length} vertices, {mesh.triangles.Length / 3} triangles");
            }
            return string.Join(Environment.NewLine, lines);
        }
    }
}
