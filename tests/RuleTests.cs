/*
 * The rules and error paths that the jobs rest on, each where it lives.
 */
using System.Linq;
using Example;
using FENMERO.UI;
using Unity.Entities;
using Unity.Mathematics;
using Unravel;
using Unravel.Gameplay;
using Unravel.Rope.Data;
using Unravel.Rope.Rendering;
using Unravel.Rope.Systems;
using Unravel.UI;
using Unravel.UI.Widgets;
using UnityEngine;
using Xunit;
using static Tests.Support;

namespace Tests
{
    public class RuleTests
    {
        [Fact]
        public void OnlyAStoredOneIsComplete()
        {
            NewPrefs();
            // With nothing stored for the level yet, it reads as incomplete.
            Assert.False(SaveData.GetLevelComplete("Level_01"));
            // A stored value other than the one SetLevelComplete writes still reads as incomplete,
            // so the check is for that exact value and not for any non-zero one.
            PlayerPrefs.SetInt("Level_01", 2);
            Assert.False(SaveData.GetLevelComplete("Level_01"));
            SaveData.SetLevelComplete("Level_01");
            Assert.True(SaveData.GetLevelComplete("Level_01"));
        }

        [Fact]
        public void MenuGridPlacesButtonsInTwoColumns()
        {
            NewPrefs(tutorialDone: true);
            new Host();
            var main = View.Find<UIView_Main>();
            // The scroll content height is fixed by the shown sum: 150 plus 58.25 plus two steps
            // of 233.
            Assert.Equal(150 + 58.25f + 2 * 233, main.ScrollContent.sizeDelta.y, 3);
            var button = Resources.Load<LevelButton>("LevelButtons/Level_01");
            // CreateButton is private, so it is reached through reflection. Index 3 is passed,
            // which makes this the fourth button.
            typeof(UIView_Main).GetMethod("CreateButton", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(main, new object[] { button, 3, 174.75f, 58.25f, 116.5f });
            // The new button is appended as the last child of the scroll content.
            var fourth = main.ScrollContent.GetChild(main.ScrollContent.childCount - 1).GetComponent<LevelButton>();
            Assert.Equal(new Vector3(349.5f, -441.25f, 0), fourth.RectTransform.localPosition);
            // The label is one more than the index passed in: index 3 gives "4".
            Assert.Equal("4", fourth.Text.text);
        }

        /// <summary>
        /// Plays a level by tapping its menu button and waiting a second, then returns the level
        /// controller that GameScreen now holds.
        /// </summary>
        static GameController Play(Host host, string level)
        {
            host.Do("tap " + level);
            host.Do("wait 1");
            return View.Find<GameScreen>().CurrentLevel;
        }

        [Fact]
        public void TensionFollowsTheShortestLengthAndReleaseNeedsIt()
        {
            NewPrefs(tutorialDone: true);
            var level = Play(new Host(), "Level_01");
            // These fields are private instance fields, read and written through reflection.
            var threshold = Field<GameController>("MaxDistanceBeforeTension");
            var tension = Field<GameController>("CurrentTension");
            float length = (float)Field<GameController>("RopeLength").GetValue(level);
            // A fresh level starts with its threshold two units above the rope length, so there is
            // no tension yet.
            Assert.Equal(length + 2, (float)threshold.GetValue(level), 3);

            // PollECS leaves a threshold that is set by hand unchanged. A rope one unit past the
            // threshold gives a tension of 0.5.
            threshold.SetValue(level, length - 1);
            level.PollECS();
            Assert.Equal(length - 1, (float)threshold.GetValue(level), 3);
            Assert.Equal(0.5f, (float)tension.GetValue(level), 3);
            // Five units past the threshold reads as the full tension of 1.
            threshold.SetValue(level, length - 5);
            level.PollECS();
            Assert.Equal(1f, (float)tension.GetValue(level));

            // With the threshold above the length, tension drops to 0. Releasing it then must
            // leave the camera where it was.
            threshold.SetValue(level, length + 1);
            level.PollECS();
            Assert.Equal(0f, (float)tension.GetValue(level));
            var camera = Camera.main.transform.position;
            level.ReleaseTension();
            Assert.Equal(camera, Camera.main.transform.position);
        }

        [Fact]
        public void LedgerCleansByFlags()
        {
            NewPrefs(tutorialDone: true);
            var host = new Host();
            var level = Play(host, "Level_01");
            var tally = new GameObject("tally");
            var transition = new GameObject("transition");
            // Each object is tagged with the flag that says when it is cleaned.
            level.AddToLedger(tally, GameController.CleanFlags.OnWinTally);
            level.AddToLedger(transition, GameController.CleanFlags.OnWinTransition);
            // The clean runs inside a frame so that Unity's deferred destroy has taken effect
            // before the asserts. A destroyed GameObject then compares as false.
            Host.Frames(1, () => level.Clean(GameController.CleanFlags.OnWinTransition));
            Assert.True(tally);
            Assert.False(transition);
            // Cleaning for the transition also leaves no rope points behind.
            Assert.Empty(Host.Points());
            // Dispose removes ledger objects whatever their flag, including the one tagged
            // OnWinTally.
            Host.Frames(1, level.Dispose);
            Assert.False(tally);
        }

        [Fact]
        public void GameScreenMissingLevelAndTutorialOverlay()
        {
            NewPrefs(tutorialDone: true);
            var host = new Host();
            var game = View.Find<GameScreen>();
            GameScreen.LevelName = "Level_99";
            // A level name with no asset prints the error and leaves no current level, rather than
            // throwing.
            Assert.Contains("Error: Unable to find Asset!", Output(() => Host.Frames(30, () => View.Show<GameScreen>())));
            Assert.Null(game.CurrentLevel);

            // The tutorial overlay closes only once its wait has run out and a drag was seen, in either order.
            foreach (var (first, then) in new[] { ("wait 3", "drag 240 400 1 0 2"), ("drag 240 400 1 0 2", "wait 2") })
            {
                // Each pass starts from fresh prefs, with the tutorial not yet done, and a new
                // host. This is so the overlay shows again.
                NewPrefs();
                host = new Host();
                var overlay = View.Find<GameScreen>().MainTutorial;
                host.Do(first);
                // One condition alone is not enough, so the overlay must still be up here.
                Assert.True(overlay.activeSelf);
                host.Do(then);
                Assert.False(overlay.activeSelf);
            }
        }

        /// <summary>
        /// Resets the player loop, installs the settings as the static ones the systems read, and
        /// makes one Point entity per argument, in argument order.
        /// </summary>
        static EntityManager Rope(RopeSettings settings, params Point[] points)
        {
            PlayerLoop.Reset();
            GameController.settings = settings;
            var manager = World.Active.EntityManager;
            var archetype = manager.CreateArchetype(ComponentType.ReadWrite<Point>());
            foreach (var point in points)
                manager.SetComponentData(manager.CreateEntity(archetype), point);
            return manager;
        }

        /// <summary>
        /// Builds a point in the z = 0 plane. The ID orders the rope, and uint.MaxValue marks its
        /// end.
        /// </summary>
        static Point At(float x, float y, uint id) => new Point { position = new float3(x, y, 0), ID = id };

        [Fact]
        public void RopeSystemsRules()
        {
            // Cumulative lengths, written back to each point's own entity whatever the order it was made in.
            var manager = Rope(new RopeSettings(), At(5, 0, 2), At(0, 0, 0), At(6, 0, uint.MaxValue), At(2, 0, 1));
            // The points are given out of ID order. Sorted by ID they lie at x = 0, 2, 5 and 6.
            World.Active.GetOrCreateSystem<CalculateForwards>().Update();
            var stored = manager.CreateEntityQuery(ComponentType.ReadWrite<Point>()).ToComponentDataArray<Point>(Unity.Collections.Allocator.Temp).ToArray();
            // The query returns entities in creation order, so IDs and positions come back
            // unchanged on their own entities.
            Assert.Equal(new uint[] { 2, 0, uint.MaxValue, 1 }, stored.Select(p => p.ID));
            Assert.Equal(new[] { 5f, 0f, 6f, 2f }, stored.Select(p => p.position.x));
            // TotalLength runs up to the next point: 2, then 2 + 3 = 5, then 5 + 1 = 6. The last
            // point repeats the total of 6.
            Assert.Equal(new[] { 2f, 5f, 6f, 6f }, Host.Points().Select(p => p.TotalLength));
            // The last point has no next one, yet its forward still reads +x.
            Assert.Equal(new float3(1, 0, 0), Host.Points()[^1].forward);

            // Four points and a five-point profile: 2 + 2 * 3 rings.
            var profile = new RopeProfile { Points = Enumerable.Repeat(new float4(0, 1, 0, 1), 5).ToArray() };
            var settings = new RopeSettings { Width = 0.1f, Profile = profile, mesh = new Mesh() };
            Rope(settings, At(0, 1, 0), At(1, 1, 1), At(2, 1, 2), At(3, 1, uint.MaxValue));
            World.Active.GetOrCreateSystem<CalculateForwards>().Update();
            World.Active.GetOrCreateSystem<RenderSystem>().Update();
            // 40 vertices are 8 rings of 5 profile points each.
            Assert.Equal(40, settings.mesh.vertices.Length);
            // 210 indices are 7 gaps between rings, times 5 quads, times 2 triangles, times 3
            // indices.
            Assert.Equal(210, settings.mesh.triangles.Length);

            // Rings along the line through the origin, and at the origin itself, still get an up.
            Rope(settings, At(0, 0, 0), At(1, 0, 1), At(2, 0, uint.MaxValue));
            World.Active.GetOrCreateSystem<CalculateForwards>().Update();
            World.Active.GetOrCreateSystem<RenderSystem>().Update();
            // Every vertex coordinate must be finite. A NaN or infinity in any one of them makes
            // the sum non-finite.
            Assert.All(settings.mesh.vertices, v => Assert.True(float.IsFinite(v.x + v.y + v.z)));

            // A free end falls under gravity, with its own velocity, and is held at its segment's length from its neighbour.
            var free = new RopeSettings { Width = 0.1f, gravity = new float3(0, -10, 0) };
            Rope(free, At(0, 0, 0), At(2, 0, 1), At(3, 0, uint.MaxValue));
            // The begin end is held by an anchor at the origin, while the far end stays free.
            free.BeginAnchor = new GameObject("anchor").transform;
            World.Active.GetOrCreateSystem<CalculateForwards>().Update();
            World.Active.GetOrCreateSystem<AnchorSystem>().Update();
            var end = Host.Points()[2].position;
            // The end keeps its 1-unit segment length from the neighbour at (2, 0, 0), while
            // gravity pulls it below y = 0.
            Assert.Equal(1, math.distance(end, new float3(2, 0, 0)), 4);
            Assert.True(end.y < 0);
            // The end started at y = 0, so its stored velocity is its drop divided by the frame
            // time. The anchored begin end gets no vertical velocity.
            Assert.Equal(end.y / Time.deltaTime, free.EndVelocity.y, 3);
            Assert.Equal(0, free.BeginVelocity.y);
        }
    }
}
