/*
 * Drives the garage scene with phone messages and checks that tank models, stat bars, coins, ready
 * states and saved data follow. Each test seeds persistent data on the platform and enters the
 * garage through ToGarage. It then sends JSON messages with Say and reads the results back through
 * the small helpers. Tank and Box map a device to its configuration and UI box through the
 * controller's slot map, Data and Coins read the game state, and Stored asks the platform for
 * saved data. Spare players beyond the six slots are driven with the platform's host connect and
 * disconnect calls.
 */
using System.Linq;
using NDream.AirConsole;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class GarageTests : GameTest
    {
        /// <summary>
        /// Looked up afresh on each use, so every helper reaches the controller of the scene that
        /// is loaded at that moment.
        /// </summary>
        VehicleAssemblyController Va => Find<VehicleAssemblyController>();
        VehicleConfiguration Tank(int device) => Va.GetVehicleConfigForDeviceId(device);
        /// <summary>
        /// A device's UI box is found in two steps: positionIndexByDeviceId gives the device's
        /// slot, and that slot indexes assemblyUIBoxes.
        /// </summary>
        AssemblyUIBox Box(int device) => Va.assemblyUIBoxes[Va.positionIndexByDeviceId[device]];
        /// <summary>
        /// Reads the vehicle data held in the game state for the device; the assertions compare
        /// this data with what is saved later.
        /// </summary>
        JToken Data(int device) => GameStateManager.GetVehicleData(State, device);
        int Coins(int device) => GameStateManager.GetCoinCount(State, device);

        /// <summary>Through the overview's garage pad entry, as the pad calls it.</summary>
        void ToGarage(params string[] names)
        {
            ToOverview(names);
            // Calls the overview's trigger directly instead of driving a tank onto the garage pad.
            Find<LevelOverview>().TriggerEntered("VehicleAssembly", 18);
            // The wait gives the scene change time to finish before any helper looks up the
            // controller.
            Wait(4);
        }

        /// <summary>
        /// Asks the platform for the saved data of the given devices' UIDs and keeps whatever the
        /// load event delivers within a tenth of a second. The handler is removed afterwards so a
        /// later request cannot overwrite got. Returns null if nothing arrived in time.
        /// </summary>
        JToken Stored(params int[] devices)
        {
            JToken got = null;
            OnPersistentDataLoaded h = d => got = d;
            platform.onPersistentDataLoaded += h;
            platform.RequestPersistentData(devices.Select(d => platform.GetUID(d)).ToList());
            Wait(0.1f);
            platform.onPersistentDataLoaded -= h;
            return got;
        }

        /// <summary>
        /// Builds a preview-upgrade message from a clone of the vehicle data with one weapon level
        /// set, plus the cost. Because the clone is edited, the token passed in is left unchanged.
        /// Example: Preview(data, "cannonLevel", 1, 12) gives
        /// {"preview-upgrade":{"previewData":{...,"weaponLevels":{..."cannonLevel":1...}},"cost":12}}.
        /// </summary>
        static string Preview(JToken data, string level, int value, int cost)
        {
            JToken p = data.DeepClone();
            p["weaponLevels"][level] = value;
            // Serialised without indentation so the message is one compact JSON string.
            return "{\"preview-upgrade\":{\"previewData\":" + p.ToString(Newtonsoft.Json.Formatting.None) + ",\"cost\":" + cost + "}}";
        }

        /// <summary>
        /// Seven players join but only six get tanks, so Gus waits as a spare. Ann and Bo change
        /// parts, Cy buys an upgrade, Di reverts, Fay leaves, Gus fills her slot, and everyone
        /// readies up. The overview then checks the saved data and the tanks built from it.
        /// </summary>
        [Fact]
        public void PlayersChangeAndBuyTheirTanksThenLeaveReady()
        {
            // Seeds 30 coins for devices 1 to 3 only, before they connect, so the garage loads
            // them with that balance.
            for (int d = 1; d <= 3; d++) platform.StorePersistentData("coins", 30, platform.GetUID(d));
            ToGarage("Ann", "Bo", "Cy", "Di", "Ed", "Fay", "Gus");
            Assert.Equal("VehicleAssembly", Scene);
            Assert.Equal("Assembly", (string)State["scene"]["id"]);
            // Six of the seven phones get a vehicle configuration; device 7 is listed in
            // spareDevices instead.
            Assert.Equal(6, Va.vehicleConfigs.Count(c => c != null));
            Assert.All(Va.assemblyUIBoxes, b => Assert.True(b.gameObject.activeSelf));
            Assert.All(Va.spawnTransforms, s => Assert.True(s.parent.GetComponent<Rotate>().enabled));
            Assert.True(Va.bgLinesTop.enabled && Va.bgLinesBottom.enabled);
            Assert.Contains(7, GlobalGameLogic.spareDevices);
            // The last host message to Cy must already carry the seeded balance.
            Assert.Equal(30, (int)platform.HostMessagesTo(3).Last()["coins"]);

            // Ann cycles the weapons past the end; the model follows.
            Say(1, "{\"action\":\"weapon-right\"}");
            Say(1, "{\"action\":\"weapon-right\"}");
            Say(1, "{\"action\":\"weapon-right\"}");
            // Three weapon-right steps from index 0 reach 3, which shows the laser model. The
            // fourth step wraps back to 0 and the cannon model shows again.
            Assert.Equal(3, (int)Data(1)["preferredWeapon"]);
            Assert.True(Tank(1).laserModels[0].activeSelf);
            Say(1, "{\"action\":\"weapon-right\"}");
            Assert.Equal(0, (int)Data(1)["preferredWeapon"]);
            Assert.True(Tank(1).cannonModels[0].activeSelf && !Tank(1).laserModels[0].activeSelf);

            // Bo changes skin, armour and engine: model, colour and stat bars follow.
            int skin = ((int)Data(2)["selectedColor"] + 1) % 13;
            Say(2, "{\"action\":\"skin-right\"}");
            Say(2, "{\"action\":\"armor-right\"}");
            Say(2, "{\"action\":\"engine-right\"}");
            Assert.Equal(skin, (int)Data(2)["selectedColor"]);
            Assert.True(Tank(2).tankArmorModels[1].activeSelf && Tank(2).tankEngineModels[1].activeSelf);
            // The armour model's shared material must be the very material at the new skin index,
            // and the box background must be the matching sprite.
            Assert.Same(Tank(2).tankMaterials[skin], Tank(2).tankArmorModels[1].GetComponent<Renderer>().sharedMaterial);
            Assert.Same(Box(2).colorSprites[skin], Box(2).backgroundImage.sprite);
            // Moving armour from index 0 to 1 is expected to fill the HP bar to 130 of 160. The
            // same 130 is checked later as Bo's fullHP in the overview.
            Assert.Equal(130f / 160, Box(2).hpImage.fillAmount, 3);
            Assert.Contains(Find<SFXController>().changeEngine, Tank(2).GetComponent<AudioSource>().played);

            // Cy previews an upgrade, cancels, previews again and buys it.
            string cannon1 = Preview(Data(3), "cannonLevel", 1, 12);
            Say(3, cannon1);
            Assert.True(Tank(3).cannonModels[1].activeSelf);
            // The preview raises the firepower bar to 15/35 and cancel brings it back to 12/35, so
            // the bar follows the previewed data as well as the bought state.
            Assert.Equal(15f / 35, Box(3).firepowerImage.fillAmount, 3);
            Say(3, "{\"cancel-upgrade\":true}");
            Assert.True(Tank(3).cannonModels[0].activeSelf && !Tank(3).cannonModels[1].activeSelf);
            Assert.Equal(12f / 35, Box(3).firepowerImage.fillAmount, 3);
            // The upgrade is confirmed only after a fresh preview, since the earlier one was
            // cancelled.
            Say(3, cannon1);
            Say(3, "{\"upgrade\":true}");
            Assert.Equal(18, Coins(3));
            Assert.Equal(1, (int)Data(3)["weaponLevels"]["cannonLevel"]);
            Assert.True(Tank(3).cannonModels[1].activeSelf);

            // Di changes the armour and reverts.
            JToken di = Data(4).DeepClone();
            Say(4, "{\"action\":\"armor-right\"}");
            Say(4, "{\"revert\":true}");
            Assert.True(JToken.DeepEquals(di, Data(4)));
            Assert.True(Tank(4).tankArmorModels[0].activeSelf);

            // Fay leaves: the spare Gus takes her slot with his own tank.
            int slot = Va.positionIndexByDeviceId[6];
            platform.HostDisconnect(6);
            Wait(0.5f);
            Assert.Equal(slot, Va.positionIndexByDeviceId[7]);
            Assert.Empty(GlobalGameLogic.spareDevices);
            // Gus is no longer marked as a spare; the state holds the flag as the string "false".
            Assert.Equal("false", (string)State["sparePlayers"]["7"]);
            Assert.True(Va.assemblyUIBoxes[slot].gameObject.activeSelf);
            // The background sprite's index among colorSprites must equal Gus's own selectedColor.
            // This shows the slot was redrawn for his tank rather than keeping Fay's look.
            Assert.Equal((int)Data(7)["selectedColor"], Va.assemblyUIBoxes[slot].colorSprites.ToList().IndexOf(Va.assemblyUIBoxes[slot].backgroundImage.sprite));
            Assert.True(platform.HostMessagesTo(7).Last()["vehicleData"] != null);

            // Everyone is done; Ann toggles twice on the way.
            Say(1, "{\"action\":\"done\"}");
            Wait(0.5f);
            // Ann's first done shows her ready box fully opaque. The second done toggles her back
            // to not ready, records False in the state and hides the box.
            Assert.Equal(1f, Box(1).readyBox.canvasRenderer.GetAlpha(), 2);
            Say(1, "{\"action\":\"done\"}");
            Wait(0.5f);
            Assert.Equal("False", (string)State["scene"]["donePlayers"]["1"]);
            Assert.Equal(0f, Box(1).readyBox.canvasRenderer.GetAlpha(), 2);
            // Five of the six players are done, so the scene must not move while Gus is still
            // pending.
            foreach (int d in new[] { 1, 2, 3, 4, 5 }) Say(d, "{\"action\":\"done\"}");
            Assert.Equal("VehicleAssembly", Scene);
            Say(7, "{\"action\":\"done\"}");
            // Once Gus is done, five seconds is enough time for the change back to the overview.
            Wait(5);
            Assert.Equal("LevelOverview", Scene);

            // After leaving, the saved data holds Bo's armour, Cy's reduced coins and cannon
            // level, and Di's data equal to the snapshot taken before her change.
            JToken stored = Stored(2, 3, 4);
            Assert.Equal(1, (int)stored[platform.GetUID(2)]["vehicleData"]["selectedArmor"]);
            Assert.Equal(18, (int)stored[platform.GetUID(3)]["coins"]);
            Assert.Equal(1, (int)stored[platform.GetUID(3)]["vehicleData"]["weaponLevels"]["cannonLevel"]);
            Assert.True(JToken.DeepEquals(di, stored[platform.GetUID(4)]["vehicleData"]));
            // The overview's vehicles are built from the garage choices: Bo's 130 HP and skin, and
            // Cy's level-1 weapon.
            Vehicle bo = Find<GameLogic>().playerVehiclesByDeviceId[2];
            Assert.Equal(130, bo.fullHP);
            Assert.Equal(skin, bo.playerColorIndex);
            Assert.Equal(1, Find<GameLogic>().playerVehiclesByDeviceId[3].weapon.weaponLevel);
            // Each test ends by checking that no exception was logged during the run.
            Assert.Equal(0, Debug.exceptionCount);
        }

        /// <summary>
        /// Every part wraps in both directions. One left step from the start gives weapon 3, armour
        /// 2, engine 2 and skin 12. One right step on armour, engine and skin brings each back to
        /// 0, with the models and bars following.
        /// </summary>
        [Fact]
        public void EveryPartWrapsBothWays()
        {
            // Only selectedColor is seeded, so the skin starts at a known 0 and the left step must
            // wrap it to 12.
            platform.StorePersistentData("vehicleData", new JObject { { "selectedColor", 0 } }, platform.GetUID(1));
            ToGarage("Ann");
            Say(1, "{\"action\":\"weapon-left\"}");
            Say(1, "{\"action\":\"armor-left\"}");
            Say(1, "{\"action\":\"engine-left\"}");
            Say(1, "{\"action\":\"skin-left\"}");
            JToken d = Data(1);
            Assert.Equal(new[] { 3, 2, 2, 12 }, new[] { (int)d["preferredWeapon"], (int)d["selectedArmor"], (int)d["selectedEngine"], (int)d["selectedColor"] });
            Assert.True(Tank(1).laserModels[0].activeSelf && Tank(1).tankArmorModels[2].activeSelf && Tank(1).tankEngineModels[2].activeSelf);
            // With the last armour the HP bar is completely full.
            Assert.Equal(1f, Box(1).hpImage.fillAmount);
            Assert.Equal(0.94f, Box(1).speedImage.fillAmount, 3);
            // The skin is checked on the base model's material here, where the other test checked
            // the armour model.
            Assert.Same(Tank(1).tankMaterials[12], Tank(1).baseTankModel.GetComponent<Renderer>().sharedMaterial);

            // The weapon stays at 3. Only armour, engine and skin are stepped right, each wrapping
            // from its last index to 0.
            Say(1, "{\"action\":\"armor-right\"}");
            Say(1, "{\"action\":\"engine-right\"}");
            Say(1, "{\"action\":\"skin-right\"}");
            d = Data(1);
            Assert.Equal(new[] { 0, 0, 0 }, new[] { (int)d["selectedArmor"], (int)d["selectedEngine"], (int)d["selectedColor"] });
            Assert.True(Tank(1).tankArmorModels[0].activeSelf && !Tank(1).tankArmorModels[2].activeSelf);
            // Armour 0 brings the HP bar down to 100 of 160, while the full bar earlier stood for
            // armour 2.
            Assert.Equal(100f / 160, Box(1).hpImage.fillAmount, 3);
            Assert.Equal(0, Debug.exceptionCount);
        }

        /// <summary>
        /// Revert undoes a purchase as well as the choices. The coins spent are refunded and the
        /// data matches the entry snapshot, both live and after saving.
        /// </summary>
        [Fact]
        public void RevertAfterABuyGivesBackTheCoins()
        {
            platform.StorePersistentData("coins", 30, platform.GetUID(1));
            ToGarage("Ann");
            JToken entry = Data(1).DeepClone();
            Say(1, "{\"action\":\"weapon-right\"}");
            // One weapon-right selects the gatling. Its level-0 preview costs 8, so buying it
            // takes Ann from 30 to 22 coins.
            Say(1, Preview(Data(1), "gatlingLevel", 0, 8));
            Say(1, "{\"upgrade\":true}");
            Assert.Equal(22, Coins(1));
            Assert.Equal(0, (int)Data(1)["weaponLevels"]["gatlingLevel"]);

            // Revert must restore the 30 coins and the entry data. That includes the cannon as the
            // shown weapon and the firepower bar back at 12/35.
            Say(1, "{\"revert\":true}");
            Assert.Equal(30, Coins(1));
            Assert.True(JToken.DeepEquals(entry, Data(1)));
            Assert.True(Tank(1).cannonModels[0].activeSelf && !Tank(1).gatlingModels[0].activeSelf);
            Assert.Equal(12f / 35, Box(1).firepowerImage.fillAmount, 3);

            Say(1, "{\"action\":\"done\"}");
            Wait(5);
            Assert.Equal("LevelOverview", Scene);
            // The saved values after leaving match the reverted ones, so the refund is persisted
            // and not only shown.
            JToken stored = Stored(1)[platform.GetUID(1)];
            Assert.Equal(30, (int)stored["coins"]);
            Assert.True(JToken.DeepEquals(entry, stored["vehicleData"]));
            Assert.Equal(0, Debug.exceptionCount);
        }

        /// <summary>
        /// A player who toggles ready off is no longer counted, so the garage waits. When the only
        /// player still not ready disconnects, the rest leave and Bo's change is saved.
        /// </summary>
        [Fact]
        public void ReadyToggledOffHoldsTheOthers()
        {
            ToGarage("Ann", "Bo", "Cy");
            Say(2, "{\"action\":\"armor-right\"}");
            Say(1, "{\"action\":\"done\"}");
            Wait(0.5f);
            // Being ready dims Ann's HP bar to half alpha and plays the done sound; toggling off
            // restores the alpha to 1.
            Assert.Equal(0.5f, Box(1).hpImage.canvasRenderer.GetAlpha(), 2);
            Assert.Contains(Find<SFXController>().VADone, Tank(1).GetComponent<AudioSource>().played);
            Say(1, "{\"action\":\"done\"}");
            Say(2, "{\"action\":\"done\"}");
            Wait(3);
            Assert.Equal("VehicleAssembly", Scene);
            Assert.Equal(1f, Box(1).hpImage.canvasRenderer.GetAlpha(), 2);
            // After Ann's two toggles and Bo's done, only device 2 is in doneDevices.
            Assert.Equal(new[] { 2 }, Va.doneDevices);

            // Ann and Bo are ready but Cy is not, so a second later the scene is still the garage.
            Say(1, "{\"action\":\"done\"}");
            Wait(1);
            Assert.Equal("VehicleAssembly", Scene);
            // the one who is not ready leaves: the others go on, with Bo's change saved
            platform.HostDisconnect(3);
            Wait(5);
            Assert.Equal("LevelOverview", Scene);
            Assert.Equal(1, (int)Stored(2)[platform.GetUID(2)]["vehicleData"]["selectedArmor"]);
            Assert.Equal(0, Debug.exceptionCount);
        }

        /// <summary>
        /// With nine phones, 7, 8 and 9 are spares. A spare leaving changes nothing. Three players
        /// leaving are replaced by the two remaining spares in leaving order, and the third slot is
        /// switched off until a newly connected phone takes it.
        /// </summary>
        [Fact]
        public void SparesFillLeftSlotsOnceThenANewPhoneTakesTheFreeOne()
        {
            ToGarage("Ann", "Bo", "Cy", "Di", "Ed", "Fay", "Gus", "Hal", "Ivy");
            // a spare leaving frees no slot and takes nobody's
            platform.HostDisconnect(9);
            Wait(0.5f);
            // After device 9 leaves, the spare queue keeps 7 and 8 in that order and all six tanks
            // remain.
            Assert.Equal(new[] { 7, 8 }, GlobalGameLogic.spareDevices);
            Assert.Equal(6, Va.vehicleConfigs.Count(c => c != null));
            Assert.NotNull(Tank(1));
            // The slots are recorded in the order their players will leave: 6, 5, then 4.
            int[] slots = { Va.positionIndexByDeviceId[6], Va.positionIndexByDeviceId[5], Va.positionIndexByDeviceId[4] };
            platform.HostDisconnect(6);
            platform.HostDisconnect(5);
            platform.HostDisconnect(4);
            Wait(0.5f);
            // Spares take slots in queue order: 7 gets the first freed slot and 8 the second.
            Assert.Equal(slots[0], Va.positionIndexByDeviceId[7]);
            Assert.Equal(slots[1], Va.positionIndexByDeviceId[8]);
            Assert.Empty(GlobalGameLogic.spareDevices);
            // With no spare left, the third freed slot is emptied. It has no configuration, a
            // hidden box and Rotate disabled on the spawn point's parent.
            Assert.Null(Va.vehicleConfigs[slots[2]]);
            Assert.False(Va.assemblyUIBoxes[slots[2]].gameObject.activeSelf);
            Assert.False(Va.spawnTransforms[slots[2]].parent.GetComponent<Rotate>().enabled);

            // Ivy reconnecting as device 9 fills the free slot, shows its box and is sent her
            // vehicle data.
            platform.HostConnect(9, "Ivy");
            Wait(1);
            Assert.Equal(slots[2], Va.positionIndexByDeviceId[9]);
            Assert.True(Va.assemblyUIBoxes[slots[2]].gameObject.activeSelf);
            Assert.NotNull(platform.HostMessagesTo(9).Last()["vehicleData"]);
            // The new slot is live: an armour change reaches Ivy's tank.
            Say(9, "{\"action\":\"armor-right\"}");
            Assert.True(Tank(9).tankArmorModels[1].activeSelf);
            Assert.Equal(0, Debug.exceptionCount);
        }
    }
}
