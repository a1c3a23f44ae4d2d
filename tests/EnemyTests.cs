/*
 * Tests enemies and towers in a small level that EnemyLevel builds and ToLevel registers as scene
 * EnemyLevel. The level has an enemy group 35 units along +z and a tower 15 units along +x, both
 * added to the level builder's list of player-count-dependent parts. Device 1's tank is driven and
 * aimed through joystick messages, and ShootUntil turns it toward a target before each shot. The
 * checks cover aggro lists, the CombatVolume mixer value, damage numbers, hp displays and life
 * bars, corpses and coins, cover, tower scaling, the laser, and an arena enemy's idle search.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class EnemyTests : GameTest
    {
        const string scene = "EnemyLevel";

        /// <summary>A level with the start tile at the origin, an enemy group of three ahead and a tower to the side.</summary>
        internal static void EnemyLevel(enemyType groupType = enemyType.MELEE, towerType towerKind = towerType.MISSILE)
        {
            // Runs as the scene's build function when SceneManager loads it; the group and tower
            // kinds come from ToLevel's arguments.
            LevelScene.Ground(Vector3.zero, 200);
            Level.Common(out GameLogic gl);
            LevelScene.StartTile(Vector3.zero);
            LevelBuilder lb = Object.FindObjectOfType<LevelBuilder>();
            lb.interactivesDependentOnPlayerNumber.Add(CombatParts.Group(new Vector3(0, 0, 35), groupType));
            lb.interactivesDependentOnPlayerNumber.Add(CombatParts.Tower(new Vector3(15, 0, 0), towerKind));
        }

        GameLogic gl;
        Vehicle tank;

        GameLogic ToLevel(string[] names, enemyType enemies = enemyType.MELEE, towerType tower = towerType.MISSILE)
        {
            // Seed 5 replaces the base constructor's seed 1 before the level is built, so the
            // level's random draws repeat from run to run.
            Random.InitState(5);
            // Registering an existing name replaces the earlier entry, so each test's enemy and
            // tower kinds take effect.
            UnityEngine.SceneManagement.SceneManager.RegisterScene(scene, 10, () => EnemyLevel(enemies, tower));
            ToOverview(names);
            SceneController.instance.LoadSceneWithDelay(scene);
            // The load runs with a delay, so this waits up to 20 s for both the scene and
            // allowInput.
            Assert.True(EngineHost.RunUntil(() => Scene == scene && Find<GameLogic>().allowInput, 20));
            gl = Find<GameLogic>();
            tank = gl.playerVehicles[0];
            return gl;
        }

        void Steer(float degree) =>
            Say(1, "{\"action\":\"move\",\"joystick_left\":{\"position\":{\"degree\":" + degree.ToString(System.Globalization.CultureInfo.InvariantCulture) + "}}}");

        void Drive(float degree, float seconds)
        {
            Steer(degree);
            Say(1, "{\"action\":\"accelerate\"}");
            Wait(seconds);
            Say(1, "{\"action\":\"accelerate-up\"}");
        }

        /// <summary>Turns the first tank toward the target as a thumb on the joystick would, and fires until done.</summary>
        void ShootUntil(System.Func<Vector3> target, System.Func<bool> done, System.Action afterShot = null)
        {
            // At most 30 shots of about 0.7 s each, roughly 21 s, before the final assertion
            // fails.
            for (int i = 0; i < 30 && !done(); i++)
            {
                Vector3 d = target() - tank.transform.position;
                // Atan2(d.x, d.z) is the heading from +z toward +x, minus 90 for the joystick. A
                // target along +z gives 0 - 90 = -90, as Drive uses toward the group; one along +x
                // gives 90 - 90 = 0, as toward the tower.
                Steer(Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg - 90);
                Wait(0.3f);
                Say(1, "{\"action\":\"fire\"}");
                Say(1, "{\"action\":\"fire-up\"}");
                Wait(0.4f);
                afterShot?.Invoke();
            }
            Assert.True(done());
        }

        Vector3 Nearest(System.Collections.Generic.IEnumerable<Enemy> es) =>
            es.OrderBy(e => (e.transform.position - tank.transform.position).sqrMagnitude).First().transform.position;

        /// <summary>
        /// Counts the enabled mesh renderers under the first hp display, read here as the hp
        /// segments still shown.
        /// </summary>
        static int Shown(Enemy e) => e.hpDisplayParents[0].GetComponentsInChildren<MeshRenderer>().Count(r => r.enabled);

        /// <summary>
        /// Reads the mixer's exposed CombatVolume in decibels: above -22 (or -10) counts as combat
        /// audio up, below -70 as silenced.
        /// </summary>
        static float CombatVolume() { Build.mixer.GetFloat("CombatVolume", out float v); return v; }

        [Fact]
        public void EnemiesChaseAttackDieAndBreakIntoCoins()
        {
            ToLevel(new[] { "Ann" });
            var enemies = Object.FindObjectsOfType<Enemy>();
            Assert.Equal(2, enemies.Length);
            Assert.All(enemies, e => Assert.Equal(enemyState.IDLE, e.state));
            // The coins are held here so they can be checked after their enemies are destroyed.
            Coin[] coins = enemies.Select(e => e.coin).ToArray();
            Assert.All(coins, c => Assert.False(c.gameObject.activeSelf));
            Drive(-90, 1.5f);
            Assert.True(EngineHost.RunUntil(() => enemies.All(e => e.state == enemyState.CHASING), 3));
            Assert.Equal(enemies.OrderBy(e => e.name), gl.aggroEnemies.OrderBy(e => e.name));
            Assert.True(EngineHost.RunUntil(() => CombatVolume() > -22, 3));
            Assert.True(EngineHost.RunUntil(() => tank.hp < 100, 8));
            Assert.Contains(enemies, e => e.audioSource.played.Contains(gl.sfx.smallEnemyMeleeAttack));

            System.Func<Enemy, bool> dead = e => e.state == enemyState.DEAD;
            bool partial = false;
            // partial records whether, after any shot, some display showed between 1 and 4
            // segments.
            ShootUntil(() => Nearest(enemies.Where(e => !dead(e))), () => enemies.All(dead), () => partial |= enemies.Any(e => Shown(e) is > 0 and < 5));
            Assert.True(partial);
            // Dead enemies hide their hp display and keep exactly one enabled dead collider; the
            // second pass shoots the corpses until each is destroyed.
            Assert.All(enemies.Where(e => e != null), e => Assert.Equal(0, Shown(e)));
            Assert.All(enemies.Where(e => e != null), e => Assert.Equal(1, e.deadColliders.Count(c => c.enabled)));
            ShootUntil(() => Nearest(enemies.Where(e => e != null)), () => enemies.All(e => e == null));
            // each coin shows above its corpse, unless the tank has already driven into it
            Assert.Equal(2, coins.Count(c => c.gameObject.activeSelf) + tank.coinsCollectedInLevel);
            Assert.Empty(gl.aggroEnemies);
            Assert.True(EngineHost.RunUntil(() => CombatVolume() < -70, 3));
            Assert.Equal(0, Debug.exceptionCount);
        }
    
        [Fact]
        public void MeleeEnemyHitsThePlayerInViewPastOneBehindCover()
        {
            ToLevel(new[] { "Ann", "Bo" });
            Enemy[] enemies = Object.FindObjectsOfType<Enemy>();
            foreach (Enemy other in enemies.Skip(1)) other.gameObject.SetActive(false);
            Transform e = enemies[0].transform;
            Vehicle ann = gl.playerVehicles[0], bo = gl.playerVehicles[1];
            // Ann stands 3 ahead and 2.5 right of the enemy, Bo mirrored to the left. The wall, 2
            // ahead, spans 1.25 to 1.75 right; the line to Ann crosses it at about 1.67 right, so
            // only Ann is behind cover.
            ann.transform.position = e.position + e.forward * 3 + e.right * 2.5f + Vector3.up * 0.6f;
            bo.transform.position = e.position + e.forward * 3 - e.right * 2.5f + Vector3.up * 0.6f;
            GameObject wall = Build.Obj("Wall", null, e.position + e.forward * 2 + e.right * 1.5f + Vector3.up);
            Build.Add<BoxCollider>(wall, c => c.size = new Vector3(0.5f, 3, 0.5f));
            Assert.True(EngineHost.RunUntil(() => bo.hp < 100, 3));
            Assert.Equal(100, ann.hp);
            Assert.Equal(0, Debug.exceptionCount);
        }

        [Fact]
        public void TowerAimsFiresAndDropsItsCoin()
        {
            ToLevel(new[] { "Ann" });
            Tower tower = Find<Tower>();
            Coin coin = tower.coins[0];
            // With one player the tower has 60 hp; its hit costs the tank 10 hp.
            Assert.Equal(60, tower.hp);
            Drive(0, 1);
            Assert.True(EngineHost.RunUntil(() => gl.aggroTowers.Contains(tower), 2));
            Assert.True(EngineHost.RunUntil(() => CombatVolume() > -10, 3));
            Assert.True(EngineHost.RunUntil(() => tank.hp < 100, 4));
            Assert.Equal(90, tank.hp);
            Wait(1);
            Vector3 toTank = tank.enemyAimTarget.position - tower.cannon.transform.position;
            Assert.True(Vector3.Angle(tower.cannon.transform.forward, toTank) < 2);

            Transform bar = tower.lifebarScalers[0];
            bool partial = false;
            // partial catches a life bar between 0 and 1 along z. At 0 hp the bar is empty, the
            // coin shows under the tower's parent, and the tower deactivates within 3.1 s.
            ShootUntil(() => tower.transform.position, () => tower.hp == 0, () => partial |= bar.localScale.z is > 0 and < 1);
            Assert.True(partial);
            Assert.Equal(0, bar.localScale.z);
            Assert.Empty(gl.aggroTowers);
            Assert.True(coin.gameObject.activeSelf);
            Assert.Equal(tower.transform.parent, coin.transform.parent);
            Assert.True(EngineHost.RunUntil(() => !tower.gameObject.activeSelf, 3.1f));
            Assert.True(EngineHost.RunUntil(() => CombatVolume() < -70, 3));
            Assert.Equal(0, Debug.exceptionCount);
        }
    
        [Fact]
        public void GroupScalesWithPlayersAndCorpsesTake13More()
        {
            ToLevel(new[] { "Ann" });
            Int_EnemyGroup group = Find<Int_EnemyGroup>();
            var active = group.allEnemies.Where(e => e.gameObject.activeSelf).ToList();
            Assert.Equal(2, active.Count);
            // With one player, 12 damage leaves one segment and 3 more kill the enemy.
            active[0].GetHit(12, null);
            Assert.Equal(1, Shown(active[0]));

            Enemy e = active[0], other = active[1];
            e.GetHit(3, null);
            Assert.Equal(enemyState.DEAD, e.state);
            // A corpse survives 12 damage with its coin still hidden; the 13th point destroys it
            // and shows the coin.
            e.GetHitWhenDead(12);
            EngineHost.Frame();
            Assert.True(e != null);
            Assert.False(e.coin.gameObject.activeSelf);
            e.GetHitWhenDead(1);
            EngineHost.Frame();
            Assert.True(e == null);
            Assert.True(group.coins.Count(c => c.gameObject.activeSelf) == 1);
            // A coin already picked up by all players stays hidden when its corpse goes, so the
            // count stays at one.
            other.coin.alreadyPickedUpByAllPlayers = true;
            other.GetHit(15, null);
            other.GetHitWhenDead(13);
            EngineHost.Frame();
            Assert.True(other == null);
            Assert.True(group.coins.Count(c => c.gameObject.activeSelf) == 1);

            // Resizing for three players leaves one undestroyed, active enemy, and 12 damage now
            // leaves three segments.
            group.AdjustForPlayerNumber(3);
            EngineHost.Frame();
            Enemy fresh = group.allEnemies.Single(x => x != null);
            Assert.True(fresh.gameObject.activeSelf);
            fresh.GetHit(12, null);
            Assert.Equal(3, Shown(fresh));
            Assert.Equal(0, Debug.exceptionCount);
        }

        [Fact]
        public void RangedEnemiesFireThenSearchAndGoBack()
        {
            ToLevel(new[] { "Ann" }, enemyType.RANGED);
            var enemies = Object.FindObjectsOfType<Enemy>();
            var posts = enemies.Select(e => e.transform.position).ToArray();
            Drive(-90, 1.5f);
            Assert.True(EngineHost.RunUntil(() => tank.hp < 100, 4));
            Assert.Equal(90, tank.hp);
            // Driving away for 6 s sends both enemies searching, empties the aggro list, and later
            // returns them to idle.
            Drive(90, 6);
            Assert.True(EngineHost.RunUntil(() => enemies.All(e => e.state == enemyState.SEARCHING), 6));
            Assert.Empty(gl.aggroEnemies);
            Assert.True(EngineHost.RunUntil(() => enemies.All(e => e.state == enemyState.IDLE), 6));
            // back home (within about 1.7 units of the post): each stops, and its run and walk sound end
            System.Func<float> farthest = () => enemies.Select((e, i) => (e.transform.position - posts[i]).magnitude).Max();
            // They must first be more than 5 units from their posts, so the walk back is really
            // exercised.
            Assert.True(farthest() > 5);
            Assert.True(EngineHost.RunUntil(() => farthest() < 1.7f && enemies.All(e => !e.anim.GetBool("Run") && !e.walkAudioSource.isPlaying), 15));
            Assert.Equal(0, Debug.exceptionCount);
        }

        [Fact]
        public void TowerHpByLevelAndPlayersAndNoShotWithoutAClearLine()
        {
            ToLevel(new[] { "Ann" });
            Tower tower = Find<Tower>();
            // The wall at x 8, 8 units deep along z, stands between the tank (driven 1 s toward
            // +x) and the tower at x 15.
            GameObject wall = Build.Obj("Wall", null, new Vector3(8, 1, 0));
            Build.Add<BoxCollider>(wall, c => c.size = new Vector3(1, 3, 8));
            Drive(0, 1);
            // For 6 s the tower keeps the tank in aggro yet never hits it; once the wall is gone a
            // shot lands within 4 s.
            Wait(6);
            Assert.Contains(tower, gl.aggroTowers);
            Assert.Equal(100, tank.hp);
            Object.Destroy(wall);
            Assert.True(EngineHost.RunUntil(() => tank.hp < 100, 4));
            Say(1, "{\"action\":\"self-destruct\"}");
            Assert.True(EngineHost.RunUntil(() => gl.aggroTowers.Count == 0, 3));

            // Level 1 with three players gives 165 hp and a 1.8 to 2.16 s cooldown; level 2 with
            // one player gives 110 hp.
            tower.intScript.towerLevel = 1;
            tower.intScript.AdjustForPlayerNumber(3);
            Assert.Equal(165, tower.hp);
            Assert.InRange(tower.fireCooldown, 1.8f, 2.16f);
            tower.intScript.towerLevel = 2;
            tower.intScript.AdjustForPlayerNumber(1);
            Assert.Equal(110, tower.hp);
            Assert.Equal(0, Debug.exceptionCount);
        }

        [Fact]
        public void LaserTowerBurnsForTwoSeconds()
        {
            ToLevel(new[] { "Ann" }, tower: towerType.LASER);
            Tower tower = Find<Tower>();
            Drive(0, 1);
            Assert.True(EngineHost.RunUntil(() => tower.laserLine.enabled, 4));
            float start = Time.time;
            Assert.True(EngineHost.RunUntil(() => !tower.laserLine.enabled, 3));
            // The laser burns for 1.9 to 2.1 s and leaves the tank hurt but alive.
            Assert.InRange(Time.time - start, 1.9f, 2.1f);
            Assert.InRange(tank.hp, 1, 99);
            Assert.Equal(0, Debug.exceptionCount);
        }

        [Fact]
        public void ArenaEnemiesSearchNowAndThen()
        {
            // Built directly, without loading a level. The animator starts in Idle; SearchPlayer
            // turns on within 61 s and is off again 1.05 s later.
            var go = new GameObject("ArenaEnemy");
            Animator anim = go.AddComponent<Animator>();
            go.AddComponent<EnemyArenaBehaviour>();
            Assert.Equal("Idle", anim.currentState);
            Assert.True(EngineHost.RunUntil(() => anim.GetBool("SearchPlayer"), 61));
            Wait(1.05f);
            Assert.False(anim.GetBool("SearchPlayer"));
            Assert.Equal(0, Debug.exceptionCount);
        }
    }
}
