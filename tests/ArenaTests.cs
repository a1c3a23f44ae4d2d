/*
 * Plays arena matches end to end through phone messages. Each test takes the players from the
 * title screen to the overview, loads Arena2, picks a mode and starts the match. It then stages
 * kills and checks scores, crowns, respawn timing, the end screen and where restart leads. Kill
 * places the victim directly ahead of the killer and fires until it dies, so results depend on who
 * shoots, not on driving. Each test ends by asserting that no exception was logged.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ArenaTests : GameTest
    {
        GameLogic gl => Find<GameLogic>();
        PvPLogic pvp => Find<PvPLogic>();
        Vehicle P(int device) => gl.playerVehiclesByDeviceId[device];
        /// <summary>
        /// Panels are indexed by the vehicle's playerIndex, not by device id, so this looks up the
        /// vehicle first.
        /// </summary>
        string ScoreText(int device) => pvp.playerUIBoxes[P(device).playerIndex].scoreText.text;
        /// <summary>
        /// True only when the crown shows on both the vehicle and its panel; either one alone
        /// counts as no crown.
        /// </summary>
        bool Crown(int device) => P(device).arenaCrown.activeSelf && pvp.playerUIBoxes[P(device).playerIndex].crownImage.enabled;

        /// <summary>The overview's own way into the arena (its pad is another issue's part).</summary>
        void ToArena(params string[] names)
        {
            ToOverview(names);
            // ToOverview has already waited 7 s after connecting; the 5 s here lets the delayed
            // load into Arena2 finish before the scene name is checked.
            SceneController.instance.LoadSceneWithDelay("Arena2", true);
            Wait(5);
            Assert.Equal("Arena2", Scene);
        }

        void Start(string mode)
        {
            // Device 1 chooses the mode and starts the match. The 3.5 s outlasts the countdown,
            // which in the first test lets input in about 3.1 s after the first pvp-start.
            Say(1, "{\"action\":\"" + mode + "\"}");
            Say(1, "{\"action\":\"pvp-start\"}");
            Wait(3.5f);
        }

        /// <summary>The victim stands in front of the killer, who fires until it dies.</summary>
        void Kill(int killer, int victim)
        {
            Vehicle v = P(victim);
            // Placing the victim 6 units along +z from the killer lines it up with the shots; each
            // fire and fire-up pair is one press and release.
            v.transform.position = P(killer).transform.position + new Vector3(0, 0, 6);
            // At most eight shots, each followed by up to 1.5 s of frames, so a kill gets about 12
            // s before the assertion fails.
            for (int i = 0; i < 8 && !v.dead; i++)
            {
                Say(killer, "{\"action\":\"fire\"}");
                Say(killer, "{\"action\":\"fire-up\"}");
                EngineHost.RunUntil(() => v.dead, 1.5f);
            }
            Assert.True(v.dead);
        }

        [Fact]
        public void ArenaMatchesEndOnTheEndScreenAndReplay()
        {
            ToArena("Ann", "Bo", "Cy");
            Assert.Equal("PvPInstruction", (string)State["scene"]["id"]);
            Assert.Equal(3, gl.playerVehicles.Count);
            Assert.Equal(62f, P(2).hp);
            Say(1, "{\"action\":\"select-lts\"}");
            Assert.Equal("pvp-lts", (string)State["mode"]);
            // Device 2 then device 1 pick deathmatch, and the reported mode becomes pvp-bo5; in
            // play this is MOSTKILLS, and picking lts mid-match does not change it.
            Say(2, "{\"action\":\"select-deathmatch\"}");
            Say(1, "{\"action\":\"select-deathmatch\"}");
            Assert.Equal("pvp-bo5", (string)State["mode"]);
            Say(1, "{\"action\":\"pvp-start\"}");
            Wait(1.1f);
            // A second pvp-start 1.1 s into the countdown does not restart it: the text reads 2,
            // input stays off, and it opens 2 s later.
            Say(1, "{\"action\":\"pvp-start\"}");
            Assert.Equal("2", pvp.countdownText.text);
            Assert.False(gl.allowInput);
            Wait(2);
            Assert.True(gl.allowInput);
            Assert.Equal("Ingame", (string)State["scene"]["id"]);
            Say(1, "{\"action\":\"select-lts\"}");
            Assert.Equal(pvpGameMode.MOSTKILLS, pvp.selectedGameMode);
            Assert.Equal(4, gl.sfx.mainSfxSource.played.Count(c => gl.sfx.levelTriggerCountdown.Contains(c)));

            Kill(3, 2);
            // Bo is still dead 9.8 s after death and back within the next 0.4 s, so a respawn
            // takes between 9.8 and 10.2 s.
            float died = Time.time;
            Assert.Equal("1", ScoreText(3));
            // The crown follows the lead: Cy alone at 1 wears it, Ann and Cy tied at 1 both wear
            // it, and Bo at 0 does not.
            Assert.True(Crown(3));
            Kill(1, 3);
            Assert.True(Crown(1) && Crown(3) && !Crown(2));
            Wait(9.8f - (Time.time - died));
            Assert.True(P(2).dead);
            Assert.True(EngineHost.RunUntil(() => !P(2).dead, 0.4f));
            Assert.True(P(2).gameObject.activeInHierarchy);
            Assert.Equal(62f, P(2).hp);
            Kill(1, 2);
            Assert.True(Crown(1) && !Crown(3));
            Assert.True(EngineHost.RunUntil(() => Object.FindObjectsOfType<Coin>().Length > 0 && Object.FindObjectsOfType<WeaponPickup>().Length > 0, 16));
            Assert.True(EngineHost.RunUntil(() => !P(3).dead, 10));
            Kill(1, 3);
            Assert.True(EngineHost.RunUntil(() => !P(2).dead, 10));
            Kill(1, 2);
            Assert.True(EngineHost.RunUntil(() => !P(3).dead, 10));
            // This is Ann's fifth kill (on Cy, Bo, Cy, Bo, Cy), which ends the match. Input goes
            // off at once and the end screen loads within 8 s.
            Kill(1, 3);
            Assert.False(gl.allowInput);
            Assert.True(EngineHost.RunUntil(() => Scene == "ArenaEndScreen", 8));

            var end = Find<PvPEndController>();
            // The ranking is by score: Ann 5, Cy 1, Bo 0. Ann's score is also kept by device id in
            // GlobalGameLogic.
            Assert.Equal(new[] { "Ann", "Cy", "Bo" }, end.rankingUIBoxes.Select(b => b.nameText.text));
            Assert.Equal(new[] { "5", "1", "0" }, end.rankingUIBoxes.Select(b => b.scoreText.text));
            Assert.Equal("1.", end.rankingUIBoxes[0].rankText.text);
            // After a most-kills match every box shows the target icon; the last-one-standing end
            // screen below shows crowns instead.
            Assert.True(end.rankingUIBoxes.All(b => b.targetIcon.enabled && !b.crownIcon.enabled));
            Assert.Equal(5, GlobalGameLogic.pvpScoreByDeviceId[1]);
            Assert.Equal(3, end.vehiclesByRankAndPos.Count(t => t.gameObject.activeSelf));

            Wait(2.5f);
            // Restart from device 2 with three players reloads Arena2.
            Say(2, "{\"action\":\"restart\"}");
            Wait(5);
            Assert.Equal("Arena2", Scene);
            Start("select-lts");
            // In last one standing a kill alone scores nothing. Ann's shown score counts rounds,
            // each won when her last opponent falls.
            Kill(1, 2);
            Assert.Equal(0, P(1).pvpScore);
            for (int round = 1; round <= 3; round++)
            {
                if (round > 1) Kill(1, 2);
                Kill(1, 3);
                Assert.Equal(round.ToString(), ScoreText(1));
                // Between rounds everyone is back within 5.2 s of the round's last kill, but still
                // dead at 4.8 s.
                if (round < 3) { Wait(4.8f); Assert.True(P(3).dead); Wait(0.4f); Assert.False(P(2).dead || P(3).dead); }
            }
            Assert.True(EngineHost.RunUntil(() => Scene == "ArenaEndScreen", 8));
            Assert.True(Find<PvPEndController>().rankingUIBoxes.All(b => b.crownIcon.enabled && !b.targetIcon.enabled));
            Wait(2.5f);
            Say(1, "{\"action\":\"return-to-overview\"}");
            Wait(5);
            Assert.Equal("LevelOverview", Scene);
            Assert.Equal(0, Debug.exceptionCount);
        }

        [Fact]
        public void ASpareLeavingTheArenaLeavesTheMatchAsItIs()
        {
            // Seven phones join; after device 7 leaves, six vehicles remain, no spare device is
            // listed and the match stays in Arena2.
            ToArena("Ann", "Bo", "Cy", "Di", "Ed", "Fay", "Gus");
            Start("select-deathmatch");
            platform.HostDisconnect(7);
            Wait(1);
            Assert.Equal(6, gl.playerVehicles.Count);
            Assert.Empty(GlobalGameLogic.spareDevices);
            Assert.Equal("Arena2", Scene);
            Assert.Equal(0, Debug.exceptionCount);
        }

        [Fact]
        public void APhoneJoinsMidGameAndALeavingPlayerTakesTheirPanel()
        {
            ToArena("Ann", "Bo");
            Start("select-deathmatch");
            platform.HostConnect(3, "Cy");
            // The late phone gets a vehicle within 5 s; one more frame passes before its panel is
            // read.
            Assert.True(EngineHost.RunUntil(() => gl.playerVehicles.Count == 3, 5));
            EngineHost.Frame();
            PvPIngameUIBox cyBox = pvp.playerUIBoxes[P(3).playerIndex];
            Assert.True(cyBox.gameObject.activeSelf);
            Assert.Equal("Cy", cyBox.playerName.text);

            // Cy scores 1. Ann then leaves, which hides panel 0 and leaves two vehicles, with Cy
            // still crowned.
            Kill(3, 2);
            platform.HostDisconnect(1);
            EngineHost.Frame();
            Assert.False(pvp.playerUIBoxes[0].gameObject.activeSelf);
            Assert.Equal(2, gl.playerVehicles.Count);
            Assert.True(Crown(3));
            Assert.True(EngineHost.RunUntil(() => !P(2).dead, 10));
            // Bo's first kill ties Cy at 1, so both are crowned; the second puts Bo at 2 alone and
            // turns Cy's crown off.
            Kill(2, 3);
            Assert.True(Crown(2) && Crown(3));
            Assert.True(EngineHost.RunUntil(() => !P(3).dead, 11));
            Kill(2, 3);
            Assert.True(Crown(2));
            Assert.False(cyBox.crownImage.enabled);

            // With Cy gone only Bo remains, so the match ends: Bo ranks first and the second box
            // is hidden.
            platform.HostDisconnect(3);
            Assert.True(EngineHost.RunUntil(() => Scene == "ArenaEndScreen", 8));
            var end = Find<PvPEndController>();
            Assert.Equal("Bo", end.rankingUIBoxes[0].nameText.text);
            Assert.False(end.rankingUIBoxes[1].gameObject.activeSelf);
            Wait(2.5f);
            // With only device 2 connected, restart leads to LevelOverview, whereas with three
            // players it reloaded Arena2.
            Say(2, "{\"action\":\"restart\"}");
            Wait(5);
            Assert.Equal("LevelOverview", Scene);
            Assert.Equal(0, Debug.exceptionCount);
        }

        [Fact]
        public void SuicidesScoreNothingAndARoundWithNoSurvivorRespawnsEveryone()
        {
            ToArena("Ann", "Bo");
            Start("select-deathmatch");
            // A self-destruct in deathmatch gives nobody a point, so neither player is crowned.
            Say(2, "{\"action\":\"self-destruct\"}");
            Assert.True(P(2).dead);
            Assert.Equal(0, P(1).pvpScore + P(2).pvpScore);
            Assert.False(Crown(1) || Crown(2));

            Say(1, "{\"action\":\"restart\"}");
            Wait(5);
            Start("select-lts");
            // In last one standing Ann's self-destruct leaves Bo the only survivor, which wins Bo
            // the round and the crown.
            Say(1, "{\"action\":\"self-destruct\"}");
            Assert.Equal(1, P(2).pvpScore);
            Assert.True(Crown(2));
            Wait(1);
            // Bo's self-destruct scores nothing. 5.1 s after Ann's death she is back while Bo,
            // dead 4.1 s, is not; one more second brings Bo back too.
            Say(2, "{\"action\":\"self-destruct\"}");
            Assert.Equal(1, P(2).pvpScore);
            Wait(4.1f);
            Assert.True(!P(1).dead && P(2).dead);
            Wait(1);
            Assert.False(P(2).dead);
            Assert.Equal(2, gl.notDeadPlayers.Count);
            Assert.Equal(0, Debug.exceptionCount);
        }
    }
}
