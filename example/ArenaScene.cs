// The PvP arena (Arena2): the GameLogic object with PvPLogic, its six player panels, mode texts and
// images, countdown texts, shuffled start points, health and weapon pickups, the arena tank.
using UnityEngine;
using UnityEngine.UI;

public static class ArenaScene
{
    public static void Build()
    {
        OverviewScene.Ground(new Vector3(0, -0.5f, 0), new Vector3(200, 1, 200));
        Level.Common(out GameLogic gl);
        Level.StartPositions(null, "StartPositions", new Vector3(0, 0.6f, 0));

        // The arena tank: hit by shells (tag), friendly fire, a particle slot for each weapon pickup
        // and for the health pickup (slot 3).
        Transform tank = gl.playerPrefab.transform.GetChild(0);
        tank.tag = "Player";
        Vehicle v = tank.GetComponent<Vehicle>();
        v.allowFriendlyFire = true;
        v.coinPickupParticles = Particles(tank, "PickupParticles", 4);
        v.weaponPickupParticles = Particles(tank, "WeaponParticles", 4);
        gl.sfx.levelTriggerCountdown = new AudioClip[] { new AudioClip(), new AudioClip(), new AudioClip(), new AudioClip() };

        GameObject pickups = global::Build.Obj("Pickups");
        for (int i = 0; i < 3; i++)
        {
            GameObject h = Pickup(pickups.transform, "HealthUp" + i, new Vector3(i * 20 - 20, 0.6f, 20), "HealthUp");
            global::Build.Add<Animator>(global::Build.Obj("Model", h.transform));
            global::Build.Add<Coin>(h);
        }
        for (int i = 0; i < 2; i++)
        {
            GameObject w = Pickup(pickups.transform, "WeaponPickup" + i, new Vector3(i * 40 - 20, 0.6f, -20), "WeaponPickup");
            global::Build.Add<WeaponPickup>(w, p =>
            {
                p.randomizeWeaponInt = true;
                p.weaponModels = new GameObject[4];
                p.fxGameObjects = new GameObject[4];
                for (int k = 0; k < 4; k++) { p.weaponModels[k] = global::Build.Obj("Model" + k, w.transform); p.fxGameObjects[k] = global::Build.Obj("Fx" + k, w.transform); }
            });
        }

        GameObject canvas = global::Build.Obj("PvPCanvas");
        var boxes = new PvPIngameUIBox[6];
        for (int i = 0; i < boxes.Length; i++)
            boxes[i] = global::Build.Child<PvPIngameUIBox>(canvas.transform, "PlayerUIBox" + i, default, b =>
            {
                b.backgroundsByColorIndex = new Sprite[Templates.playerColors.Length];
                for (int k = 0; k < b.backgroundsByColorIndex.Length; k++) b.backgroundsByColorIndex[k] = new Sprite { name = "Background" + k };
            });
        global::Build.Add<PvPLogic>(gl.gameObject, p =>
        {
            p.gl = gl;
            p.pvpCanvas = global::Build.Add<Canvas>(canvas);
            p.playerUIBoxes = boxes;
            p.modeTextsLeft = Texts(canvas.transform, "ModeTextLeft");
            p.modeTextsRight = Texts(canvas.transform, "ModeTextRight");
            p.textActive = Color.white;
            p.textInactive = Color.grey;
        });
    }

    static GameObject Pickup(Transform parent, string name, Vector3 position, string tag)
    {
        GameObject go = global::Build.Obj(name, parent, position, tag);
        global::Build.Add<BoxCollider>(go, c => { c.size = new Vector3(2, 2, 2); c.isTrigger = true; });
        return go;
    }

    static ParticleSystem[] Particles(Transform parent, string name, int count)
    {
        var ps = new ParticleSystem[count];
        for (int i = 0; i < count; i++) ps[i] = global::Build.Obj(name + i, parent).AddComponent<ParticleSystem>();
        return ps;
    }

    static Text[] Texts(Transform parent, string name) =>
        new[] { global::Build.Child<Text>(parent, name + "0"), global::Build.Child<Text>(parent, name + "1") };
}
