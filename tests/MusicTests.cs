/*
 * Moves players from the level overview through the scenes and reads exposed mixer parameters to
 * check the music layers. The menu layer plays in the overview and the vehicle assembly and drops
 * to -80 when a level loads. In a level the calm and combat layers follow enemy and tower aggro,
 * and a game-over stinger mutes the effects and freezes combat. ToEnemyLevel loads the enemy level
 * through SceneController and first waits for the menu volume to fall, then for the level to
 * accept input.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MusicTests : GameTest
    {
        /// <summary>
        /// Reads an exposed mixer parameter by name and ignores GetFloat's success flag.
        /// </summary>
        static float Mixer(string name) { Build.mixer.GetFloat(name, out float v); return v; }

        GameLogic ToEnemyLevel()
        {
            UnityEngine.SceneManagement.SceneManager.RegisterScene("EnemyLevel", 10, () => EnemyTests.EnemyLevel());
            SceneController.instance.LoadSceneWithDelay("EnemyLevel", true);
            // The menu layer has to be fully down within 3 seconds of starting the load, before
            // the level is even ready.
            Assert.True(EngineHost.RunUntil(() => Mixer("menuVolume") == -80, 3));
            Assert.True(EngineHost.RunUntil(() => Scene == "EnemyLevel" && Find<GameLogic>().allowInput, 20));
            return Find<GameLogic>();
        }

        [Fact]
        public void MenuMusicFollowsTheScenesAndCombatFollowsTheAggro()
        {
            ToOverview("Ann");
            Assert.True(EngineHost.RunUntil(() => Mixer("menuVolume") >= 0, 3));
            Assert.True(Find<MenuMusicController>().GetComponent<AudioSource>().isPlaying);

            Find<LevelOverview>().TriggerEntered("VehicleAssembly", 18);
            Assert.True(EngineHost.RunUntil(() => Scene == "VehicleAssembly", 6));
            // The menu music keeps playing inside the vehicle assembly and again after returning
            // to the overview.
            Wait(2.5f);
            Assert.True(Mixer("menuVolume") >= 0);
            Say(1, "{\"action\":\"done\"}");
            Assert.True(EngineHost.RunUntil(() => Scene == "LevelOverview", 8));
            Wait(3);
            Assert.True(Mixer("menuVolume") >= 0);

            GameLogic gl = ToEnemyLevel();
            Assert.True(Mixer("CalmVolume") >= 0.9f);
            // Degree -90 drives straight ahead, here for 1.5 s toward the enemies.
            Say(1, "{\"action\":\"move\",\"joystick_left\":{\"position\":{\"degree\":-90}}}");
            Say(1, "{\"action\":\"accelerate\"}");
            Wait(1.5f);
            Say(1, "{\"action\":\"accelerate-up\"}");
            // Once both enemies are aggroed, the combat layer has to climb above -22 within 5 s.
            Assert.True(EngineHost.RunUntil(() => gl.aggroEnemies.Count == 2 && Mixer("CombatVolume") > -22, 5));
            Assert.Equal(0, Debug.exceptionCount);
        }

        /// <summary>
        /// Steers to the degree and accelerates until the condition holds or 6 s pass, then
        /// releases the throttle.
        /// </summary>
        void Drive(float degree, System.Func<bool> until)
        {
            Say(1, "{\"action\":\"move\",\"joystick_left\":{\"position\":{\"degree\":" + degree + "}}}");
            Say(1, "{\"action\":\"accelerate\"}");
            Assert.True(EngineHost.RunUntil(until, 6));
            Say(1, "{\"action\":\"accelerate-up\"}");
        }

        [Fact]
        public void CombatOnlyRisesWhileEnemiesRemainAndFreezesAfterAStinger()
        {
            ToOverview("Ann");
            GameLogic gl = ToEnemyLevel();
            Drive(0, () => gl.aggroTowers.Count == 1);
            // two enemies and a tower (2.5) are full combat: the calm layer fades out
            Enemy[] enemies = Object.FindObjectsOfType<Enemy>();
            // Both enemies plus the tower already aggroed count as full combat.
            gl.aggroEnemies.AddRange(enemies);
            gl.UpdatedEnemyAggro();
            Assert.True(EngineHost.RunUntil(() => Mixer("CombatVolume") >= 0 && Mixer("CalmVolume") < -5, 12));
            // With one enemy still aggroed, combat stays full and calm keeps falling instead of
            // coming back.
            gl.aggroEnemies.Remove(enemies[0]);
            gl.UpdatedEnemyAggro();
            float calm = Mixer("CalmVolume");
            Wait(2);
            Assert.True(Mixer("CombatVolume") >= 0 && Mixer("CalmVolume") < calm);

            gl.aggroEnemies.Clear();
            // Driving back to the left drops the tower aggro, which lets combat fade out and calm
            // return.
            Drive(180, () => gl.aggroTowers.Count == 0);
            Assert.True(EngineHost.RunUntil(() => Mixer("CombatVolume") < -70, 10));
            Assert.True(EngineHost.RunUntil(() => Mixer("CalmVolume") >= 0, 10));

            // Self-destruct ends the game: a game-over stinger plays and the effects volume
            // reaches -80 within a second.
            Say(1, "{\"action\":\"self-destruct\"}");
            Assert.Contains(gl.music.stingerSource.played, c => gl.music.gameOverStingers.Contains(c));
            Assert.True(EngineHost.RunUntil(() => Mixer("SFXVolume") <= -80, 1));
            // Aggro after the stinger must not bring combat back.
            gl.aggroEnemies.AddRange(enemies);
            gl.UpdatedEnemyAggro();
            Wait(1);
            Assert.True(Mixer("CombatVolume") < -70);
        }
    }
}
