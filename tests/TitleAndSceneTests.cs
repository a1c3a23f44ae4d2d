/*
 * Drives the game from the title screen into levels through the GameTest helpers: Say sends a
 * phone action by device number, State reads the JSON shared with phones, and Wait and
 * EngineHost.Frame advance engine time. The tests cover the title-to-overview flow, overlapping
 * scene loads, and A/B values fixed on the first overview.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class TitleAndSceneTests : GameTest
    {
        [Fact]
        public void TitleScreenLeavesOnlyOnTheMastersContinue()
        {
            Assert.Equal("TitleScreen", (string)State["scene"]["id"]);
            Assert.Equal(0f, Time.timeScale);
            // A single frame adds the Intro scene and sets time running again.
            EngineHost.Frame();
            Assert.Contains(Enumerable.Range(0, SceneManager.sceneCount), i => SceneManager.GetSceneAt(i).name == "Intro");
            Assert.Equal(1f, Time.timeScale);
            var intro = Find<IntroWait>();
            // The intro's director starts after a delay; by 0.6 s it and its audio are playing.
            Assert.NotEqual(PlayState.Playing, intro.playDir.state);
            Wait(0.6f);
            Assert.Equal(PlayState.Playing, intro.playDir.state);
            Assert.True(intro.audioSrc.isPlaying);

            // Only device 1 may leave the title: a continue from device 2 changes nothing a second
            // later.
            Connect("Ann", "Bo");
            Say(2, "{\"action\":\"continue\"}");
            Wait(1);
            Assert.Equal("TitleScreen", (string)State["scene"]["id"]);

            // Both objects are fetched before the continue, since GameObject.Find returns only
            // active objects and the title is deactivated during the fade.
            GameObject title = GameObject.Find("Title");
            Image white = Find<SceneController>().whiteScreenCanvas.GetComponentInChildren<Image>();
            Say(1, "{\"action\":\"continue\"}");
            Assert.Equal("Loading", (string)State["scene"]["id"]);
            Wait(1);
            Assert.True(white.canvasRenderer.GetAlpha() > 0.5f);
            Wait(0.6f);
            Assert.False(title.activeSelf);
            Wait(2);
            // Trace: half-white at 1 s, title hidden by 1.6 s, overview by 3.6 s.
            Assert.Equal("LevelOverview", Scene);
            Wait(5);
            var tanks = Find<GameLogic>().playerVehicles;
            Assert.Equal(2, tanks.Count);
            Assert.All(tanks, v => Assert.True(v.gameObject.activeInHierarchy && !v.dead));
            Assert.Equal(0, Debug.exceptionCount);
        }

        [Fact]
        public void SceneLoadsAreRefusedDroppedAndWaitForTheAd()
        {
            ToOverview("Ann");
            SceneController sc = SceneController.instance;
            Wait(2);
            // A plain request two seconds after arriving is refused and starts no load.
            sc.LoadSceneWithDelay("LevelOverview");
            Assert.False(sc.SceneIsLoading);

            int loads = 0;
            SceneManager.sceneLoaded += (s, m) => loads++;
            // The flagged request starts a load; the TitleScreen request made while it runs is
            // dropped, so only one scene loads.
            sc.LoadSceneWithDelay("LevelOverview", true, true, true);
            sc.LoadSceneWithDelay("TitleScreen");
            Assert.True(sc.SceneIsLoading);
            // Master volume drops to -80 before the scene loads; the load follows within a second
            // and volume returns to 0.
            Assert.True(EngineHost.RunUntil(() => Build.mixer.GetFloat("masterVolume", out float v) && v == -80, 3));
            Assert.Equal(0, loads);
            Assert.True(EngineHost.RunUntil(() => loads == 1, 1));
            Assert.Equal("LevelOverview", Scene);
            Build.mixer.GetFloat("masterVolume", out float after);
            Assert.Equal(0, after);
            Assert.False(Find<GameLogic>().allowInput);
            Wait(1.1f);
            Assert.True(Find<GameLogic>().allowInput);
            Assert.Equal(1, loads);
        }

        [Fact]
        public void AbTestIsSetOnceOnTheOverview()
        {
            RemoteSettings.HostSet("payWallPosition", 3);
            ToOverview("Ann");
            Assert.Equal(3, GlobalGameLogic.activePaywallVersion);
            // the screen `uid-0` lands in the same joystick group on every run
            Assert.Equal(0.5f, GlobalGameLogic.activeJoystickDistance);
            Assert.Equal(GlobalGameLogic.activeJoystickDistance.ToString(), (string)State["joystickDistance"]);
            Assert.True(GlobalGameLogic.abTestLoggingEnabled);

            // Changing the remote value and making device 1 premium before a reload leaves the
            // version at 3, so it is read only once.
            RemoteSettings.HostSet("payWallPosition", 1);
            platform.HostMakePremium(1);
            SceneController.instance.LoadSceneWithDelay("LevelOverview", false, true);
            Wait(4);
            Assert.Equal(3, GlobalGameLogic.activePaywallVersion);
            Assert.False(GlobalGameLogic.abTestLoggingEnabled);
        }
    }
}
