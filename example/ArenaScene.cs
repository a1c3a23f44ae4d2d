// The PvP arena (Arena2): the GameLogic object with PvPLogic, its six player panels, mode texts and
// images, countdown texts, shuffled start points, health and weapon pickups, the arena tank.
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the PvP arena in code. Build lays the ground, then creates the shared level objects
/// through Level.Common and works on the GameLogic it returns. It adapts the player tank template,
/// places the health and weapon pickups, and adds PvPLogic to the GameLogic object with the canvas,
/// the six player boxes and the mode texts. Level.Common must run before everything after it, since
/// those steps read the GameLogic it hands back.
/// </summary>
public static class ArenaScene
{
    public static void Build()
    {
        OverviewScene.Ground(new Vector3(0, -0.5f, 0), new Vector3(200, 1, 200));
        Level.Common(out GameLogic gl);
        // A null parent puts the start positions at the scene root: one StartPositionParent 0.6
        // up, with the default six spawns 4 apart from x -10 to 10.
        Level.StartPositions(null, "StartPositions", new Vector3(0, 0.6f, 0));

        // The arena tank: hit by shells (tag), a particle slot for the health pickup (slot 3).
        Transform tank = gl.playerPrefab.transform.GetChild(0);
        tank.tag = "Player";
        tank.GetComponent<Vehicle>().coinPickupParticles = Templates.Particles(tank, "PickupParticles", 4);
        // Overwrites the countdown array with four blank clips, whatever the SFX controller held
        // after it was built.
        gl.sfx.levelTriggerCountdown = new AudioClip[] { new AudioClip(), new AudioClip(), new AudioClip(), new AudioClip() };

        GameObject pickups = global::Build.Obj("Pickups");
        // Three health pickups at x -20, 0 and 20 on z 20, each with an animated Model child and a
        // Coin script on the trigger object.
        for (int i = 0; i < 3; i++)
        {
            GameObject h = CombatParts.Pickup(pickups.transform, "HealthUp" + i, new Vector3(i * 20 - 20, 0.6f, 20), "HealthUp");
            global::Build.Add<Animator>(global::Build.Obj("Model", h.transform));
            global::Build.Add<Coin>(h);
        }
        // Two weapon pickups at x -20 and 20 on z -20, built with weaponInt 0 and
        // randomizeWeaponInt switched on.
        for (int i = 0; i < 2; i++) CombatParts.WeaponPickup(pickups.transform, new Vector3(i * 40 - 20, 0.6f, -20), 0, true);

        GameObject canvas = global::Build.Obj("PvPCanvas");
        var boxes = new PvPIngameUIBox[6];
        for (int i = 0; i < boxes.Length; i++)
            boxes[i] = global::Build.Child<PvPIngameUIBox>(canvas.transform, "PlayerUIBox" + i, default, b =>
            {
                // One background sprite per player color, so the array length follows
                // Templates.playerColors.
                b.backgroundsByColorIndex = new Sprite[Templates.playerColors.Length];
                for (int k = 0; k < b.backgroundsByColorIndex.Length; k++) b.backgroundsByColorIndex[k] = new Sprite { name = "Background" + k };
            });
        // Runs after all six boxes exist and Build.Child has filled their fields, so each crown
        // image can be hidden.
        foreach (PvPIngameUIBox b in boxes) b.crownImage.enabled = false;
        global::Build.Add<PvPLogic>(gl.gameObject, p =>
        {
            p.gl = gl;
            // The Canvas goes onto the PvPCanvas object only now, after the player boxes were
            // already parented to it.
            p.pvpCanvas = global::Build.Add<Canvas>(canvas);
            p.playerUIBoxes = boxes;
            p.modeTextsLeft = Texts(canvas.transform, "ModeTextLeft");
            p.modeTextsRight = Texts(canvas.transform, "ModeTextRight");
            p.textActive = Color.white;
            p.textInactive = Color.grey;
        });
    }

    /// <summary>
    /// Two texts per side under the canvas, named with the suffixes 0 and 1.
    /// </summary>
    static Text[] Texts(Transform parent, string name) =>
        new[] { global::Build.Child<Text>(parent, name + "0"), global::Build.Child<Text>(parent, name + "1") };
}
