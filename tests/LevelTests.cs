/*
 * Plays the test level end to end. ToLevel loads it from the overview and waits until input is
 * allowed, DriveToExit holds the throttle until a tank passes the exit, and Stored reads the saved
 * data for one UID. The tests cover coin pickup, firing, pause and resume, players leaving and
 * rejoining mid-level, and saved best times. They also cover the results screen with its coin
 * totals and master-only continue, game over, the player-left text and how often health is sent to
 * the phones.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LevelTests : GameTest
    {
        /// <summary>
        /// Joystick at -90 degrees, the heading used both to reach the level's coin and to drive to
        /// the exit.
        /// </summary>
        const string move = "{\"action\":\"move\",\"joystick_left\":{\"position\":{\"degree\":-90}}}";

        /// <summary>From the overview into `_TestLevel` (what a pad's countdown calls) until every tank has dropped in.</summary>
        GameLogic ToLevel(params string[] names)
        {
            ToOverview(names);
            LevelOverview lo = Find<LevelOverview>();
            // Calls the overview's trigger directly, which skips the pad countdown.
            lo.TriggerEntered("_TestLevel");
            // Allows up to 15 for the load and the drop-in; the helper returns only once
            // allowInput is true in the new scene.
            Assert.True(EngineHost.RunUntil(() => Scene == "_TestLevel" && Find<GameLogic>().allowInput, 15));
            return Find<GameLogic>();
        }

        /// <summary>Drives straight ahead until the tank reaches the exit pad, then lets go.</summary>
        void DriveToExit(GameLogic gl, int device)
        {
            Say(device, move);
            Say(device, "{\"action\":\"accelerate\"}");
            // Passing z 33 counts as reaching the exit; the test fails if that does not happen
            // within 8.
            Assert.True(EngineHost.RunUntil(() => gl.playerVehiclesByDeviceId[device].transform.position.z > 33, 8));
            Say(device, "{\"action\":\"accelerate-up\"}");
        }

        /// <summary>
        /// Returns the saved object for one UID from the answer the platform delivers within a
        /// tenth of a second.
        /// </summary>
        JObject Stored(string uid)
        {
            JToken answer = null;
            platform.onPersistentDataLoaded += d => answer = d;
            platform.RequestPersistentData(new System.Collections.Generic.List<string> { uid });
            Wait(0.1f);
            return (JObject)answer[uid];
        }

        [Fact]
        public void PlayersDropInCollectPauseLeaveAndReachTheExit()
        {
            GameLogic gl = ToLevel("Ann", "Bo", "Cy");
            Assert.Equal(3, gl.playerVehicles.Count);
            Assert.All(gl.playerVehicles, v => Assert.True(v.gameObject.activeInHierarchy && !v.dead));
            Assert.Equal("Ingame", (string)State["scene"]["id"]);
            // The timer text must change within half a second, which shows the level clock is
            // running.
            string timer = gl.activeCanvas.timer.text;
            Wait(0.5f);
            Assert.NotEqual(timer, gl.activeCanvas.timer.text);
            Assert.Equal("0/1", gl.activeCanvas.coinCount.text);

            Say(1, move);
            Say(1, "{\"action\":\"accelerate\"}");
            // Driving ahead from the start collects the level's only coin.
            Assert.True(EngineHost.RunUntil(() => gl.activeCanvas.coinCount.text == "1/1", 3));
            A_Weapon gun = gl.playerVehiclesByDeviceId[3].weapon;
            Say(3, "{\"action\":\"fire\"}");
            // Firing spawns an active missile on Cy's weapon straight away.
            Assert.True(gun.newMissileInstance != null && gun.newMissileInstance.gameObject.activeInHierarchy);
            Say(3, "{\"action\":\"fire-up\"}");
            // Pause stops time and clears Ann's throttle, and another player can resume.
            Say(1, "{\"action\":\"pause\"}");
            Assert.Equal(0, Time.timeScale);
            Assert.Equal("Pause", (string)State["scene"]["id"]);
            Assert.False(gl.playerVehicles[0].driver.accelerating);
            Say(2, "{\"action\":\"resume\"}");
            Assert.Equal(1, Time.timeScale);
            Assert.Equal("Ingame", (string)State["scene"]["id"]);

            // Frame lets the disconnect be handled. Time stops and the player-left text names Bo,
            // and his reconnect resumes play.
            platform.HostDisconnect(2); EngineHost.Frame();
            Assert.Equal(0, Time.timeScale);
            Assert.Equal("PlayerLeft", (string)State["scene"]["id"]);
            Assert.StartsWith("Bo has left the game.", gl.activeCanvas.playerLeftText.text);
            platform.HostConnect(2, "Bo"); EngineHost.Frame();
            Assert.Equal(1, Time.timeScale);
            Assert.False(gl.activeCanvas.playerLeftText.enabled);

            // Continue-without drops Cy's tank. When he reconnects he is only marked as late and
            // gets no tank.
            platform.HostDisconnect(3); EngineHost.Frame();
            Say(1, "{\"action\":\"continue-without\"}");
            Assert.Equal(1, Time.timeScale);
            Assert.Equal(new[] { 1, 2 }, gl.playerVehicles.Select(v => v.deviceId));
            platform.HostConnect(3, "Cy"); EngineHost.Frame();
            Assert.Equal("true", (string)State["latePlayers"]["3"]);
            Assert.Equal(2, gl.playerVehicles.Count);

            // The level ends only when the last remaining tank reaches the exit: input stays on
            // after Ann and turns off after Bo.
            DriveToExit(gl, 1);
            Assert.True(gl.allowInput);
            DriveToExit(gl, 2);
            Assert.False(gl.allowInput);
            Assert.Contains(gl.music.stingerSource.played, c => gl.music.victoryStingers.Contains(c));
            // The run time must lie between 5 and 20 and be stored as each finisher's best time,
            // both in the state and in storage. Cy, who left, gets no entry.
            float time = GlobalGameLogic.instance.latestLevelTime;
            Assert.InRange(time, 5, 20);
            foreach (int device in new[] { 1, 2 })
            {
                JToken data = State["levelData"][device.ToString()]["_TestLevel"];
                Assert.True((bool)data["completed"]);
                Assert.Equal(time, (float)data["bestTime"]);
                Assert.Equal(new[] { true }, data["coinData"].ToObject<bool[]>());
                Assert.Equal(time, (float)Stored("uid-" + device)["levelData"]["_TestLevel"]["bestTime"]);
            }
            Assert.Null(State["levelData"]["3"]?["_TestLevel"]);
            Assert.Equal(time, LevelDataHandler.instance.completedLevels["_TestLevel"]);

            Assert.True(EngineHost.RunUntil(() => Scene == "LevelEvaluation", 6));
            EndController end = Find<EndController>();
            Assert.Equal("_TestLevel", end.levelNameText.text);
            // After the results load, the first two coin entries are shown and the third is not,
            // matching the two finishers.
            Assert.Equal(new[] { true, true, false }, end.coinInfoUIs.Take(3).Select(c => c.gameObject.activeSelf));
            Wait(2);
            Say(1, "{\"action\":\"continue\"}");
            Assert.True(EngineHost.RunUntil(() => Scene == "LevelOverview", 3));
            // The pad writes minutes, seconds and hundredths with two digits each; 75.346, for
            // example, gives 01:15:34.
            var best = System.TimeSpan.FromSeconds(time);
            LevelSelectionTrigger pad = Object.FindObjectsOfType<LevelSelectionTrigger>().Single(p => p.levelName == "_TestLevel");
            Assert.Equal(string.Format("{0:00}:{1:00}:{2:00}", best.Minutes, best.Seconds, best.Milliseconds / 10), pad.timeTM.text);
            Assert.Equal(0, Debug.exceptionCount);
        }

        /// <summary>
        /// Sets the latest run directly and loads the results scene. 75.346 shows as 01:15:34, and
        /// the one coin picked up is added to each total: Ann has 5 + 1 = 6, and Bo, unseeded, has
        /// 1. Both totals are saved.
        /// </summary>
        [Fact]
        public void ResultsShowTheRunAndAddItsCoinsAndOnlyTheMasterContinues()
        {
            platform.StorePersistentData("coins", 5, "uid-1");
            ToOverview("Ann", "Bo");
            GlobalGameLogic.instance.latestLevelTime = 75.346f;
            GlobalGameLogic.instance.latestLevelName = "_TestLevel";
            GlobalGameLogic.instance.coinsPickedUpInLatestLevel = 1;
            SceneController.instance.LoadSceneWithDelay("LevelEvaluation");
            Assert.True(EngineHost.RunUntil(() => Scene == "LevelEvaluation", 3));

            EndController end = Find<EndController>();
            Assert.Equal("EndScreen", (string)State["scene"]["id"]);
            Assert.Equal("01:15:34", end.timeText.text);
            Assert.Equal("_TestLevel", end.levelNameText.text);
            Assert.Equal("1", end.coinsText.text);
            // With two players, the text at index 1 of masterUIsPerPlayerCount is the one used,
            // and it waits for the first player, Ann.
            Assert.Same(end.masterUIsPerPlayerCount[1], end.masterContinueText);
            Assert.Equal("Waiting for Ann to continue", end.masterContinueText.text);
            Assert.Equal(new[] { "Ann 6", "Bo 1" }, end.coinInfoUIs.Take(2).Select(c => c.playerName.text + " " + c.coinCount.text));
            Assert.Equal(6, (int)State["coins"]["1"]);
            Assert.Equal(6, (int)Stored("uid-1")["coins"]);
            Assert.Equal(1, (int)Stored("uid-2")["coins"]);

            // Bo's continue is ignored and the scene is unchanged three seconds later; only Ann's
            // continue returns to the overview.
            Wait(2);
            Say(2, "{\"action\":\"continue\"}");
            Wait(3);
            Assert.Equal("LevelEvaluation", Scene);
            Say(1, "{\"action\":\"continue\"}");
            Assert.True(EngineHost.RunUntil(() => Scene == "LevelOverview", 3));
            Assert.Equal(0, Debug.exceptionCount);
        }

        /// <summary>
        /// With one player the hint reads "You died." and restart reloads the level. With two it
        /// reads "You all died." and the overview is loaded instead. Both cases wait for a new
        /// GameLogic with every player alive, input allowed and time running again.
        /// </summary>
        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void AllTanksDestroyedIsGameOverThenRestartOrOverview(int players)
        {
            GameLogic gl = ToLevel(new[] { "Ann", "Bo" }.Take(players).ToArray());
            for (int d = 1; d <= players; d++) Say(d, "{\"action\":\"self-destruct\"}");
            Assert.True(gl.playerVehicles.All(v => v.dead));
            // Game over is checked only after 2.1, once it has had time to appear; time is then
            // stopped.
            Wait(2.1f);
            Assert.True(gl.activeCanvas.gameOverCanvas.enabled);
            Assert.StartsWith(players == 1 ? "You died." : "You all died.", gl.activeCanvas.gameOverHintText.text);
            Assert.Equal("GameOver", (string)State["scene"]["id"]);
            Assert.Equal(0, Time.timeScale);

            Say(1, players == 1 ? "{\"action\":\"restart\"}" : "{\"action\":\"return-to-overview\"}");
            string next = players == 1 ? "_TestLevel" : "LevelOverview";
            Assert.True(EngineHost.RunUntil(() => Find<GameLogic>() != gl && Scene == next, 6));
            Assert.True(EngineHost.RunUntil(() => Find<GameLogic>().notDeadPlayers.Count == players && Find<GameLogic>().allowInput, 10));
            Assert.Equal(1, Time.timeScale);
            Assert.Equal(0, Debug.exceptionCount);
        }

        /// <summary>
        /// Both players saved the coin before with a best time of 1.5. The coin starts hidden and
        /// is counted as 1/1, no coin is picked up, and the slower new run keeps 1.5 as the best
        /// time.
        /// </summary>
        [Fact]
        public void CoinsFoundByAllStayHiddenAndTheBestTimeIsKept()
        {
            var old = JObject.Parse("{\"_TestLevel\":{\"completed\":true,\"bestTime\":1.5,\"coinData\":[true]}}");
            platform.StorePersistentData("levelData", old, "uid-1");
            platform.StorePersistentData("levelData", old, "uid-2");
            GameLogic gl = ToLevel("Ann", "Bo");
            Assert.False(gl.lb.allCoinsInLevel[0].gameObject.activeSelf);
            Assert.Equal("1/1", gl.activeCanvas.coinCount.text);

            DriveToExit(gl, 1);
            DriveToExit(gl, 2);
            Assert.Equal(0, GlobalGameLogic.instance.coinsPickedUpInLatestLevel);
            JToken data = Stored("uid-1")["levelData"]["_TestLevel"];
            Assert.Equal(1.5f, (float)data["bestTime"]);
            Assert.Equal(new[] { true }, data["coinData"].ToObject<bool[]>());
            Assert.Equal(0, Debug.exceptionCount);
        }

        /// <summary>
        /// All absent players are named, joined with commas and "and". When Cy returns the list
        /// shrinks, and time stays stopped while others are still away.
        /// </summary>
        [Fact]
        public void PlayerLeftTextNamesEveryoneAwaited()
        {
            GameLogic gl = ToLevel("Ann", "Bo", "Cy", "Di");
            for (int d = 2; d <= 4; d++) { platform.HostDisconnect(d); EngineHost.Frame(); }
            Assert.StartsWith("Bo, Cy and Di have left the game.", gl.activeCanvas.playerLeftText.text);
            platform.HostConnect(3, "Cy"); EngineHost.Frame();
            Assert.Equal(0, Time.timeScale);
            Assert.StartsWith("Bo and Di have left the game.", gl.activeCanvas.playerLeftText.text);
            Assert.Equal(0, Debug.exceptionCount);
        }

        /// <summary>
        /// Health goes to the phones as hp/fullHP. A first hit is sent on the next frame. A second
        /// hit inside the interval is held back: it is unchanged at 1.2 and sent by 1.6, which is
        /// never faster than every 1.5.
        /// </summary>
        [Fact]
        public void HealthGoesToThePhonesAtMostEvery1Point5Seconds()
        {
            GameLogic gl = ToLevel("Ann");
            Vehicle tank = gl.playerVehicles[0];
            Wait(2);
            Assert.Equal(1f, (float)State["playerhealth"]["1"]);
            tank.GetHit(10, causeOfDamage.DEBUG, Vector3.zero);
            EngineHost.Frame();
            float first = (float)State["playerhealth"]["1"];
            Assert.Equal(tank.hp / tank.fullHP, first, 4);
            tank.GetHit(10, causeOfDamage.DEBUG, Vector3.zero);
            Wait(1.2f);
            Assert.Equal(first, (float)State["playerhealth"]["1"]);
            Wait(0.4f);
            Assert.Equal(tank.hp / tank.fullHP, (float)State["playerhealth"]["1"], 4);
            Assert.True(tank.hp / tank.fullHP < first);
            Assert.Equal(0, Debug.exceptionCount);
        }
    }
}
