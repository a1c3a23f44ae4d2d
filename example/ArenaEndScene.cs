// The arena's end screen (ArenaEndScreen): PvPEndController with a ranking layout for two to six
// players (boxes and the ContinueInstr text) and the ranked garage tanks.
using UnityEngine;
using UnityEngine.UI;

public static class ArenaEndScene
{
    public static void Build()
    {
        GameObject cam = global::Build.Obj("Main Camera", null, new Vector3(0, 5, -10), "MainCamera");
        cam.AddComponent<Camera>();
        cam.AddComponent<AudioListener>();
        GameObject canvas = global::Build.Obj("EndCanvas");
        global::Build.Add<Canvas>(canvas);
        var layouts = new GameObject[5];
        for (int n = 2; n <= 6; n++)
        {
            layouts[n - 2] = global::Build.Obj("Layout" + n, canvas.transform);
            for (int i = 0; i < n; i++) global::Build.Child<PvPEndUIBox>(layouts[n - 2].transform, "RankBox" + i);
            global::Build.Child<Text>(layouts[n - 2].transform, "ContinueInstr");
        }
        var tanks = new VehicleConfiguration[6];
        for (int i = 0; i < tanks.Length; i++) tanks[i] = GarageTank(new Vector3(i * 4 - 10, 0, 0));
        global::Build.Add<PvPEndController>(global::Build.Obj("PvPEndController"), c =>
        {
            c.endUIsPerPlayerCount = layouts;
            c.vehiclesByRankAndPos = tanks;
            c.rankingUIBoxes = new PvPEndUIBox[0];
        });
    }

    /// <summary>A garage tank: its models and skins (the animator the ranking plays is filled in).</summary>
    static VehicleConfiguration GarageTank(Vector3 position)
    {
        GameObject t = global::Build.Obj("RankedTank", null, position);
        return global::Build.Add<VehicleConfiguration>(t, c => Templates.Models(c, t.transform));
    }
}
