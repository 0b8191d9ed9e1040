/*
 * One test a job, through the scenes that the host builds and the input a player gives.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using FENMERO.Device.Haptic;
using FENMERO.UI;
using GameAnalyticsSDK;
using GameAnalyticsSDK.Events;
using Unity.Collections;
using Unravel;
using Unravel.Gameplay;
using Unravel.LevelGeneration;
using Unravel.Rope.Data;
using Unravel.Rope.Rendering;
using Unravel.Rope.Utilities;
using Unravel.UI;
using Unravel.UI.Widgets;
using UnityEngine;
using Xunit;
using static Tests.Support;

namespace Tests
{
    public class JobTests
    {
        /// <summary>
        /// Uses activeInHierarchy rather than activeSelf, so a view under an inactive parent counts
        /// as hidden.
        /// </summary>
        static bool Active<T>() where T : View => View.Find<T>().gameObject.activeInHierarchy;

        [Fact]
        public void FirstStartOpensTheTutorialAndLaterStartsTheMenu()
        {
            // With fresh prefs and no tutorial flag, the first run goes straight to Level_01 with
            // the main tutorial showing, and after that run DoMainTutorial is false.
            NewPrefs();
            var host = new Host();
            host.Do("wait 1");
            Assert.True(Active<GameScreen>());
            Assert.False(Active<UIView_Main>());
            Assert.Equal("Level_01", GameScreen.LevelName);
            Assert.True(View.Find<GameScreen>().MainTutorial.activeSelf);
            Assert.Equal(new[] { "Level_01", "Level_02", "Level_03" }, SaveData.LevelProgression);
            Assert.Equal("Level_01", SaveData.NextLevel());
            Assert.False(SaveData.DoMainTutorial());

            // This second Host is built without NewPrefs, so it sees the prefs that the first run
            // left, and it opens the main menu.
            new Host().Do("wait 1");
            Assert.True(Active<UIView_Main>());
            Assert.False(Active<GameScreen>());
        }

        [Fact]
        public void LevelMenuListsMarksScrollsAndOpens()
        {
            NewPrefs(tutorialDone: true);
            SaveData.SetLevelComplete("Level_02");
            var host = new Host();
            // The completed Level_02 shows as complete in the list, while the others show their
            // place in the list, 1 and 3.
            Assert.Contains("levels: Level_01 1, Level_02 complete, Level_03 3", host.State());

            var content = View.Find<UIView_Main>().ScrollContent;
            host.Do("drag 240 400 0 120");
            // The content must rise by more than 100 of the drag's vertical 120, which reaches it
            // through ScrollRect.OnDrag.
            Assert.True(content.localPosition.y > 100);
            Assert.True(Active<UIView_Main>());

            host.Do("tap Level_03");
            // The game screen is still hidden after 0.4 s and shown by 0.6 s, so the change takes
            // between 24 and 36 frames at the fixed 1/60 s step.
            host.Do("wait 0.4");
            Assert.False(Active<GameScreen>());
            host.Do("wait 0.2");
            Assert.True(Active<GameScreen>());
            Assert.False(Active<UIView_Main>());
            Assert.Equal("Level_03", GameScreen.LevelName);

            // Fresh prefs and a new Host start the Escape check from the menu: the first Escape
            // closes settings, and the second quits, which the stub prints as Application.Quit.
            NewPrefs(tutorialDone: true);
            host = new Host();
            host.Do("tap settings");
            Assert.True(Active<UIView_Settings>());
            host.Do("key Escape");
            Assert.True(Active<UIView_Main>());
            Assert.Contains("Application.Quit", Output(() => host.Do("key Escape")));
            Assert.True(host.Quit);
        }

        [Fact]
        public void SettingsToggleHapticsKeepItAndRate()
        {
            NewPrefs(tutorialDone: true);
            var host = new Host();
            Assert.Contains("settings: Haptics On", host.Do("tap settings"));
            Assert.Contains("settings: Haptics Off", host.Do("tap haptics"));
            Assert.False(Vibration.Enabled);
            // With haptics off, HapticFeedback prints nothing, so Handheld.Vibrate is never
            // reached.
            Assert.Equal("", Output(Vibration.HapticFeedback));
            // Tapping rate opens the store page through Application.OpenURL, which the stub prints
            // instead of opening.
            Assert.Contains("Application.OpenURL https://play.google.com/store/apps/details?id=com.fenmero.unravel", Output(() => host.Do("tap rate")));

            // Setting the file to itself clears PlayerPrefs' cached values, so the new Host reads
            // them from disk, which shows that Haptics Off was written to the file.
            PlayerPrefs.File = PlayerPrefs.File;
            host = new Host();
            Assert.Contains("settings: Haptics Off", host.Do("tap settings"));
            Assert.Contains("settings: Haptics On", host.Do("tap haptics"));
            Assert.Contains("Handheld.Vibrate", Output(Vibration.HapticFeedback));
            host.Do("tap back");
            Assert.True(Active<UIView_Main>());
            Assert.False(Active<UIView_Settings>());
        }

        [Fact]
        public void PlayALevelOrbitRetryWinAndLeave()
        {
            NewPrefs(tutorialDone: true);
            var host = new Host();
            host.Do("tap Level_01");
            host.Do("wait 1");
            var game = View.Find<GameScreen>();
            var first = game.CurrentLevel;
            Assert.NotNull(first);
            Assert.True(Host.Points().Length > 2);
            var camera = Camera.main.transform;
            var start = camera.position;
            // A sideways drag must move the camera, but its distance from the origin must stay
            // CamDistance to three places, so the camera turns round the origin instead of
            // sliding.
            host.Do("drag 240 400 30 0 3");
            Assert.True((start - camera.position).magnitude > 0.1f);
            Assert.Equal(GameController.CamDistance, camera.position.magnitude, 3);

            // Retry builds a new level object and puts the camera back where it started.
            host.Do("tap retry");
            host.Do("wait 1");
            Assert.NotSame(first, game.CurrentLevel);
            Assert.Equal(start, camera.position);

            // A long vertical drag unwinds the rope until no points are left, and the output of
            // the drag and the next 2 s holds exactly two vibrations.
            string win = Output(() => host.Do("drag 240 300 0 200 20"));
            Assert.Empty(Host.Points());
            win += Output(() => host.Do("wait 2"));
            // Splitting on the marker gives one more piece than there are marks, so "a V b V c"
            // splits into 3 pieces and counts 2.
            Assert.Equal(2, win.Split("Handheld.Vibrate").Length - 1);
            Assert.True(Active<UIView_Tally>());
            // At the tally, the camera looks level, with no vertical part in its forward
            // direction.
            Assert.Equal(0, camera.forward.y, 3);
            Assert.NotNull(game.CurrentLevel);

            // Going to the menu marks Level_01 complete and clears CurrentLevel.
            host.Do("tap menu");
            host.Do("wait 1");
            Assert.True(Active<UIView_Main>());
            Assert.Contains("Level_01 complete", host.State());
            Assert.Null(game.CurrentLevel);

            host.Do("tap Level_02");
            host.Do("wait 1");
            Assert.True(Host.Points().Length > 2);
            // Escape during a game also leaves for the menu, and clears the level and every rope
            // point.
            host.Do("key Escape");
            Assert.True(Active<UIView_Main>());
            Assert.False(Active<GameScreen>());
            Assert.Null(game.CurrentLevel);
            Assert.Empty(Host.Points());
        }

        [Fact]
        public void TallyMarksCompleteMovesNextAndHidesItAtTheEnd()
        {
            NewPrefs(tutorialDone: true);
            // Level_02 is marked complete beforehand, so finishing Level_01 must skip it and make
            // Level_03 the next level.
            SaveData.SetLevelComplete("Level_02");
            var host = new Host();
            var tally = View.Find<UIView_Tally>();
            host.Do("tap Level_01");
            host.Do("wait 1");
            // Showing the tally directly, for one frame, is what marks the current level complete
            // and picks the next one.
            Host.Frames(1, () => View.Show<UIView_Tally>());
            Assert.True(SaveData.GetLevelComplete("Level_01"));
            Assert.Equal("Level_03", SaveData.NextLevel());
            Assert.True(tally.nextButton.gameObject.activeSelf);

            host.Do("tap next");
            host.Do("wait 1");
            Assert.Equal("Level_03", GameScreen.LevelName);
            Assert.True(Active<GameScreen>());
            Assert.False(Active<UIView_Tally>());

            // Once Level_03 is also done, no level is left, so the next level stays Level_03 and
            // the next button is hidden.
            Host.Frames(1, () => View.Show<UIView_Tally>());
            Assert.Equal("Level_03", SaveData.NextLevel());
            Assert.False(tally.nextButton.gameObject.activeSelf);
            host.Do("tap menu");
            host.Do("wait 1");
            Assert.True(Active<UIView_Main>());
            Assert.False(Active<UIView_Tally>());

            // A next level that is not in the list starts the walk again at the first.
            SaveData.SetLevelComplete("Level_03", false);
            // Level_01 and Level_02 are still complete, so the walk from the first level stops at
            // Level_03, the only one not complete.
            SaveData.SetNextLevel("Missing");
            SaveData.SetLevelComplete("Missing");
            Host.Frames(1, () => View.Show<UIView_Tally>());
            Assert.Equal("Level_03", SaveData.NextLevel());
        }

        [Fact]
        public void RopeSystemsBendRoundAColliderAndLetGo()
        {
            var host = new Host("rope");
            var ball = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            ball.transform.position = new Vector3(1.5f, 1.3f, 0);
            // The anchor moves in 30 steps from x 0.1 to x 3.0 at height 2, past the ball at (1.5,
            // 1.3), so the rope has to bend round it.
            for (int x = 1; x <= 30; x++) host.Do($"move {x / 10f} 2 0");
            var points = Host.Points();
            Assert.True(points.Length > 2);
            Assert.True(points[^1].TotalLength > 3.3f);
            var mesh = GameController.settings.mesh;
            // The expected count gives the end points one ring each and every inner point three
            // rings, at 8 vertices a ring; for example, 4 points give (2 + 2 × 3) × 8 = 64
            // vertices.
            Assert.Equal((2 + (points.Length - 2) * 3) * 8, mesh.vertices.Length);
            // Each pair of neighbouring rings is joined by 8 quads, or 48 indices, so 64 vertices
            // make 8 rings, 7 joins and 336 indices.
            Assert.Equal(mesh.vertices.Length / 8 - 1, mesh.triangles.Length / 48);

            // With the ball hidden, the rope straightens within 0.2 s to two points, or two rings
            // of 8 vertices.
            ball.SetActive(false);
            host.Do("wait 0.2");
            Assert.Equal(2, Host.Points().Length);
            Assert.Equal(16, mesh.vertices.Length);

            var settings = new RopeSettings { Width = 0.5f, mesh = new Mesh() };
            var rings = new VertexCollection();
            // A VertexCollection set up by hand gives 5 vertices a ring here: 2 rings make 10
            // vertices and 5 quads, or 30 indices, and every index from 0 to 9 is used.
            rings.SetParameters(settings, null);
            rings.WeldProfile(new Unity.Mathematics.float3(1, 0, 0), new Unity.Mathematics.float3(0, 0, 1), Color.red);
            rings.WeldProfile(new Unity.Mathematics.float3(1, 0, 2), new Unity.Mathematics.float3(0, 0, 1), Color.red);
            rings.FinalizeAndSubmit();
            Assert.Equal(10, settings.mesh.vertices.Length);
            // The second ring is centred at z 2, so each of its vertices (index 5 and up) lies at
            // z 2.
            Assert.All(settings.mesh.vertices.Skip(5), v => Assert.Equal(2, v.z, 4));
            Assert.Equal(30, settings.mesh.triangles.Length);
            Assert.Equal(Enumerable.Range(0, 10), settings.mesh.triangles.Distinct().OrderBy(t => t));
            // Normals turn with the ring: each points from the ring's centre out to its vertex.
            for (int i = 0; i < 10; i++)
                Assert.Equal(0, (settings.mesh.normals[i] - (settings.mesh.vertices[i] - new Vector3(1, 0, i < 5 ? 0 : 2)).normalized).magnitude, 4);
            // A ring facing along the line through the origin, as on a hanging rope, is whole.
            rings.Clear();
            rings.WeldProfile(new Unity.Mathematics.float3(0, 2, 0), new Unity.Mathematics.float3(0, -1, 0), Color.red);
            rings.FinalizeAndSubmit();
            // A ring centred at (0, 2, 0) that faces along its own line to the origin must still
            // lie flat at height 2, in the plane across its facing.
            Assert.All(settings.mesh.vertices, v => Assert.Equal(2, v.y, 4));
        }

        [Fact]
        public void DemoRopeBuildsItselfAndFollowsItsAnchor()
        {
            var host = new Host("rope");
            host.Do("wait 0.1");
            var points = Host.Points();
            // After 0.1 s the demo rope hangs from its anchor at (0, 2, 0) to a point 1 below it.
            Assert.Equal(new Vector3(0, 2, 0), (Vector3)points[0].position);
            Assert.Equal(new Vector3(0, 1, 0), (Vector3)points[1].position);
            Assert.Equal(16, GameController.settings.mesh.vertices.Length);
            // Two rings of 8 vertices, joined by 8 quads, make 16 vertices and 16 triangles, or 48
            // indices.
            Assert.Equal(48, GameController.settings.mesh.triangles.Length);
            host.Do("move 1 2 0");
            Assert.Equal(new Vector3(1, 2, 0), (Vector3)Host.Points()[0].position);
        }

        [Fact]
        public void EditorSeedsARopeWrapsItAndExports()
        {
            var host = new Host("editor");
            // FindObjectsOfTypeAll also returns the loaded prefab's copy, whose scene is not
            // valid, so the test keeps the one in the scene.
            var gen = Resources.FindObjectsOfTypeAll<ECSRopeGen>().First(g => g.gameObject.scene.IsValid());
            // A stored level keeps its end on the model, and a second load leaves one model and set of anchors.
            var level = Resources.Load<SerializedLevel>("Levels/Level_01");
            // The stored point with the highest ID is the rope's end on the model, and after
            // loading, the rope's last point must sit at its position.
            var stored = level.RopePoints.Max(p => p.ID);
            Host.Frames(1, () => gen.LoadLevel(level));
            Assert.Equal(level.RopePoints.First(p => p.ID == stored).position, Host.Points()[^1].position);
            // With no stored points, LoadLevel seeds a new rope of two points and writes them back
            // into level.RopePoints: the first at (0, 10, 0), the second at height 1 + 2 × Width,
            // which is 2 for a width of 0.5.
            level.RopePoints = new Point[0];
            Host.Frames(1, () => gen.LoadLevel(level));
            Assert.Equal(2, Host.Points().Length);
            Assert.Equal(new Vector3(0, 10, 0), (Vector3)level.RopePoints[0].position);
            Assert.Equal(1 + level.ID.settings.Width * 2, level.RopePoints[1].position.y, 3);
            // After two loads, each named object appears exactly once in the scene, so a load
            // replaces the model and anchors instead of adding more.
            foreach (var name in new[] { "Camera Anchor", "Model Anchor", "Rope Renderer", level.Model.name + "(Clone)" })
                Assert.Single(Resources.FindObjectsOfTypeAll<Transform>(), t => t.name == name && t.gameObject.scene.IsValid());

            host.Do("key W 3");
            Assert.True(Host.Points().Length > 2);
            var rotation = Camera.main.transform.rotation;
            string file = Path.GetTempFileName();
            // Export writes the level to the file and clears the rope.
            host.Do("export " + file);
            Assert.Empty(Host.Points());
            var saved = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(file));
            Assert.True(((Newtonsoft.Json.Linq.JArray)saved["RopePoints"]).Count > 2);
            Assert.Equal(rotation.x, (float)saved["CameraRotation"]["x"], 4);
            // The rotation must not be near zero, so that matching it in the file proves the
            // rotation was really saved.
            Assert.NotEqual(0, rotation.x, 2);
        }

        [Fact]
        public void AnalyticsStartsTheSdksAndLogsEachResume()
        {
            NewPrefs(tutorialDone: true);
            string start = Output(() => new Host().Do("wait 0.1"));
            Assert.Contains("FB.Init", start);
            Assert.Contains("FB.ActivateApp", start);
            Assert.Contains("GameAnalytics.Initialize", start);
            // Starting on the default LinuxPlayer platform sets the frame rate to 60.
            Assert.Equal(60, Application.targetFrameRate);
            var host = new Host();
            // A new Host logs FB.ActivateApp only on resume, not on pause.
            Assert.DoesNotContain("FB.ActivateApp", Output(() => host.Do("pause")));
            Assert.Contains("FB.ActivateApp", Output(() => host.Do("resume")));

            Application.targetFrameRate = -1;
            Application.platform = RuntimePlatform.Android;
            // On Android the frame rate is left at -1, and finally puts the platform back so later
            // tests run as LinuxPlayer.
            try { new Host(); }
            finally { Application.platform = RuntimePlatform.LinuxPlayer; }
            Assert.Equal(-1, Application.targetFrameRate);
        }

        [Fact]
        public void AnalyticsEventsReachTheWrapperWithTheirValues()
        {
            var fields = new Dictionary<string, object> { ["k"] = 1 };
            string sent = Output(() =>
            {
                GA_Progression.NewEvent(GAProgressionStatus.Start, "w", fields);
                GA_Progression.NewEvent(GAProgressionStatus.Fail, "w", "l", "p", null);
                GA_Progression.NewEvent(GAProgressionStatus.Complete, "w", "l", 0, fields);
                GA_Error.NewEvent(GAErrorSeverity.Warning, "oops", fields);
                GA_Resource.NewEvent(GAResourceFlowType.Sink, "gold", 2.5f, "boost", "b1", null);
            });
            // Parts left out print as empty, so "Start w" followed by two empty parts gives three
            // spaces before the fields; null fields print as {}, and a score of 0 prints as 0.
            Assert.Equal(new[]
            {
                "GA progression Start w   {k=1}",
                "GA progression Fail w l p {}",
                "GA progression Complete w l  0 {k=1}",
                "GA error Warning oops {k=1}",
                "GA resource Sink gold 2.5 boost b1 {}",
            }, sent.Split(System.Environment.NewLine, System.StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void DebugDrawingJoinsAndMarksThePoints()
        {
            var points = new NativeArray<Point>(new[]
            {
                new Point { position = new Unity.Mathematics.float3(0, 0, 0) },
                new Point { position = new Unity.Mathematics.float3(0, 1, 0) },
                new Point { position = new Unity.Mathematics.float3(1, 1, 0) },
            }, Allocator.Temp);
            // The drawing here is done outside RunFrame, which would otherwise clear these lists,
            // so they are cleared by hand to drop what earlier tests drew.
            Debug.Lines.Clear();
            Graphics.Drawn.Clear();
            Debugging.DebugPointConnections(points);
            Debugging.DebugPointCenters(points, new RopeSettings { Width = 0.25f });
            // Three points give two lines, one between each neighbouring pair.
            Assert.Equal(new[] { (Vector3.zero, Vector3.up), (Vector3.up, new Vector3(1, 1, 0)) }, Debug.Lines.Select(l => (l.start, l.end)));
            Assert.Equal(3, Graphics.Drawn.Count);
            Assert.All(Graphics.Drawn, d => Assert.Same(Debugging.DebugMesh, d.mesh));
            Assert.Equal(new Vector3(1, 1, 0), Graphics.Drawn[2].matrix.MultiplyPoint(Vector3.zero));
            // Each point gets one debug mesh: the third is moved to that point's position (1, 1,
            // 0), and the first is scaled to 0.5, twice the width of 0.25.
            Assert.Equal(0.5f, Graphics.Drawn[0].matrix.MultiplyPoint(Vector3.right).x, 4);
        }
    }
}
