using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Game.Tests
{
    public class EnemyTests : GameTest
    {
        const string scene = "EnemyLevel";
        static enemyType groupType = enemyType.MELEE;
        static towerType towerKind = towerType.MISSILE;

        /// <summary>A level with the start tile at the origin, an enemy group of three ahead and a tower to the side.</summary>
        static void EnemyLevel()
        {
            LevelScene.Ground(Vector3.zero, 200);
            Level.Common(out GameLogic gl);
            LevelScene.StartTile(Vector3.zero);
            LevelBuilder lb = Object.FindObjectOfType<LevelBuilder>();
            lb.interactivesDependentOnPlayerNumber.Add(Group(new Vector3(0, 0, 35), groupType));
            lb.interactivesDependentOnPlayerNumber.Add(Tower(new Vector3(15, 0, 0), towerKind));
        }

        static GameObject Template(string name)
        {
            GameObject go = Build.Obj(name);
            go.AddComponent<AudioSource>();
            EngineHost.MarkTemplate(go);
            return go;
        }

        static Int_EnemyGroup Group(Vector3 position, enemyType type)
        {
            GameObject go = Build.Obj("EnemyGroup", null, position);
            var enemies = Enumerable.Range(0, 3).Select(i => Enemy(go.transform, new Vector3(i * 3 - 3, 0, 0), type)).ToList();
            LevelScene.Coin(position).transform.SetParent(go.transform, true);
            LevelScene.Coin(position).transform.SetParent(go.transform, true);
            var group = Build.Add<Int_EnemyGroup>(go, g => { g.allEnemies = enemies; g.extraEnemies = new Enemy[0]; g.allActivators = new A_Activator[0]; });
            group.centerFillImage = null;
            return group;
        }

        static Enemy Enemy(Transform parent, Vector3 position, enemyType type)
        {
            GameObject go = Build.Obj("Enemy", parent, position, "Hostile");
            Build.Add<BoxCollider>(go, c => { c.center = Vector3.up; c.size = new Vector3(1.5f, 2, 1.5f); });
            var corpses = new Collider[2];
            var obstacles = new NavMeshObstacle[2];
            for (int i = 0; i < 2; i++)
            {
                GameObject corpse = Build.Obj("Corpse" + i, go.transform, new Vector3(0, 0.5f, 0), "DeadHostile");
                corpses[i] = Build.Add<BoxCollider>(corpse, c => c.size = new Vector3(2, 1, 2));
                obstacles[i] = corpse.AddComponent<NavMeshObstacle>();
            }
            var hpParents = new Transform[3];
            for (int l = 0; l < 3; l++)
            {
                hpParents[l] = Build.Obj("HP" + l, go.transform).transform;
                for (int i = 0; i < 5; i++) Build.Obj("Container" + i, hpParents[l]).AddComponent<MeshRenderer>();
            }
            return Build.Add<Enemy>(go, e =>
            {
                e.type = type;
                e.navAgent = go.AddComponent<NavMeshAgent>();
                e.navAgent.stoppingDistance = 3;
                e.anim = go.AddComponent<Animator>();
                e.exitPoint = Build.Obj("ExitPoint", go.transform, new Vector3(0, 0.8f, 0.9f)).transform;
                e.deadColliders = corpses;
                e.deadNavMeshObstacles = obstacles;
                e.hpDisplayParents = hpParents;
                e.hpDisplayRenderers = new MeshRenderer[0];
                e.meleeTrails = new[] { Build.Obj("Trail", go.transform).AddComponent<SpriteRenderer>() };
                e.deathParticlePrefabs = new[] { Template("EnemyBreak0"), Template("EnemyBreak1"), Template("EnemyBreak2") };
                e.missilePrefab = Templates.Shell("EnemyShell", missileType.ENEMY).gameObject;
                e.missileForceModifier = 20;
                e.layerMaskForRaycast = ~0;
            });
        }

        static Int_Tower Tower(Vector3 position, towerType type)
        {
            GameObject root = Build.Obj("TowerElement", null, position);
            root.transform.rotation = Quaternion.Euler(0, -90, 0);
            GameObject go = Build.Obj("Tower", root.transform, default, "tower");
            GameObject model = Build.Obj("Model", go.transform);
            GameObject cannon = Build.Obj("Cannon", model.transform, new Vector3(0, 1, 0));
            Transform exit = Build.Obj("Exit", cannon.transform, new Vector3(0, 0, 1.2f)).transform;
            exit.localRotation = Quaternion.Euler(0, 180, 0);
            GameObject bar = Build.Obj("Lifebar", go.transform, new Vector3(0, 3, 0));
            Build.Obj("Fill", bar.transform).AddComponent<MeshRenderer>();
            LevelScene.Coin(position).transform.SetParent(go.transform, true);
            Int_Tower element = root.AddComponent<Int_Tower>();
            Tower tower = Build.Add<Tower>(go, t =>
            {
                t.isTowerType = type;
                t.intScript = element;
                t.towerCollider = Build.Add<BoxCollider>(go, c => { c.center = Vector3.up; c.size = new Vector3(2, 2, 2); });
                t.cannon = cannon;
                t.cannonExitPoint = exit;
                t.lifebarScalers = new[] { bar.transform };
                t.cooldownModifierPerTowerLevel = new[] { 1f, 0.9f, 0.8f };
                t.minFireCooldownPerPlayerNumber = new[] { 2f, 2f, 2f, 2f, 2f, 2f };
                t.laserDamagePerPlayerNumber = new[] { 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f };
                t.maxDist = 20;
                t.missilePower = 10;
                t.missilePrefab = Templates.Shell("TowerShell", missileType.TOWER).gameObject;
                t.deathParticles = new[] { Template("TowerBreak0"), Template("TowerBreak1"), Template("TowerBreak2") };
                t.layerMaskForRaycast = ~0;
            });
            Build.Set(element, e => { e.tower = tower; e.allActivators = new A_Activator[0]; }).centerFillImage = null;
            return element;
        }

        GameLogic gl;
        Vehicle tank;

        GameLogic ToLevel(params string[] names)
        {
            Random.InitState(5);
            UnityEngine.SceneManagement.SceneManager.RegisterScene(scene, 10, EnemyLevel);
            ToOverview(names);
            SceneController.instance.LoadSceneWithDelay(scene);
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
            for (int i = 0; i < 30 && !done(); i++)
            {
                Vector3 d = target() - tank.transform.position;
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

        static int Shown(Enemy e) => e.hpDisplayParents[0].GetComponentsInChildren<MeshRenderer>().Count(r => r.enabled);

        static float CombatVolume() { Build.mixer.GetFloat("CombatVolume", out float v); return v; }

        [Fact]
        public void EnemiesChaseAttackDieAndBreakIntoCoins()
        {
            ToLevel("Ann");
            var enemies = Object.FindObjectsOfType<Enemy>();
            Assert.Equal(2, enemies.Length);
            Assert.All(enemies, e => Assert.Equal(enemyState.IDLE, e.state));
            Coin[] coins = enemies.Select(e => e.coin).ToArray();
            Assert.All(coins, c => Assert.False(c.gameObject.activeSelf));
            Drive(-90, 1.5f);
            Assert.True(EngineHost.RunUntil(() => enemies.All(e => e.state == enemyState.CHASING), 3));
            Assert.Equal(enemies.OrderBy(e => e.name), gl.aggroEnemies.OrderBy(e => e.name));
            Assert.True(EngineHost.RunUntil(() => CombatVolume() > -22, 3));
            Assert.True(EngineHost.RunUntil(() => tank.hp < 100, 8));

            System.Func<Enemy, bool> dead = e => e.state == enemyState.DEAD;
            bool partial = false;
            ShootUntil(() => Nearest(enemies.Where(e => !dead(e))), () => enemies.All(dead), () => partial |= enemies.Any(e => Shown(e) is > 0 and < 5));
            Assert.True(partial);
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
        public void TowerAimsFiresAndDropsItsCoin()
        {
            ToLevel("Ann");
            Tower tower = Find<Tower>();
            Coin coin = tower.coins[0];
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
    }
}
