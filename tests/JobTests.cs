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
        static bool Active<T>() where T : View => View.Find<T>().gameObject.activeInHierarchy;

        [Fact]
        public void FirstStartOpensTheTutorialAndLaterStartsTheMenu()
        {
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
            Assert.Contains("levels: Level_01 1, Level_02 complete, Level_03 3", host.State());

            var content = View.Find<UIView_Main>().ScrollContent;
            host.Do("drag 240 400 0 120");
            Assert.True(content.localPosition.y > 100);
            Assert.True(Active<UIView_Main>());

            host.Do("tap Level_03");
            host.Do("wait 0.4");
            Assert.False(Active<GameScreen>());
            host.Do("wait 0.2");
            Assert.True(Active<GameScreen>());
            Assert.False(Active<UIView_Main>());
            Assert.Equal("Level_03", GameScreen.LevelName);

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
            Assert.Equal("", Output(Vibration.HapticFeedback));
            Assert.Contains("Application.OpenURL https://play.google.com/store/apps/details?id=com.fenmero.unravel", Output(() => host.Do("tap rate")));

            PlayerPrefs.File = PlayerPrefs.File;
            host = new Host();
            Assert.Contains("settings: Haptics Off", host.Do("tap settings"));
            Assert.Contains("settings: Haptics On", host.Do("tap haptics"));
            Assert.Contains("Handheld.Vibrate", Output(Vibration.HapticFeedback));
            host.Do("tap back");
            Assert.True(Active<UIView_Main>());
            Assert.False(Active<UIView_Settings>());
        }
    }
}
