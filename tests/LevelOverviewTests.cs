/*
 * Tests the level overview hub. Pads show each level's best time and coins from saved data, and
 * the barrier and pay-wall door react to completion and premium status. Hints answer the player
 * standing in a trigger, and pads run a countdown that loads a level. Tanks are moved with
 * joystick and throttle messages through Drive, which runs the engine until a condition holds, and
 * Stop releases the throttle. SeedCompletedTestLevel writes saved level data under a UID before
 * players join, so the overview reads it on entry.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LevelOverviewTests : GameTest
    {
        /// <summary>
        /// Resolves a device to its tank through GameLogic at each call, so the lookup works after
        /// the scene reloads.
        /// </summary>
        Vehicle Tank(int device) => Find<GameLogic>().playerVehiclesByDeviceId[device];
        /// <summary>
        /// Finds the scene object by its name, so these tests depend on the pad objects keeping the
        /// names used here.
        /// </summary>
        static LevelSelectionTrigger Pad(string name) => GameObject.Find(name).GetComponent<LevelSelectionTrigger>();
        string Hint => Find<ActiveCanvas>().hintText.text;

        /// <summary>The phone steers towards the degree and holds the throttle until the tank is there.</summary>
        void Drive(int device, float degree, Func<bool> there, bool stop = true)
        {
            Say(device, "{\"action\":\"move\",\"joystick_left\":{\"position\":{\"degree\":" + degree + "}}}");
            // The short wait lets the tank turn towards the degree before the throttle is applied.
            Wait(0.3f);
            Say(device, "{\"action\":\"accelerate\"}");
            // The test fails if RunUntil returns false, meaning there never became true within the
            // limit of 10 passed to it.
            Assert.True(EngineHost.RunUntil(there, 10));
            // With stop set to false the throttle stays held, so the caller can carry the tank on
            // through a trigger.
            if (stop) Stop(device);
        }

        void Stop(int device)
        {
            Say(device, "{\"action\":\"accelerate-up\"}");
            Wait(0.5f);
        }

        /// <summary>
        /// Saves one completed _TestLevel entry whose coinData holds a single true; bestTime is
        /// inserted as the float's text.
        /// </summary>
        void SeedCompletedTestLevel(string uid, float bestTime) =>
            platform.StorePersistentData("levelData", JObject.Parse("{\"_TestLevel\":{\"completed\":true,\"bestTime\":" + bestTime + ",\"coinData\":[true]}}"), uid);

        [Fact]
        public void PlayersSeeTheirProgressAndDriveIntoALevel()
        {
            // Ann's 42.5 beats Bo's 50, and the pad shows the best time as 00:42:50. That is 0
            // minutes, 42 seconds and 50 hundredths.
            SeedCompletedTestLevel("uid-1", 42.5f);
            SeedCompletedTestLevel("uid-2", 50);
            // The pay wall is placed at position index 2, so the door must sit on that marker.
            RemoteSettings.HostSet("payWallPosition", 2);
            ToOverview("Ann", "Bo");
            LevelSelectionTrigger pad = Pad("LevelPad_TestLevel");
            Assert.Equal("_TestLevel", pad.levelNameTM.text);
            Assert.Equal("00:42:50", pad.timeTM.text);
            Assert.Equal("1/1", pad.coinsTM.text);
            Assert.True(Find<Int_LevelBarrier>().GetComponentInChildren<Animator>().GetBool("Open"));
            // Both players completed the same level, yet it counts once: 1 of 17.
            Assert.Equal("COMPLETED 1/17", Find<LevelOverview>().completionText.text);

            PayWall wall = Find<PayWall>();
            Assert.Equal(wall.positions[2].position, wall.doorTransform.position);
            // Driving left into the premium trigger marks Ann as inside in the state and shows the
            // premium hint. The door stays shut because Ann is not premium. Driving back right
            // clears the flag.
            Drive(1, 180, () => Tank(1).transform.position.x < 57);
            Assert.Equal("true", (string)State["playersInPremiumTrigger"]["1"]);
            Assert.Equal("Get AirConsole Hero to unlock more levels!", Hint);
            Assert.False(wall.doorTransform.GetComponent<Animator>().GetBool("Open"));
            Drive(1, 0, () => Tank(1).transform.position.x > 78);
            Assert.Equal("false", (string)State["playersInPremiumTrigger"]["1"]);

            // Ann stops on the pad. Bo drives on with the throttle held, which starts the
            // countdown at 3 and then takes him off again. That must blank the countdown and start
            // no load.
            Drive(1, -90, () => pad.playersIn.Count == 1);
            Drive(2, -90, () => pad.playersIn.Count == 2, false);
            Assert.Equal("3", pad.countdownTM.text);
            Assert.True(EngineHost.RunUntil(() => pad.playersIn.Count == 1, 2));
            Stop(2);
            Assert.Equal("", pad.countdownTM.text);
            Wait(2);
            Assert.Equal("LevelOverview", Scene);
            Assert.False(SceneController.instance.SceneIsLoading);

            // Bo returns. Once the countdown reaches 2, he is taken off and put back on the pad
            // directly.
            Drive(2, 90, () => pad.playersIn.Count == 2);
            // out and back in within one step: the countdown starts over and runs once
            Assert.True(EngineHost.RunUntil(() => pad.countdownTM.text == "2", 1));
            pad.PlayerLeaves(Tank(2));
            Wait(0.2f);
            pad.PlayerEntersTrigger(Tank(2));
            // Re-entry restarts the count at 3. After 1.5 more, no load has started, so the old
            // countdown did not go on; the new one then loads the level.
            Assert.Equal("3", pad.countdownTM.text);
            Wait(1.5f);
            Assert.False(SceneController.instance.SceneIsLoading);
            Assert.True(EngineHost.RunUntil(() => SceneController.instance.SceneIsLoading, 3));
            // While the level loads, the masterVolume mixer parameter goes down to -80.
            Assert.True(EngineHost.RunUntil(() => Build.mixer.GetFloat("masterVolume", out float v) && v == -80, 3));
            Assert.True(EngineHost.RunUntil(() => Scene == "_TestLevel", 2));
            // The test level is recorded as the latest level index 0.
            Assert.Equal(0, GlobalGameLogic.latestLevelIndexLoaded);
            Assert.Equal(0, Debug.exceptionCount);
        }

        /// <summary>
        /// With eight phones, 7 and 8 are spares. Spare 8 leaving only shortens the queue, and
        /// player 6 leaving lets spare 7 take a tank.
        /// </summary>
        [Fact]
        public void OnlyAPlayerLeavingLetsASpareIn()
        {
            ToOverview("Ann", "Bo", "Cy", "Di", "Ed", "Fay", "Gus", "Hal");
            GameLogic gl = Find<GameLogic>();
            platform.HostDisconnect(8);
            Wait(2);
            Assert.Equal(6, gl.playerVehicles.Count);
            Assert.Equal(new[] { 7 }, GlobalGameLogic.spareDevices);
            platform.HostDisconnect(6);
            Wait(2);
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 7 }, gl.playerVehiclesByDeviceId.Keys.OrderBy(d => d));
            Assert.Empty(GlobalGameLogic.spareDevices);
            Assert.Equal(0, Debug.exceptionCount);
        }

        /// <summary>
        /// One player at the sign gets the garage hint at full opacity, and on the arena pad gets
        /// the two-player hint with no load. At the garage entrance the hint hides and the door
        /// opens. Driving in starts loading, closes the door and records garageReturnIndex as the
        /// latest level index.
        /// </summary>
        [Fact]
        public void HintSignArenaPadAndGarageAnswerOnePlayer()
        {
            ToOverview("Ann");
            HintSign sign = Find<HintSign>();
            Drive(1, 135, () => sign.playersInInfoTrigger.Count == 1);
            Assert.Equal("Visit the garage to unlock, equip and upgrade weapons", Hint);
            Assert.Equal(1f, Find<ActiveCanvas>().hintText.color.a);

            LevelSelectionTrigger arena = Pad("ArenaPad");
            Drive(1, 45, () => arena.playersIn.Count == 1);
            Assert.Equal("At least two players needed for PvP Arena", Hint);
            Wait(2);
            Assert.False(SceneController.instance.SceneIsLoading);

            VehicleAssemblyEntrance garage = Find<VehicleAssemblyEntrance>();
            Drive(1, -45, () => garage.playersIn.Count == 1);
            Assert.Equal(0f, Find<ActiveCanvas>().hintText.color.a);
            Assert.True(garage.GetComponent<Animator>().GetBool("Open"));
            Assert.Equal(0, Debug.exceptionCount);
            Drive(1, 0, () => SceneController.instance.SceneIsLoading);
            Assert.False(garage.GetComponent<Animator>().GetBool("Open"));
            Assert.Equal("Loading", (string)State["scene"]["id"]);
            Assert.Equal(OverviewHub.garageReturnIndex, GlobalGameLogic.latestLevelIndexLoaded);
        }

        /// <summary>
        /// Without a saved completion the barrier is shut and the pad shows placeholders. When Bo
        /// joins with a completion at 75.345, the barrier opens and the time reads 01:15:34, that
        /// is 1 minute, 15 seconds and 34 hundredths.
        /// </summary>
        [Fact]
        public void BarrierStaysShutUntilItsLevelIsCompleted()
        {
            ToOverview("Ann");
            LevelSelectionTrigger pad = Pad("LevelPad_TestLevel");
            Animator barrier = Find<Int_LevelBarrier>().GetComponentInChildren<Animator>();
            Assert.False(barrier.GetBool("Open"));
            Assert.Equal("--:--:--", pad.timeTM.text);
            Assert.Equal("0/1", pad.coinsTM.text);
            Assert.Equal("COMPLETED 0/17", Find<LevelOverview>().completionText.text);

            SeedCompletedTestLevel("uid-2", 75.345f);
            platform.HostConnect(2, "Bo");
            Wait(1);
            Assert.True(barrier.GetBool("Open"));
            Assert.Equal("01:15:34", pad.timeTM.text);
            Assert.Equal("0/1", pad.coinsTM.text);
            Assert.Equal("COMPLETED 1/17", Find<LevelOverview>().completionText.text);
            Assert.Equal(0, Debug.exceptionCount);
        }

        /// <summary>
        /// With Ann premium and the wall at position 4, the door opens as she approaches and closes
        /// when she drives away. No premium-trigger state is written and no hint appears.
        /// </summary>
        [Fact]
        public void PaywallDoorOpensOnlyForAHero()
        {
            RemoteSettings.HostSet("payWallPosition", 4);
            ToOverview("Ann");
            platform.HostMakePremium(1);
            PayWall wall = Find<PayWall>();
            Animator door = wall.doorTransform.GetComponent<Animator>();
            Assert.Equal(wall.positions[4].position, wall.doorTransform.position);
            Assert.True(Pad("LevelPad_TestLevel").levelIsPremiumExclusive);

            Drive(1, 224, () => door.GetBool("Open"));
            Assert.Null(State["playersInPremiumTrigger"]);
            Assert.Equal(0f, Find<ActiveCanvas>().hintText.color.a);
            Drive(1, 0, () => !door.GetBool("Open"));
            Assert.Equal(0, Debug.exceptionCount);
        }
    }
}
