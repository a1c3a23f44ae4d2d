/*
 * Plays puzzle pieces end to end with real tanks. Play registers a scene that lays ground, the
 * common game logic, a start tile and the caller's parts, then loads it and waits until input is
 * allowed. The parts run during the load, so the locals they assign can only be used after Play
 * returns. Players act through JSON messages sent with Say, wrapped by Turn, Drive and Fire. Some
 * tests call switch, trigger and measurer methods directly to check exact numbers.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class PuzzleTests : GameTest
    {
        /// <summary>
        /// Set by Level.Common inside the scene builder; Play waits until it is non-null.
        /// </summary>
        GameLogic gl;

        /// <summary>A level floor with the start tile and the given parts; the players dropped in.</summary>
        void Play(Action parts, params string[] names)
        {
            ToOverview(names);
            SceneManager.RegisterScene("Puzzles", 20, () =>
            {
                LevelScene.Ground(Vector3.zero, 200);
                Level.Common(out gl);
                LevelScene.StartTile(Vector3.zero);
                parts();
            });
            SceneController.instance.LoadSceneWithDelay("Puzzles");
            Assert.True(EngineHost.RunUntil(() => gl != null && gl.allowInput, 20));
        }

        /// <summary>
        /// Looks the tank up by device id. The tests take devices 1, 2 and 3 to be the names passed
        /// to Play, in order.
        /// </summary>
        Vehicle Tank(int device) => gl.playerVehiclesByDeviceId[device];

        /// <summary>Joystick to the degree (-90 ahead, 90 back, 180 left, 0 right) until the tank has turned.</summary>
        void Turn(int device, float degree)
        {
            Say(device, "{\"action\":\"move\",\"joystick_left\":{\"position\":{\"degree\":" + degree + "}}}");
            // 0.8 s lets the tank finish turning before the next command.
            Wait(0.8f);
        }

        void Drive(int device, float degree, float seconds)
        {
            Turn(device, degree);
            Say(device, "{\"action\":\"accelerate\"}");
            Wait(seconds);
            Say(device, "{\"action\":\"accelerate-up\"}");
        }

        /// <summary>
        /// Each shot waits up to 5 s for the weapon to be ready, then presses and releases fire.
        /// The last second lets the missiles land.
        /// </summary>
        void Fire(int device, int shots)
        {
            for (int i = 0; i < shots; i++)
            {
                Assert.True(EngineHost.RunUntil(() => Tank(device).weapon.canShoot, 5));
                Say(device, "{\"action\":\"fire\"}");
                Say(device, "{\"action\":\"fire-up\"}");
            }
            Wait(1);
        }

        /// <summary>
        /// Reads the element's open state from its Animator's "Open" bool.
        /// </summary>
        static bool Open(A_InteractiveElement e) => e.GetComponent<Animator>().GetBool("Open");

        [Fact]
        public void TanksShootSwitchesStandOnTriggersAndMeetTheHazards()
        {
            Int_SimpleDoor door = null, timed = null;
            Int_Bridge bridge = null;
            Int_RespawnSwitch respawn = null;
            SpikeTrap spikes = null;
            Destructible crystal = null;
            Booster booster = null;
            Play(() =>
            {
                door = PuzzleParts.SimpleDoor(new Vector3(-40, 0, 0));
                PuzzleParts.Switch(door, new Vector3(22, 1, 0));
                timed = PuzzleParts.SimpleDoor(new Vector3(40, 0, 0), true);
                PuzzleParts.Switch(timed, new Vector3(-38, 1, 0));
                crystal = PuzzleParts.Crystal<Destructible>(new Vector3(-10, 1, -8), 2);
                bridge = PuzzleParts.Bridge(new Vector3(-8, 0, 30));
                PuzzleParts.MultiTrigger(bridge, new Vector3(0, 0, -18), new Vector3(12, 2, 6));
                Int_LaserBarrier laser = PuzzleParts.LaserBarrier(new Vector3(-8, 0, 12.5f), 20, 0.2f);
                PuzzleParts.Switch(laser, new Vector3(3, 1, 10));
                respawn = PuzzleParts.RespawnSwitch(new Vector3(-16, 0, 13), gl);
                spikes = PuzzleParts.SpikeTrap(respawn.playerSpawnTransforms[0].position, trapTimeMode.RHYTHM, 0.5f);
                booster = PuzzleParts.Booster(new Vector3(4, 0, 13), 90);
            }, "Ann", "Bo");
            Vehicle ann = Tank(1), bo = Tank(2);

            // Ann shoots the switch on her left until its door opens; Bo the timed one on his right.
            Turn(1, 180);
            Turn(2, 0);
            // One hit is not enough to finish the plain door's switch; the second shot opens the
            // door.
            Fire(1, 1);
            Assert.False(Open(door));
            Fire(1, 1);
            Fire(2, 2);
            Assert.True(Open(door));
            Assert.True(Open(timed));
            // Three seconds later the plain door is still open while the timed one has closed
            // again.
            Wait(3);
            Assert.True(Open(door));
            Assert.False(Open(timed));

            // A crystal behind Ann breaks and shows its coins.
            Turn(1, 90);
            Fire(1, 1);
            Assert.All(crystal.coins, c => Assert.True(c.gameObject.activeSelf));

            // Both drive onto the multi trigger: the bridge appears and stays when Ann backs off.
            // The laser across the trigger hurts the nearest tank in its beam.
            Turn(1, -90);
            Turn(2, -90);
            Say(1, "{\"action\":\"accelerate\"}");
            Say(2, "{\"action\":\"accelerate\"}");
            Wait(1.5f);
            Say(1, "{\"action\":\"accelerate-up\"}");
            Say(2, "{\"action\":\"accelerate-up\"}");
            Wait(1);
            Assert.True(Open(bridge));
            Assert.True(bridge.bridgeCollider.enabled);
            // The laser has hurt Ann, the nearest tank in its beam, and left Bo untouched.
            Assert.True(ann.hp < ann.fullHP);
            Assert.Equal(bo.fullHP, bo.hp);
            // Ann backs off the trigger; the untimed bridge stays.
            Drive(1, 90, 1.5f);
            Wait(0.5f);
            Assert.True(Open(bridge));
            float hp = bo.hp;
            Assert.True(hp < bo.fullHP);
            // Bo's shots at the laser's switch stop the damage, so his hp then holds.
            Fire(2, 2);
            hp = bo.hp;
            Wait(1);
            Assert.Equal(hp, bo.hp);

            // Ann dies; Bo shoots the respawn antenna: the ship brings Ann back and heals Bo.
            Say(1, "{\"action\":\"self-destruct\"}");
            Wait(2.5f);
            Assert.False(ann.gameObject.activeSelf);
            Turn(2, 180);
            // Four shots finish the respawn switch, which brings Ann back at its spawn point and
            // heals Bo.
            Fire(2, 4);
            Wait(3);
            Assert.False(ann.dead);
            Assert.True(ann.gameObject.activeSelf);
            Assert.Equal(respawn.playerSpawnTransforms[0].position.x, ann.transform.position.x, 1);
            Assert.Equal(bo.fullHP, bo.hp);

            // Ann came down on a spike trap: hurt while the spikes are up, not while down.
            Animator spikesAnim = spikes.GetComponentInChildren<Animator>();
            // Waits for the spikes to rise and then to fall, then checks that no damage lands
            // while they are down.
            Assert.True(EngineHost.RunUntil(() => spikesAnim.GetBool("attack"), 3));
            Assert.True(EngineHost.RunUntil(() => !spikesAnim.GetBool("attack"), 2));
            hp = ann.hp;
            Assert.True(hp < ann.fullHP);
            Wait(0.5f);
            Assert.Equal(hp, ann.hp);

            // Bo drives onto the booster and lets go: it keeps pushing him along.
            Turn(2, 0);
            Say(2, "{\"action\":\"accelerate\"}");
            Assert.True(EngineHost.RunUntil(() => booster.particles.isPlaying, 3));
            Say(2, "{\"action\":\"accelerate-up\"}");
            Wait(0.3f);
            // Half a second after letting go, the booster is still pushing Bo along +x.
            Assert.True(bo.rb.velocity.x > 5);
            Assert.Equal(0, Debug.exceptionCount);
        }

        [Fact]
        public void ComboDoorOpensOnlyWhenAllItsSwitchesAreDoneItsLockFollowingTheCount()
        {
            Int_ComboDoor door = null;
            Switch first = null, second = null;
            Play(() =>
            {
                door = PuzzleParts.ComboDoor(new Vector3(0, 0, 30));
                first = PuzzleParts.Switch(door, new Vector3(-4, 1, 0));
                second = PuzzleParts.Switch(door, new Vector3(4, 1, 0));
            }, "Ann");
            Animator anim = door.GetComponent<Animator>();
            // openLock counts the finished switches, and the centre fill shows how much of the
            // switches' combined hp has been drained.
            first.HitByMissile(12);
            Assert.Equal(0, anim.GetInteger("openLock"));
            Assert.Equal(0.3f, door.centerFillImage.fillAmount, 3);
            first.HitByMissile(12);
            first.HitByMissile(12);
            Assert.Equal(1, anim.GetInteger("openLock"));
            // Extra damage does not push a switch's hp below 0.
            Assert.Equal(0, first.hp);
            Assert.True(door.doorCollider.enabled);
            second.HitByMissile(25);
            Assert.Equal(2, anim.GetInteger("openLock"));
            // The door's collider turns off only once both switches are done.
            Assert.False(door.doorCollider.enabled);
            Assert.Equal(2, door.activatedActivators.Count);
            Assert.Equal(0, Debug.exceptionCount);
        }

        [Fact]
        public void TimedSwitchFallsBackAfterItsTimeCountedFromTheLastHit()
        {
            Int_SimpleDoor door = null;
            Switch sw = null;
            Play(() => { door = PuzzleParts.SimpleDoor(new Vector3(0, 0, 30), true); sw = PuzzleParts.Switch(door, new Vector3(0, 1, -4)); }, "Ann");
            sw.HitByMissile(10);
            // Slow ticking starts with the first hit on a timed switch.
            Assert.True(door.slowTickingSource.isPlaying);
            Wait(1.5f);
            // This hit finishes the switch, and the fall-back time counts from here: the door must
            // still be open 1.9 s later and closed within 0.7 s more.
            sw.HitByMissile(10);
            Assert.True(Open(door));
            Wait(1.9f);
            Assert.True(Open(door));
            Assert.Equal(0, sw.hp);
            Assert.True(EngineHost.RunUntil(() => !Open(door), 0.7f));
            // Falling back refills the switch's hp and clears its activated state.
            Assert.Equal(sw.fullHP, sw.hp);
            Assert.False(sw.isActivated);
            Assert.False(door.slowTickingSource.isPlaying || door.fastTickingSource.isPlaying);
            Assert.Equal(0, Debug.exceptionCount);
        }

        [Fact]
        public void MultiTriggerNeedsEveryPlayerEachDrainingAnEqualShare()
        {
            Int_Bridge bridge = null, timedBridge = null;
            MultiTrigger mt = null, timedMt = null;
            Play(() =>
            {
                bridge = PuzzleParts.Bridge(new Vector3(0, 0, 30));
                mt = PuzzleParts.MultiTrigger(bridge, new Vector3(0, 0, -10), new Vector3(8, 2, 4));
                timedBridge = PuzzleParts.Element<Int_Bridge>("TimedBridge", new Vector3(30, 0, 30), true, b => b.bridgeCollider = Build.Add<BoxCollider>(Build.Obj("Deck", b.transform)));
                timedMt = PuzzleParts.MultiTrigger(timedBridge, new Vector3(0, 0, -10), new Vector3(8, 2, 4));
            }, "Ann", "Bo", "Cy");
            Vehicle ann = Tank(1), bo = Tank(2), cy = Tank(3);
            // The tile set shown is chosen by player count, and index 2 is the one for three
            // players.
            Assert.True(mt.tilesPerPlayerNumber[2].activeSelf);
            Assert.False(mt.tilesPerPlayerNumber[1].activeSelf);
            mt.PlayerEntersTrigger(ann);
            // A second entry by the same tank changes nothing: each tank inside drains one equal
            // share, 60 then 30.
            mt.PlayerEntersTrigger(ann);
            Assert.Equal(60, mt.hp, 3);
            mt.PlayerEntersTrigger(bo);
            Assert.Equal(30, mt.hp, 3);
            // One tile per tank inside is lit blue; the others keep the off material.
            Assert.Equal("triggerOnMatBlue", mt.tilesRenderers[1].materials[0].name);
            Assert.Equal("triggerOffMat", mt.tilesRenderers[2].materials[0].name);
            // A tank that leaves gives its share back.
            mt.PlayerLeavesTrigger(bo);
            Assert.Equal(60, mt.hp, 3);
            Assert.False(Open(bridge));
            mt.PlayerEntersTrigger(bo);
            mt.PlayerEntersTrigger(cy);
            Assert.True(Open(bridge));
            // Once activated, the untimed trigger stays on after a tank leaves.
            mt.PlayerLeavesTrigger(cy);
            Wait(4);
            Assert.True(mt.isActivated);
            Assert.True(bridge.bridgeCollider.enabled);

            foreach (Vehicle v in new[] { ann, bo, cy }) timedMt.PlayerEntersTrigger(v);
            Assert.True(Open(timedBridge));
            // The timed bridge stays for about 1.9 s after a tank leaves and then hides within 2 s
            // more.
            timedMt.PlayerLeavesTrigger(cy);
            Wait(1.9f);
            Assert.True(timedBridge.bridgeCollider.enabled);
            Assert.True(EngineHost.RunUntil(() => !timedBridge.bridgeCollider.enabled, 2));
            Assert.Equal("Bridge_hidden", timedBridge.GetComponent<Animator>().currentState);
            Assert.Equal(0, Debug.exceptionCount);
        }

        [Fact]
        public void SingleTriggerStartsAPlatformThatCarriesTheTankBetweenItsEnds()
        {
            Int_MovingPlatform platform = null;
            Play(() =>
            {
                platform = PuzzleParts.MovingPlatform(new Vector3(-10, 0, 7), 12, true);
                PuzzleParts.SingleTrigger(platform, new Vector3(0, 0, 0));
            }, "Ann");
            Vehicle ann = Tank(1);
            Wait(1);
            // The platform waits at its start until the trigger is driven over.
            Assert.Equal(0, platform.platform.localPosition.z);
            Drive(1, -90, 0.8f);
            Assert.True(EngineHost.RunUntil(() => platform.platform.localPosition.z > 0, 2));
            // While riding, the tank is parented to the moving platform.
            Assert.Equal(platform.platform, ann.transform.parent);
            float z = ann.transform.position.z;
            Assert.True(EngineHost.RunUntil(() => platform.platform.localPosition.z >= 12, 4));
            // The ride has carried the tank more than 8 of the platform's 12 units.
            Assert.True(ann.transform.position.z > z + 8);
            Wait(1.5f);
            // After reaching its far end the platform turns back.
            Assert.True(platform.platform.localPosition.z < 12);
            Assert.Equal(0, Debug.exceptionCount);
        }

        [Fact]
        public void SpikePatternWrapsAndTheDpsTargetAveragesAfterItsFirstSecond()
        {
            SpikeTrap trap = null;
            DPSMeasurer dps = null;
            Play(() =>
            {
                trap = PuzzleParts.SpikeTrap(new Vector3(20, 0, 20), trapTimeMode.PATTERN, 1, 0.5f, 2f);
                dps = PuzzleParts.Crystal<DPSMeasurer>(new Vector3(-20, 1.5f, 20));
            }, "Ann");
            Animator anim = trap.GetComponentInChildren<Animator>();
            var rises = new System.Collections.Generic.List<float>();
            bool up = anim.GetBool("attack");
            // Polls every frame and records each time "attack" turns on.
            while (rises.Count < 4)
            {
                EngineHost.Frame();
                if (anim.GetBool("attack") && !up) rises.Add(Time.time);
                up = anim.GetBool("attack");
            }
            // Each gap is the activation (0.7 s warning and 1 s up) plus the next pattern wait:
            // 0.5 s and 2 s in turn.
            float[] gaps = { rises[1] - rises[0], rises[2] - rises[1], rises[3] - rises[2] };
            // Which of the two gaps comes first depends on where the pattern was when polling
            // began, hence the min and max. The third gap equals the first because the pattern
            // wraps.
            Assert.Equal(2.2f, Mathf.Min(gaps[0], gaps[1]), 1);
            Assert.Equal(3.7f, Mathf.Max(gaps[0], gaps[1]), 1);
            Assert.Equal(gaps[0], gaps[2], 1);

            // This hit and the next both fall within the first second after the first hit, so the
            // measurer still reports 0.
            dps.GetHitByMissile(10);
            Wait(0.5f);
            dps.GetHitByMissile(10);
            Assert.Equal(0, dps.damagePerSecond);
            Wait(1.5f);
            dps.GetHitByMissile(10);
            // 30 damage spread over the 2 s since the first hit gives 15.
            Assert.Equal(15, dps.damagePerSecond, 0);
            // After a reset the window restarts at the next hit: 10 damage over 1.5 s gives about
            // 6.7.
            dps.Reset();
            Wait(3);
            dps.GetHitByMissile(5);
            Wait(1.5f);
            dps.GetHitByMissile(5);
            Assert.Equal(10 / 1.5f, dps.damagePerSecond, 0);
            Assert.Equal(0, Debug.exceptionCount);
        }
    }
}
