// Job 8, weapons: a small range a test builds the way the example builds its scenes. Phone n's
// tank stands in lane n (x = 12 * (n - 1)) facing +z; the targets stand 12 in front.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class WeaponTests : GameTest
    {
        /// <summary>
        /// Values stored as preferredWeapon; the order of the weapons passed to Play gives device
        /// numbers, so the first weapon goes to device 1.
        /// </summary>
        const int cannon = 0, gatling = 1, howitzer = 2, laser = 3;
        /// <summary>
        /// Looked up on each use, so after a scene load it finds the new level's GameLogic.
        /// </summary>
        GameLogic gl => Find<GameLogic>();

        /// <summary>
        /// Device 1 gets x = 0, device 2 x = 12, device 4 x = 36.
        /// </summary>
        static float Lane(int device) => 12 * (device - 1);

        /// <summary>Phones with these stored weapons play a range built by `targets`.</summary>
        void Play(Action<LevelElementStart> targets, params int[] weapons) => Play("WeaponRange", targets, weapons);

        /// <summary>
        /// Stores each weapon under uid-(i+1) before connecting, so every phone's tank spawns with
        /// it. It then registers a scene that builds ground, common level objects and a start tile,
        /// places all spawn points in lanes, and runs the targets callback last so it can move
        /// spawn points or add targets. The scene loads and runs for up to 10 s; a timeout is
        /// caught by the count check, not by RunUntil's result.
        /// </summary>
        void Play(string scene, Action<LevelElementStart> targets, params int[] weapons)
        {
            for (int i = 0; i < weapons.Length; i++)
                platform.StorePersistentData("vehicleData", new JObject { ["preferredWeapon"] = weapons[i] }, "uid-" + (i + 1));
            Connect(weapons.Select(w => "P" + w).ToArray());
            Wait(1);
            SceneManager.RegisterScene(scene, 8, () =>
            {
                LevelScene.Ground(Vector3.zero, 200);
                Level.Common(out GameLogic logic);
                LevelElementStart start = LevelScene.StartTile(Vector3.zero);
                for (int i = 0; i < start.playerSpawnPositions.Length; i++)
                    start.playerSpawnPositions[i].localPosition = new Vector3(Lane(i + 1), 0.6f, 0);
                targets?.Invoke(start);
            });
            SceneManager.LoadNow(scene);
            // && binds tighter than ||: the wait ends when input is allowed, or in a PvP arena
            // once every phone has a tank.
            EngineHost.RunUntil(() => gl.allowInput || gl.isPvPArena && gl.playerVehicles.Count == weapons.Length, 10);
            Assert.Equal(weapons.Length, gl.playerVehicles.Count);
        }

        /// <summary>Targets stand on a level tile, as in the game's levels.</summary>
        static Transform Tile() => (GameObject.Find("Tile") ?? Build.Obj("Tile")).transform;

        Vehicle Tank(int device) => gl.playerVehiclesByDeviceId[device];

        /// <summary>A tower that only takes hits: its range (maxDist) stays 0, so it never aims.</summary>
        static Tower Tower(Vector3 position)
        {
            // Raised 1.5 so its 3-high box collider sits on the ground.
            GameObject go = Build.Obj("Tower", Tile(), position + Vector3.up * 1.5f, "tower");
            Build.Add<BoxCollider>(go, c => c.size = new Vector3(2, 3, 2));
            var it = go.AddComponent<Int_Tower>();
            Tower t = Build.Add<Tower>(go, t =>
            {
                t.intScript = it;
                t.lifebarScalers = new[] { Build.Obj("Lifebar", go.transform).transform };
                t.deathParticles = new[] { Build.Obj("DeathParticles", go.transform) };
                t.minFireCooldownPerPlayerNumber = new float[] { 2, 2, 2, 2, 2, 2 };
                t.cooldownModifierPerTowerLevel = new float[] { 1 };
            });
            t.towerCollider = go.GetComponent<Collider>();
            // Links the interactive back to the tower and gives it no activators.
            Build.Set(it, i => { i.tower = t; i.allActivators = new A_Activator[0]; });
            it.centerFillImage = null;
            UnityEngine.Object.FindObjectOfType<LevelBuilder>().interactivesDependentOnPlayerNumber.Add(it);
            return t;
        }

        /// <summary>
        /// Builds an element holding an A_InteractiveElement whose only activator is the switch;
        /// the switch sits 1.5 above it, and its hitbox child tagged Switch carries the collider.
        /// Its fullHP of 30 is what the gatling test compares against.
        /// </summary>
        static Switch Switch(Vector3 position)
        {
            GameObject element = Build.Obj("SwitchElement", Tile(), position);
            GameObject go = Build.Obj("Switch", element.transform, Vector3.up * 1.5f);
            Build.Add<BoxCollider>(Build.Obj("Hitbox", go.transform, default, "Switch"), c => c.size = new Vector3(2, 3, 2));
            var mats = new Material[0];
            Switch s = Build.Add<Switch>(go, s => { s.fullHP = 30; s.offMats = s.onMats = s.onMatsBlue = s.onMatsYellow = mats; });
            s.intScript = Build.Add<A_InteractiveElement>(element, e => e.allActivators = new A_Activator[] { s });
            s.intScript.centerFillImage.sprite = new Sprite { name = "hex" };
            return s;
        }

        static Destructible Crystal(Vector3 position)
        {
            // Tagged Destructible and given a renderer, an audio source and a NavMeshObstacle; its
            // death particles are a child object.
            GameObject go = Build.Obj("Crystal", Tile(), position + Vector3.up * 1.5f, "Destructible");
            Build.Add<BoxCollider>(go, c => c.size = new Vector3(2, 3, 2));
            go.AddComponent<MeshRenderer>();
            go.AddComponent<AudioSource>();
            go.AddComponent<UnityEngine.AI.NavMeshObstacle>();
            return Build.Add<Destructible>(go, d => d.deathParticlePrefab = Build.Obj("CrystalParticles", go.transform));
        }

        [Fact]
        public void EachWeaponHitsWhatStandsInFront()
        {
            // Assigned inside the targets callback while the scene builds, so they are set once
            // Play returns.
            Tower tower = null, nearTower = null, farTower = null; Switch sw = null; Destructible crystal = null; Tower laserTower = null;
            // Device 1 cannon at x 0, device 2 gatling at x 12, device 3 howitzer at x 24, device
            // 4 laser at x 36, targets at z 12. The near tower at (29, 10) is about 5.4 from the
            // crystal, inside the blast of 7; the far tower at (24, 20) is 8 away, outside it.
            Play(_ =>
            {
                tower = Tower(new Vector3(Lane(1), 0, 12));
                sw = Switch(new Vector3(Lane(2), 0, 12));
                crystal = Crystal(new Vector3(Lane(3), 0, 12));
                nearTower = Tower(new Vector3(Lane(3) + 5, 0, 10));
                farTower = Tower(new Vector3(Lane(3), 0, 20));
                laserTower = Tower(new Vector3(Lane(4), 0, 12));
            }, cannon, gatling, howitzer, laser);

            // The first tower's hp serves as the full hp of every tower here.
            float towerHP = tower.hp;
            Say(1, "{\"action\":\"fire\"}");
            Say(1, "{\"action\":\"fire-up\"}");
            Wait(1);
            Assert.Equal(towerHP - 12, tower.hp);
            // After the hit the shell is back in the weapon's pool list as its only entry.
            Assert.Single(Tank(1).weapon.missileInstances);

            Say(2, "{\"action\":\"fire\"}");
            Wait(1);
            Say(2, "{\"action\":\"fire-up\"}");
            Wait(1);
            Assert.True(sw.hp < 30, "switch hp " + sw.hp);

            // the howitzer charges while held and fires on release; its blast reaches 7 around
            Say(3, "{\"action\":\"fire\"}");
            Wait(0.5f);
            // While held the howitzer has not fired, so the crystal still has 11.
            Assert.Equal(11, crystal.hitPoints);
            Say(3, "{\"action\":\"fire-up\"}");
            Wait(2);
            Assert.True(crystal.hitPoints <= 0, "crystal " + crystal.hitPoints);
            // The near tower takes the blast at 0.6 of 25, so 15 less.
            Assert.Equal(towerHP - 25 * 0.6f, nearTower.hp, 3);
            Assert.Equal(towerHP, farTower.hp);

            // the laser hits once a physics step: 50 a second
            Say(4, "{\"action\":\"fire\"}");
            Wait(1);
            Say(4, "{\"action\":\"fire-up\"}");
            // About 50 physics steps in 1 s give 49 to 52 hits at 0.45, so 22.05 to 23.4 damage.
            Assert.InRange(towerHP - laserTower.hp, 0.45f * 49, 0.45f * 52);
            Assert.Equal(0, Debug.exceptionCount);
        }
    

        [Fact]
        public void CannonWaitsForItsCooldownWhichTheBarAndPhoneShow()
        {
            Tower tower = null;
            Play(_ => tower = Tower(new Vector3(0, 0, 12)), cannon);
            float full = tower.hp;
            // Phones see the cannon's cooldown of 0.5 s per device through State.
            Assert.Equal(0.5f, (float)State["cooldowns"]["1"]);
            Say(1, "{\"action\":\"fire\"}");
            Say(1, "{\"action\":\"fire-up\"}");
            Wait(0.2f);
            // 0.2 s after the shot the bar is still partly filled.
            Assert.InRange(Tank(1).cooldown.fillAmount, 0.4f, 0.8f);
            // This second shot falls inside the cooldown and is lost: only one shot's 12 lands.
            Say(1, "{\"action\":\"fire\"}");
            Say(1, "{\"action\":\"fire-up\"}");
            Wait(1);
            Assert.Equal(full - 12, tower.hp);
            Assert.True(Tank(1).cooldown.fillAmount <= 0);
            // Without a fire-up the press alone fires, now that the cooldown has run out, so
            // damage reaches 24.
            Say(1, "{\"action\":\"fire\"}");
            Wait(1);
            Assert.Equal(full - 24, tower.hp);
            Assert.Equal(0, Debug.exceptionCount);
        }

        [Fact]
        public void FriendlyFireHurtsTheTankInFrontOnlyWhenTheLevelAllowsIt()
        {
            // Moves device 2's spawn 8 straight ahead of device 1 in lane 0.
            Play(start => start.playerSpawnPositions[1].localPosition = new Vector3(0, 0.6f, 8), cannon, cannon);
            Tank(1).allowFriendlyFire = false;
            Say(1, "{\"action\":\"fire\"}");
            Wait(1);
            Assert.Equal(100, Tank(2).hp);
            Assert.Single(Tank(1).weapon.missileInstances);
            Tank(1).allowFriendlyFire = true;
            Say(1, "{\"action\":\"fire\"}");
            Wait(1);
            // A friendly shell does half its 12, leaving 94.
            Assert.Equal(100 - 12 * 0.5f, Tank(2).hp);
            Assert.Equal(0, Debug.exceptionCount);
        }

        [Fact]
        public void ShellThatHitsNothingReturnsToThePoolAfterFiveSeconds()
        {
            Play(null, cannon);
            A_Weapon weapon = Tank(1).weapon;
            Say(1, "{\"action\":\"fire\"}");
            // Taken right after firing, this is the shell in flight.
            Missile shell = weapon.newMissileInstance;
            // At 4.8 s the shell is still out and the pool is empty; by 5.1 s it is inactive and
            // back as the pool's only entry.
            Wait(4.8f);
            Assert.True(shell.gameObject.activeSelf);
            Assert.Empty(weapon.missileInstances);
            Wait(0.3f);
            Assert.False(shell.gameObject.activeSelf);
            Assert.Same(shell, Assert.Single(weapon.missileInstances));
            // The next shot reuses that same object and empties the pool again.
            Say(1, "{\"action\":\"fire\"}");
            Assert.Same(shell, weapon.newMissileInstance);
            Assert.True(shell.gameObject.activeSelf);
            Assert.Empty(weapon.missileInstances);
            Assert.Equal(0, Debug.exceptionCount);
        }

        [Fact]
        public void HowitzerBlastWithoutFriendlyFirePushesATankOnce()
        {
            // Devices 2 and 3 stand at x -4 and x 4, z 11, both about 4.1 from the tower at (0,
            // 12), so each is equally far from the blast.
            Play(start =>
            {
                Tower(new Vector3(0, 0, 12));
                start.playerSpawnPositions[1].localPosition = new Vector3(-4, 0.6f, 11);
                start.playerSpawnPositions[2].localPosition = new Vector3(4, 0.6f, 11);
            }, howitzer, cannon, cannon);
            Tank(1).allowFriendlyFire = false;
            // Bo's tank has a second collider; Cy's, as far from the blast, has one
            GameObject turret = Build.Obj("Turret", Tank(2).transform, Vector3.up, "Player");
            Build.Add<BoxCollider>(turret, c => c.size = new Vector3(1, 0.5f, 1));
            Say(1, "{\"action\":\"fire\"}");
            Wait(0.5f);
            Say(1, "{\"action\":\"fire-up\"}");
            float bo = 0, cy = 0;
            // Records each tank's highest speed over 50 frames after release.
            for (int i = 0; i < 50; i++)
            {
                EngineHost.Frame();
                bo = Mathf.Max(bo, Tank(2).rb.velocity.magnitude);
                cy = Mathf.Max(cy, Tank(3).rb.velocity.magnitude);
            }
            Assert.True(cy > 0.2f, "Cy's speed " + cy);
            // A ratio near 1 means the tank with two colliders is pushed about as hard as the one
            // with a single collider.
            Assert.InRange(bo / cy, 0.8f, 1.25f);
            Assert.Equal(100, Tank(2).hp);
            Assert.Equal(0, Debug.exceptionCount);
        }

        [Fact]
        public void GatlingFallsSilentWhenItsTankDies()
        {
            Play(null, gatling, cannon);
            // The gatling's looping sound plays from an AudioSource on the weapon.
            AudioSource loop = Tank(1).weapon.GetComponent<AudioSource>();
            Say(1, "{\"action\":\"fire\"}");
            Wait(2);
            Assert.True(loop.isPlaying && Tank(1).anim.GetBool("ShootGatling"));
            Say(1, "{\"action\":\"self-destruct\"}");
            Wait(0.5f);
            Assert.True(Tank(1).dead);
            Assert.False(loop.isPlaying);
            Assert.False(Tank(1).anim.GetBool("ShootGatling"));
            Assert.Equal(0, Debug.exceptionCount);
        }

        [Fact]
        public void CoinTagNamesItsValue()
        {
            Play(_ => LevelScene.Coin(new Vector3(0, 0.6f, 5)).gameObject.tag = "Coin2", cannon);
            // The tag's suffix indexes these arrays: Coin2 is worth valuePerCoin[2] = 5 and plays
            // the third particle system.
            Tank(1).valuePerCoin = new[] { 1, 1, 5 };
            Tank(1).coinPickupParticles = Templates.Particles(Tank(1).transform, "CoinParticles", 3);
            Say(1, "{\"action\":\"accelerate\"}");
            Assert.True(EngineHost.RunUntil(() => Tank(1).coinsCollectedInLevel > 0, 5));
            Say(1, "{\"action\":\"accelerate-up\"}");
            Assert.Equal(5, Tank(1).coinsCollectedInLevel);
            Assert.True(Tank(1).coinPickupParticles[2].isPlaying);
            Assert.Equal(0, Debug.exceptionCount);
        }

        [Fact]
        public void WeaponPickupSwapsTheTanksWeapon()
        {
            WeaponPickup pickup = null;
            Play(_ => pickup = CombatParts.WeaponPickup(Tile(), new Vector3(0, 0.6f, 6), laser), cannon);
            Say(1, "{\"action\":\"accelerate\"}");
            // The tank drives forward until the pickup 6 ahead is deactivated; the wait's result
            // is not checked, so the type check below catches a miss.
            EngineHost.RunUntil(() => !pickup.gameObject.activeSelf, 5);
            Say(1, "{\"action\":\"accelerate-up\"}");
            Assert.IsType<Laser>(Tank(1).weapon);
            // The swap is saved as device 1's preferredWeapon, here 3.
            Assert.Equal(laser, (int)State["vehicleData"]["1"]["preferredWeapon"]);
            Assert.Equal(0, Debug.exceptionCount);
        }
    

        /// <summary>The arena's part: PvPLogic with its panels, start points, one
        /// pickup of each kind for its spawn loops, and a howitzer pickup the test puts down.</summary>
        static GameObject Arena()
        {
            // Four countdown clips, each left null.
            GameLogic logic = Find<GameLogic>();
            logic.sfx.levelTriggerCountdown = new AudioClip[4];
            Level.StartPositions(null, "StartPositions", new Vector3(0, 0.6f, -30));
            // A health pickup and a cannon pickup stand far apart at (50, 50) and (-50, 50); the
            // howitzer pickup waits inactive at the origin.
            Build.Add<Coin>(CombatParts.Pickup(Tile(), "HealthUp", new Vector3(50, 0.6f, 50), "HealthUp"));
            CombatParts.WeaponPickup(Tile(), new Vector3(-50, 0.6f, 50), cannon);
            GameObject howitzerPickup = CombatParts.WeaponPickup(Tile(), Vector3.zero, howitzer).gameObject;
            howitzerPickup.SetActive(false);
            // Six UI boxes, each with one background slot per player colour.
            var boxes = Enumerable.Range(0, 6).Select(i => Build.Child<PvPIngameUIBox>(logic.transform, "PlayerUIBox" + i, default,
                b => b.backgroundsByColorIndex = new Sprite[Templates.playerColors.Length])).ToArray();
            Build.Add<PvPLogic>(logic.gameObject, p => { p.gl = logic; p.playerUIBoxes = boxes; p.modeTextsLeft = p.modeTextsRight = new UnityEngine.UI.Text[0]; });
            return howitzerPickup;
        }

        [Fact]
        public void ArenaHowitzerHurtsTheTankInFrontAndItsShooterLess()
        {
            GameObject pickup = null;
            Play("WeaponArena", _ => pickup = Arena(), cannon, cannon);
            // The test waits 4 s after the start so input is allowed before the pickup is placed.
            Say(1, "{\"action\":\"pvp-start\"}");
            Wait(4);
            Assert.True(gl.allowInput);
            // Placing the active pickup on tank 1 swaps its weapon within 0.2 s.
            pickup.transform.position = Tank(1).transform.position;
            pickup.SetActive(true);
            Wait(0.2f);
            Assert.IsType<Howitzer>(Tank(1).weapon);
            // Device 2's tank is put 5 ahead of device 1, in its line of fire.
            Tank(2).transform.position = Tank(1).transform.position + Tank(1).transform.forward * 5;
            Say(1, "{\"action\":\"fire\"}");
            Say(1, "{\"action\":\"fire-up\"}");
            Wait(1);
            // arena weapons are level 1 (30); the direct hit counts 1.5 times, the blast on the shooter 0.75
            Assert.Equal(62 - 30 * 1.5f, Tank(2).hp, 3);
            Assert.Equal(62 - 30 * 0.6f * 0.75f, Tank(1).hp, 3);
            Assert.Equal(0, Debug.exceptionCount);
        }
    }
}
