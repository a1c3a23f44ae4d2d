using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class PuzzleTests : GameTest
    {
        GameLogic gl;
        public PuzzleTests() { var w = new System.IO.StreamWriter("/tmp/pz/log.txt") { AutoFlush = true }; Console.SetError(w); }

        /// <summary>A level floor with the start tile, the given parts on it, the players dropped in.</summary>
        void Play(Action parts, params string[] names)
        {
            ToOverview(names);
            SceneManager.RegisterScene("Puzzles", 20, () =>
            {
                OverviewScene.Ground(new Vector3(0, -0.5f, 0), new Vector3(200, 1, 200));
                Level.Common(out gl);
                GameObject tile = Build.Obj("StartTile", null, default, "StartTile");
                var pts = Enumerable.Range(0, 6).Select(i => Build.Obj("Spawn" + i, tile.transform, new Vector3(i * 4 - 10, 0.6f, 0)).transform).ToArray();
                Build.Add<LevelElementStart>(tile, s => s.playerSpawnPositions = pts);
                parts();
            });
            SceneController.instance.LoadSceneWithDelay("Puzzles");
            Assert.True(EngineHost.RunUntil(() => gl != null && gl.allowInput, 20));
        }

        Vehicle Tank(int device) => gl.playerVehiclesByDeviceId[device];

        void Drive(int device, float degree, float seconds)
        {
            Say(device, "{\"action\":\"move\",\"joystick_left\":{\"position\":{\"degree\":" + degree + "}}}");
            Wait(0.8f);
            Say(device, "{\"action\":\"accelerate\"}");
            Wait(seconds);
            Say(device, "{\"action\":\"accelerate-up\"}");
        }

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

        void Log(string m) => Console.Error.WriteLine("@@ " + m);
        void Turn(int device, float degree) { Say(device, "{\"action\":\"move\",\"joystick_left\":{\"position\":{\"degree\":" + degree + "}}}"); }

        [Fact]
        public void Explore()
        {
            Int_SimpleDoor door = null, timed = null;
            Int_Bridge bridge = null;
            Int_LaserBarrier laser = null;
            Int_RespawnSwitch respawn = null;
            SpikeTrap spikes = null;
            Destructible crystal = null;
            Play(() =>
            {
                door = PuzzleParts.SimpleDoor(new Vector3(-40, 0, 0));
                PuzzleParts.Switch(door, new Vector3(22, 1, 0));
                timed = PuzzleParts.SimpleDoor(new Vector3(40, 0, 0), true);
                PuzzleParts.Switch(timed, new Vector3(-38, 1, 0));
                crystal = PuzzleParts.Crystal<Destructible>(new Vector3(-10, 1.5f, -8), 2);
                bridge = PuzzleParts.Bridge(new Vector3(-8, 0, 30));
                PuzzleParts.MultiTrigger(bridge, new Vector3(0, 0, -18), new Vector3(12, 2, 6));
                laser = PuzzleParts.LaserBarrier(new Vector3(-8, 0, 12.5f), 20, 0.2f);
                PuzzleParts.Switch(laser, new Vector3(3, 1, 10));
                respawn = PuzzleParts.RespawnSwitch(new Vector3(-16, 0, 13), gl);
                spikes = PuzzleParts.SpikeTrap(respawn.transform.position + new Vector3(-8, 0, -6), trapTimeMode.RHYTHM, 0.5f);
                PuzzleParts.Booster(new Vector3(4, 0, 13), 90);
            }, "Ann", "Bo");
            Vehicle a = Tank(1), b = Tank(2);
            Animator doorAnim = door.GetComponent<Animator>(), timedAnim = timed.GetComponent<Animator>();
            Turn(1, 180); Turn(2, 0);
            Wait(1);
            Log("A " + a.transform.position + a.transform.forward + " B " + b.transform.position + b.transform.forward);
            Fire(1, 2); Fire(2, 2);
            Log("door " + doorAnim.GetBool("Open") + " timed " + timedAnim.GetBool("Open"));
            Wait(3);
            Log("door " + doorAnim.GetBool("Open") + " timed " + timedAnim.GetBool("Open"));
            Turn(1, 90);
            Wait(1);
            Fire(1, 1);
            Log("crystal " + crystal.coins.Count(c => c.gameObject.activeSelf));
            Turn(1, -90); Turn(2, -90);
            Wait(1);
            Say(1, "{\"action\":\"accelerate\"}"); Say(2, "{\"action\":\"accelerate\"}");
            Wait(1.5f);
            Say(1, "{\"action\":\"accelerate-up\"}"); Say(2, "{\"action\":\"accelerate-up\"}");
            Wait(1);
            Log("A " + a.transform.position + " B " + b.transform.position + " bridge " + bridge.GetComponent<Animator>().GetBool("Open") + " hp " + a.hp + " " + b.hp);
            Drive(1, 90, 1.5f);
            Wait(1);
            Log("A " + a.transform.position + " B " + b.transform.position + " bridge " + bridge.GetComponent<Animator>().GetBool("Open") + " hp " + a.hp + " " + b.hp);
            Fire(2, 2);
            Log("B " + b.transform.position + " hp " + b.hp);
            Wait(1);
            Log("B " + b.transform.position + " hp " + b.hp);
            Say(1, "{\"action\":\"self-destruct\"}");
            Wait(2.5f);
            Log("A dead " + a.dead + " active " + a.gameObject.activeSelf);
            Turn(2, 180);
            Wait(1);
            Fire(2, 4);
            Wait(3);
            Log("A dead " + a.dead + " active " + a.gameObject.activeSelf + " pos " + a.transform.position + " hp " + a.hp + " B hp " + b.hp + " full " + b.fullHP);
            Wait(3);
            Log("A hp " + a.hp + " in " + spikes.playersInDamageTrigger.Count + " attack " + spikes.GetComponentInChildren<Animator>().GetBool("attack") + " input " + gl.allowInput + " B acc " + b.driver.accelerating + " grounded " + b.driver.isGrounded + " ts " + Time.timeScale);
            Drive(2, 0, 1.5f);
            Log("B " + b.transform.position + " v " + b.rb.velocity);
            Wait(1);
            Log("B " + b.transform.position + " v " + b.rb.velocity);
            Assert.Equal(0, Debug.exceptionCount);
        }
    }
}
