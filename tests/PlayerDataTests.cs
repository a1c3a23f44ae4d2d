/*
 * Checks how per-player data stored on the platform is loaded into the shared game state, repaired
 * and merged. Stored data is keyed by uid, while State is keyed by device id. SeedAnn stores Ann's
 * vehicle, coins and level times under "ann" before she connects, and Bo has nothing stored. Other
 * tests call the static merge and validation methods directly with hand-made JSON. The last test
 * holds the platform's answers back to check that missing data is asked for again.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PlayerDataTests : GameTest
    {
        /// <summary>What an earlier session of the game left on the platform for Ann.</summary>
        void SeedAnn()
        {
            // The stored vehicle has no engine or colour fields, so loading has to fill them in.
            platform.StorePersistentData("vehicleData", JObject.Parse("{\"preferredWeapon\":1,\"selectedArmor\":1,\"armorUnlocked\":[true,true,false]}"), "ann");
            platform.StorePersistentData("coins", 17, "ann");
            platform.StorePersistentData("levelData", JObject.Parse("{\"_TestLevel\":{\"completed\":true,\"bestTime\":42.5,\"coinData\":[true]}}"), "ann");
        }

        [Fact]
        public void StoredDataIsRepairedAndANewPlayerGetsAVehicle()
        {
            SeedAnn();
            // Ann connects as device 1 with stored data; Bo connects as device 2 with none.
            platform.HostConnect(1, "Ann", "ann");
            platform.HostConnect(2, "Bo", "bo");
            Wait(0.5f);

            JToken ann = State["vehicleData"]["1"], bo = State["vehicleData"]["2"];
            Assert.Equal(1, (int)ann["preferredWeapon"]);
            Assert.Equal(new[] { true, true, false }, ann["armorUnlocked"].ToObject<bool[]>());
            // The missing engine list is filled with only the first engine unlocked, while the
            // stored armor list is kept as is.
            Assert.Equal(new[] { true, false, false }, ann["engineUnlocked"].ToObject<bool[]>());
            Assert.True((bool)ann["colorUnlocked"][(int)ann["selectedColor"]]);
            // Two players are not given the same colour.
            Assert.NotEqual((int)ann["selectedColor"], (int)bo["selectedColor"]);
            Assert.Equal(17, (int)State["coins"]["1"]);
            Assert.Equal(0, (int)State["coins"]["2"]);
            Assert.Equal(42.5f, (float)State["levelData"]["1"]["_TestLevel"]["bestTime"]);

            JToken stored = null;
            platform.onPersistentDataLoaded += d => stored = d;
            // Bo's generated vehicle was written back under his uid, so asking for "bo" returns
            // the same JSON.
            platform.RequestPersistentData(new System.Collections.Generic.List<string> { "bo" });
            Wait(0.1f);
            Assert.True(JToken.DeepEquals(bo, stored["bo"]["vehicleData"]));
            Wait(1);
            // Continue from device 1 leads to the level overview, which reads the loaded
            // completions.
            Say(1, "{\"action\":\"continue\"}");
            Wait(6);
            Assert.Equal("LevelOverview", Scene);
            Assert.Equal(42.5f, LevelDataHandler.instance.completedLevels["_TestLevel"]);
            Assert.Equal("COMPLETED 1/17", Find<LevelOverview>().completionText.text);
            Assert.Equal(0, Debug.exceptionCount);
        }

        [Fact]
        public void CompletionMergeKeepsTheBestTimeAndOrsTheCoins()
        {
            // A null state is replaced by a fresh one holding device 1's level data.
            JToken gs = GameStateManager.UpdateLevelDataOnPersLoaded(null, 1, JObject.Parse("{\"L\":{\"completed\":true,\"bestTime\":42.5,\"coinData\":[true,false,false]}}"));
            // The slower 45 keeps the best time of 42.5. Coins are ORed by index and the result
            // follows the newer array's length: [T,F,F] with [F,T] gives [T,T].
            gs = GameStateManager.UpdateLevelDataOnCompletion(gs, 1, "L", JObject.Parse("{\"completed\":true,\"levelTime\":45,\"coinData\":[false,true]}"));
            Assert.Equal(42.5f, (float)gs["levelData"]["1"]["L"]["bestTime"]);
            Assert.Equal(new[] { true, true }, gs["levelData"]["1"]["L"]["coinData"].ToObject<bool[]>());

            // A faster 40.1 replaces the best time, and [T,T] with [F,F,T] gives [T,T,T].
            gs = GameStateManager.UpdateLevelDataOnCompletion(gs, 1, "L", JObject.Parse("{\"completed\":true,\"levelTime\":40.1,\"coinData\":[false,false,true]}"));
            Assert.Equal(40.1f, (float)gs["levelData"]["1"]["L"]["bestTime"]);
            Assert.Equal(new[] { true, true, true }, gs["levelData"]["1"]["L"]["coinData"].ToObject<bool[]>());

            // Device 2 has no entry for L, so its first completion takes levelTime as its best
            // time.
            gs = GameStateManager.UpdateLevelDataOnCompletion(gs, 2, "L", JObject.Parse("{\"completed\":true,\"levelTime\":50,\"coinData\":[true]}"));
            Assert.Equal(50f, (float)gs["levelData"]["2"]["L"]["bestTime"]);
            Assert.True((bool)gs["levelData"]["2"]["L"]["completed"]);
        }

        [Fact]
        public void PlayerDataGoesIntoAFreshState()
        {
            // A null state starts fresh, and a second write to the same key replaces the value.
            JToken gs = GameStateManager.UpdatePlayerData(null, 1, "nickname", "Ann");
            gs = GameStateManager.UpdatePlayerData(gs, 1, "nickname", "Bo");
            Assert.Equal("Bo", (string)gs["players"]["1"]["nickname"]);
        }

        [Fact]
        public void VehicleValidationFillsOnlyMissingFieldsWithFreeColours()
        {
            // Every field that is present is kept as given. Missing weapon levels default to 0 for
            // the cannon and -1 for the gatling, and the preferred weapon defaults to 0.
            JObject kept = AirConsoleInputAssembly.ValidateVehicleData(JObject.Parse("{\"selectedEngine\":2,\"selectedColor\":4,\"colorUnlocked\":[true],\"weaponLevels\":{\"laserLevel\":3}}"));
            Assert.Equal(2, (int)kept["selectedEngine"]);
            Assert.Equal(4, (int)kept["selectedColor"]);
            Assert.Equal(new[] { true }, kept["colorUnlocked"].ToObject<bool[]>());
            Assert.Equal(3, (int)kept["weaponLevels"]["laserLevel"]);
            Assert.Equal(0, (int)kept["weaponLevels"]["cannonLevel"]);
            Assert.Equal(-1, (int)kept["weaponLevels"]["gatlingLevel"]);
            Assert.Equal(0, (int)kept["preferredWeapon"]);

            var colours = new System.Collections.Generic.HashSet<int>();
            // Thirteen fresh vehicles each unlock exactly one colour, the selected one, and all
            // thirteen choices differ.
            for (int i = 0; i < 13; i++)
            {
                JObject fresh = AirConsoleInputAssembly.ValidateVehicleData(null);
                Assert.Equal(1, fresh["colorUnlocked"].ToObject<bool[]>().Count(b => b));
                Assert.True((bool)fresh["colorUnlocked"][(int)fresh["selectedColor"]]);
                colours.Add((int)fresh["selectedColor"]);
            }
            Assert.Equal(13, colours.Count);
        }

        [Fact]
        public void DataThatDidNotComeIsAskedForAgain()
        {
            SeedAnn();
            int answers = 0;
            platform.onPersistentDataLoaded += d => answers++;
            // While held, the platform answers requests without the stored data.
            platform.HostHoldPersistentData(true);
            platform.HostConnect(1, "Ann", "ann");
            Wait(12);
            // Ann's coins are not loaded while the data is held.
            Assert.NotEqual(17, (int?)State?["coins"]?["1"] ?? 0);
            // one request every 3 seconds, not a chain more with every empty answer
            Assert.InRange(answers, 3, 7);
            // Once released, the next retry within 3 s brings in the coins and the level times.
            platform.HostHoldPersistentData(false);
            Wait(3);
            Assert.Equal(17, (int)State["coins"]["1"]);
            Assert.Equal(42.5f, LevelDataHandler.instance.completedLevels["_TestLevel"]);
            Assert.Equal(0, Debug.exceptionCount);
        }
    }
}
