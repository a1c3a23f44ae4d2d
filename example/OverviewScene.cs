// The level overview hub: the GameLogic object with what it looks up, canvases, camera, music,
// start positions for every level index, the paywall.
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the level overview scene and provides the ground helper that the other scenes call. Build
/// runs Level.Common before OverviewHub.Build, because the hub finds the GameLogic and LevelBuilder
/// in the scene. It then creates twenty start-position groups and gives them, the pads and their
/// level names to a LevelOverview.
/// </summary>
public static class OverviewScene
{
    public static void Build()
    {
        // A 400 by 400 box centred half a unit down, so its top is at y 0.
        Ground(new Vector3(0, -0.5f, 0), new Vector3(400, 1, 400));
        Level.Common(out GameLogic gl);
        LevelSelectionTrigger[] pads = OverviewHub.Build(out string[] levelNames);
        GameObject lo = global::Build.Obj("LevelOverview");
        var starts = new StartPositionParent[20];
        // Group i sits at x i * 10 - 100, so Start0 is at -100 and Start19 at 90, one group per
        // level index.
        for (int i = 0; i < starts.Length; i++) starts[i] = Level.StartPositions(lo.transform, "Start" + i, new Vector3(i * 10 - 100, 0.6f, 0));
        global::Build.Add<LevelOverview>(lo, o =>
        {
            o.gl = gl;
            o.levelNames = levelNames;
            o.levelTriggers = pads;
            o.startPositionsByLevel = starts;
        });
    }

    /// <summary>
    /// A box collider of the given size on the ground layer, centred on the position; callers shift
    /// it down by half its height to put the top at the height they want.
    /// </summary>
    public static GameObject Ground(Vector3 position, Vector3 size)
    {
        GameObject g = global::Build.Obj("Ground", null, position);
        g.layer = Templates.groundLayer;
        global::Build.Add<BoxCollider>(g, c => c.size = size);
        return g;
    }
}

/// <summary>What every playable scene holds: the GameLogic object and its helpers.</summary>
public static class Level
{
    /// <summary>
    /// A named parent with count spawn children 4 apart starting at local x -10; with the default
    /// six they span -10 to 10.
    /// </summary>
    public static StartPositionParent StartPositions(Transform parent, string name, Vector3 position, int count = 6)
    {
        GameObject p = Build.Obj(name, parent, position);
        var spawns = new Transform[count];
        for (int i = 0; i < count; i++) spawns[i] = Build.Obj("Spawn" + i, p.transform, new Vector3(i * 4 - 10, 0, 0)).transform;
        return Build.Add<StartPositionParent>(p, s => s.spawnPositions = spawns);
    }

    /// <summary>
    /// Builds the camera, the canvases, the LevelBuilder and the GameLogic object, and returns the
    /// GameLogic through gl. The components GameLogic points to are created first and wired in at
    /// the end.
    /// </summary>
    public static void Common(out GameLogic gl)
    {
        GameObject cam = Build.Obj("Main Camera", null, new Vector3(0, 30, -20), "MainCamera");
        Camera camera = cam.AddComponent<Camera>();
        cam.AddComponent<AudioListener>();
        GameObject canvasGO = Build.Obj("ActiveCanvas");
        // The active canvas is tied to the camera made just above.
        Build.Add<Canvas>(canvasGO, c => c.worldCamera = camera);
        Build.Add<ActiveCanvas>(canvasGO, a =>
        {
            a.pauseCanvas = Build.Child<Canvas>(canvasGO.transform, "PauseCanvas");
            a.gameOverCanvas = Build.Child<Canvas>(canvasGO.transform, "GameOverCanvas");
        });
        Build.Add<Canvas>(Build.Obj("IndicatorCanvas", null, default, "IndicatorCanvas"));
        // Starts with an empty coin array, which LevelScene.Coin then appends to.
        Build.Add<LevelBuilder>(Build.Obj("LevelBuilder"), b => b.allCoinsInLevel = new Coin[0]);

        GameObject go = Build.Obj("GameLogic");
        // Added with plain AddComponent, so GameLogic gets no placeholders until Build.Set below.
        GameLogic logic = go.AddComponent<GameLogic>();
        gl = logic;
        go.AddComponent<Greyman.OffScreenIndicator>();
        go.AddComponent<Greyman.OffScreenIndicatorManager>();
        go.AddComponent<Greyman.OffScreenIndicatorManagerCanvas>();
        AirConsoleInputIngame input = go.AddComponent<AirConsoleInputIngame>();
        DropShipController ships = Build.Add<DropShipController>(go, d =>
        {
            d.dropShipPrefab = Templates.DropShip();
            d.respawnParticles = Build.Obj("RespawnParticles").AddComponent<ParticleSystem>();
            d.pathPointTransforms = new Transform[0];
        });
        MusicController music = Build.Child<MusicController>(go.transform, "Music", default, m =>
        {
            m.gl = logic;
            // The stinger AudioSource goes on the Music object itself.
            m.stingerSource = m.gameObject.AddComponent<AudioSource>();
        });
        SFXController sfx = Build.Child<SFXController>(go.transform, "SFX");
        MainCamera mainCam = Build.Add<MainCamera>(cam, m => m.gl = logic);
        // This is GameLogic's only Fill, and it runs after every reference is assigned, so only
        // the fields still null get placeholders.
        Build.Set(logic, l =>
        {
            l.inputHandler = input;
            l.mainCam = mainCam;
            l.dropShipController = ships;
            l.music = music;
            l.sfx = sfx;
            l.playerPrefab = Templates.Tank();
            l.playerColors = Templates.playerColors;
        });
    }
}
