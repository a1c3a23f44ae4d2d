// The hub objects of the level overview: level pads, the level barrier, the paywall with its five
// positions, the garage door and a hint sign. Tanks spawn around (80, 0, 0); each part lies a
// short drive away: the _TestLevel pad north, the arena pad south, the garage east, the paywall
// west, the hint sign south-west.
using UnityEngine;

/// <summary>
/// Places the overview hub's interactive objects and returns the level pads, with their scene names
/// in the same order through the out parameter. Build needs Level.Common to have run first, because
/// it finds the GameLogic and LevelBuilder with FindObjectOfType and uses both without a null
/// check. Pad and Trigger give each part tagged sphere triggers, and PayWall ties the test pad to
/// the paywall positions.
/// </summary>
public static class OverviewHub
{
    /// <summary>
    /// The level index the garage pad writes into overwriteVALevelIndex; it lies within the twenty
    /// start-position groups (0 to 19) that OverviewScene builds.
    /// </summary>
    public const int garageReturnIndex = 18;

    public static LevelSelectionTrigger[] Build(out string[] levelNames)
    {
        var gl = Object.FindObjectOfType<GameLogic>();
        // Six enter sounds and four countdown sounds replace the clips on the scene's SFX
        // controller.
        gl.sfx.enterTrigger = Clips("EnterTrigger", 6);
        gl.sfx.levelTriggerCountdown = Clips("Countdown", 4);

        LevelSelectionTrigger testPad = Pad("LevelPad_TestLevel", new Vector3(82, 0, 20));
        LevelSelectionTrigger garagePad = Pad("GaragePad", new Vector3(112, 0, 0));
        // countdownTM is set to null after Build.Add, so the garage pad keeps none.
        garagePad.countdownTM = null;
        garagePad.overwriteVALevelIndex = garageReturnIndex;
        LevelSelectionTrigger arenaPad = Pad("ArenaPad", new Vector3(80, 0, -20));
        var pads = new[] { testPad, garagePad, arenaPad };
        // Names match the pads by index; for example pads[1], the garage pad, maps to
        // VehicleAssembly.
        levelNames = new[] { "_TestLevel", "VehicleAssembly", "Arena2" };
        // All three pads are added to the LevelBuilder's list of interactives that depend on the
        // player number.
        Object.FindObjectOfType<LevelBuilder>().interactivesDependentOnPlayerNumber.AddRange(pads);

        GameObject barrier = global::Build.Obj("LevelBarrier", null, new Vector3(150, 0, 50));
        global::Build.Obj("BarrierDoor", barrier.transform).AddComponent<Animator>();
        global::Build.Set(barrier.AddComponent<Int_LevelBarrier>(), b =>
        {
            b.allActivators = new A_Activator[0];
            // The barrier depends only on the test pad, and its other lists are left empty.
            b.dependantLevelTriggers = new[] { testPad };
            b.tilesPerPlayerNumber = new GameObject[0];
            b.tilesRenderers = new Renderer[0];
        }).centerFillImage = null;

        PayWall(testPad);

        GameObject garage = global::Build.Obj("VehicleAssemblyEntrance", null, new Vector3(100, 0, 0));
        garage.AddComponent<Animator>();
        global::Build.Add<VehicleAssemblyEntrance>(garage, e => e.gl = gl);
        Trigger(garage.transform, "DoorTrigger", "VehicleAssemblyDoor", 3);

        GameObject sign = global::Build.Obj("HintSign", null, new Vector3(70, 0, -10));
        global::Build.Add<HintSign>(sign, h => h.signHintId = hintID.ASSEMBLY);
        Trigger(sign.transform, "HintTrigger", "HintTrigger", 2.5f);
        return pads;
    }

    static AudioClip[] Clips(string name, int count)
    {
        var clips = new AudioClip[count];
        for (int i = 0; i < count; i++) clips[i] = new AudioClip { name = name + i };
        return clips;
    }

    static SphereCollider Trigger(Transform parent, string name, string tag, float radius)
    {
        GameObject t = global::Build.Obj(name, parent, new Vector3(0, 0.5f, 0), tag);
        return global::Build.Add<SphereCollider>(t, c => { c.isTrigger = true; c.radius = radius; });
    }

    /// <summary>A pad: child 0 the pad trigger, then the info trigger, tile layouts for 1-6 players.</summary>
    static LevelSelectionTrigger Pad(string name, Vector3 position)
    {
        GameObject pad = global::Build.Obj(name, null, position);
        // The pad trigger is created first, so it becomes child 0, and the info trigger child 1.
        Trigger(pad.transform, "PadTrigger", "LevelSelectionTrigger", 4);
        Trigger(pad.transform, "InfoTrigger", "LevelInfoTrigger", 8);
        var layouts = new GameObject[6];
        for (int i = 0; i < layouts.Length; i++)
        {
            layouts[i] = global::Build.Obj("Tiles" + (i + 1), pad.transform);
            // Layout i holds i + 1 tiles, so Tiles1 has one tile and Tiles6 has six.
            for (int t = 0; t <= i; t++) global::Build.Obj("Tile" + t, layouts[i].transform).AddComponent<MeshRenderer>();
        }
        return global::Build.Add<LevelSelectionTrigger>(pad, p =>
        {
            p.tilesPerPlayerNumber = layouts;
            p.tilesRenderers = new Renderer[0];
        });
    }

    /// <summary>The paywall door on one of five positions (x 55, z -24 to 24); the last one locks the _TestLevel pad.</summary>
    static void PayWall(LevelSelectionTrigger lockedByLast)
    {
        GameObject root = global::Build.Obj("PayWall");
        var positions = new Transform[5];
        for (int i = 0; i < positions.Length; i++)
        {
            // (i - 2) * 12 gives z -24, -12, 0, 12 and 24, all at x 55.
            positions[i] = global::Build.Obj("Position" + i, root.transform, new Vector3(55, 0, (i - 2) * 12)).transform;
            // Every position gets an assignment; the last one lists the pad as premium, and the
            // other four list it as non-premium.
            var assignment = positions[i].gameObject.AddComponent<PremiumLevelsAssignment>();
            (i == positions.Length - 1 ? assignment.premiumLevels : assignment.nonPremiumLevels).Add(lockedByLast);
        }
        GameObject door = global::Build.Obj("Door", root.transform);
        door.AddComponent<Animator>();
        global::Build.Add<PayWall>(root, w =>
        {
            w.positions = positions;
            w.doorTransform = door.transform;
            // A radius-3 proximity trigger on the door child, so it moves with the door.
            w.proximityTrigger = Trigger(door.transform, "ProximityTrigger", "PayWallProximityTrigger", 3);
        });
    }
}
