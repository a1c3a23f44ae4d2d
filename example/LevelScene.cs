// `_TestLevel`: ground, the start tile with spawn positions, one coin and the exit pad, plus what
// every level holds (Level.Common). Off the straight way north to the exit pad stand one of each
// combat part (west and south) and each puzzle element (east); their coins stay off the level's
// coin list. The parts are public so small test scenes can reuse them.
using System.Linq;
using UnityEngine;

public static class LevelScene
{
    public static void Build()
    {
        Ground(Vector3.zero, 200);
        Level.Common(out GameLogic gl);
        StartTile(Vector3.zero);
        Coin(new Vector3(-10, 0.5f, 12));
        ExitPad(new Vector3(-8, 0, 35));

        var adjusted = Object.FindObjectOfType<LevelBuilder>().interactivesDependentOnPlayerNumber;
        adjusted.Add(CombatParts.Group(new Vector3(-60, 0, 0), enemyType.MELEE));
        adjusted.Add(CombatParts.Group(new Vector3(-60, 0, 60), enemyType.RANGED));
        adjusted.Add(CombatParts.Tower(new Vector3(-40, 0, -50), towerType.MISSILE));
        adjusted.Add(CombatParts.Tower(new Vector3(15, 0, -50), towerType.LASER));
        CombatParts.WeaponPickup(null, new Vector3(-10, 0.6f, -15), 3);

        PuzzleParts.Switch(PuzzleParts.SimpleDoor(new Vector3(40, 0, 30)), new Vector3(0, 1, -12));
        Int_ComboDoor combo = PuzzleParts.ComboDoor(new Vector3(65, 0, 30));
        PuzzleParts.Switch(combo, new Vector3(-4, 1, -10));
        PuzzleParts.Switch(combo, new Vector3(4, 1, -10));
        PuzzleParts.MultiTrigger(PuzzleParts.Bridge(new Vector3(90, 0, 30)), new Vector3(0, 0, -18), new Vector3(12, 2, 6));
        PuzzleParts.Crystal<DPSMeasurer>(new Vector3(40, 1.5f, 60));
        PuzzleParts.SingleTrigger(PuzzleParts.MovingPlatform(new Vector3(40, 0, -25), 12, true), Vector3.zero);
        PuzzleParts.Switch(PuzzleParts.LaserBarrier(new Vector3(65, 0, -20), 20, 0.2f), new Vector3(0, 1, -10));
        PuzzleParts.RespawnSwitch(new Vector3(90, 0, -20), gl);
        PuzzleParts.SpikeTrap(new Vector3(40, 0, -60), trapTimeMode.RHYTHM, 0.5f);
        PuzzleParts.Booster(new Vector3(65, 0, -60), 90);
        PuzzleParts.Crystal<Destructible>(new Vector3(90, 1, -60), 1);
    }

    /// <summary>A flat floor on the ground layer whose top is at the given position's height.</summary>
    public static GameObject Ground(Vector3 center, float size) =>
        OverviewScene.Ground(center + new Vector3(0, -0.5f, 0), new Vector3(size, 1, size));

    /// <summary>The start piece GameLogic looks up by tag, its spawn positions in a row.</summary>
    public static LevelElementStart StartTile(Vector3 position, int spawns = 6)
    {
        GameObject tile = global::Build.Obj("StartTile", null, position, "StartTile");
        var points = new Transform[spawns];
        for (int i = 0; i < spawns; i++) points[i] = global::Build.Obj("Spawn" + i, tile.transform, new Vector3(i * 4 - 10, 0.6f, 0)).transform;
        return global::Build.Add<LevelElementStart>(tile, s => s.playerSpawnPositions = points);
    }

    /// <summary>A coin trigger with its animated model; listed on the scene's LevelBuilder unless not `listed`.</summary>
    public static Coin Coin(Vector3 position, bool listed = true)
    {
        GameObject go = global::Build.Obj("Coin", null, position, "Coin");
        global::Build.Obj("CoinModel", go.transform).AddComponent<Animator>();
        global::Build.Add<SphereCollider>(go, c => { c.isTrigger = true; c.radius = 1; });
        Coin coin = global::Build.Add<Coin>(go);
        LevelBuilder lb = Object.FindObjectOfType<LevelBuilder>();
        if (lb != null && listed) lb.allCoinsInLevel = lb.allCoinsInLevel.Append(coin).ToArray();
        return coin;
    }

    /// <summary>The level's end: a selection pad without an overview, its trigger as first child.</summary>
    public static LevelSelectionTrigger ExitPad(Vector3 position)
    {
        GameObject pad = global::Build.Obj("ExitPad", null, position);
        GameObject trigger = global::Build.Obj("Trigger", pad.transform, default, "LevelSelectionTrigger");
        global::Build.Add<SphereCollider>(trigger, c => { c.isTrigger = true; c.radius = 4; });
        return global::Build.Add<LevelSelectionTrigger>(pad, t =>
        {
            t.tilesRenderers = new Renderer[] { global::Build.Obj("Tile", pad.transform).AddComponent<MeshRenderer>() };
        });
    }
}
