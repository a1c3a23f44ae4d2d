// The garage (VehicleAssembly): six turning spawn slots with their panels, the garage tank template,
// the background lines and the sound effects.
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the VehicleAssembly scene: six turntables in two rows of three, each with a spawn point,
/// and a hidden panel for each slot. A VehicleAssemblyController receives the spawn points, the
/// panels and a tank template. AirConsoleInputAssembly is added after the controller, on the same
/// object.
/// </summary>
public static class GarageScene
{
    public static void Build()
    {
        GameObject root = global::Build.Obj("VehicleAssembly");
        var spawns = new Transform[6];
        var boxes = new AssemblyUIBox[6];
        for (int i = 0; i < 6; i++)
        {
            // i % 3 * 6 - 6 gives x -6, 0 or 6, and the first three slots sit at z 4, the rest at
            // z -4; for example i = 4 gives x 0, z -4.
            Vector3 at = new Vector3(i % 3 * 6 - 6, 0, i < 3 ? 4 : -4);
            Rotate turn = global::Build.Child<Rotate>(root.transform, "Turntable" + i, at, r => r.speed = new Vector3(0, 0.5f, 0));
            // Each turntable is set to spin 0.5 about y but starts disabled, so it stays still
            // until it is enabled.
            turn.enabled = false;
            // The spawn point is a child of the turntable, so whatever is placed there turns with
            // it.
            spawns[i] = global::Build.Obj("Spawn", turn.transform).transform;
            boxes[i] = Panel(root.transform, i);
        }
        global::Build.Child<SFXController>(root.transform, "SFX");
        GameObject va = global::Build.Obj("AssemblyController", root.transform);
        global::Build.Add<VehicleAssemblyController>(va, c =>
        {
            c.spawnTransforms = spawns;
            c.assemblyUIBoxes = boxes;
            c.assemblyVehiclePrefab = Tank();
        });
        va.AddComponent<AirConsoleInputAssembly>();
    }

    /// <summary>
    /// A panel named by its index, with a Nickname text and an AssemblyUIBox holding a Ready image,
    /// one sprite per player color and empty image and text lists; it starts inactive.
    /// </summary>
    static AssemblyUIBox Panel(Transform parent, int i)
    {
        GameObject panel = global::Build.Obj("Panel" + i, parent);
        global::Build.Child<Text>(panel.transform, "Nickname");
        var box = global::Build.Add<AssemblyUIBox>(panel, b =>
        {
            b.readyBox = global::Build.Child<Image>(panel.transform, "Ready");
            b.colorSprites = new Sprite[Templates.playerColors.Length];
            for (int s = 0; s < b.colorSprites.Length; s++) b.colorSprites[s] = new Sprite { name = "Color" + s };
            b.allImages = new Image[0];
            b.allTexts = new Text[0];
        });
        panel.SetActive(false);
        return box;
    }

    /// <summary>The garage tank: the configuration at its root, with an Animator child and an AudioSource.</summary>
    public static GameObject Tank()
    {
        GameObject tank = global::Build.Obj("AssemblyTank");
        // The tank is marked as a template before its AudioSource and configuration are added.
        EngineHost.MarkTemplate(tank);
        tank.AddComponent<AudioSource>();
        global::Build.Add<VehicleConfiguration>(tank, c =>
        {
            Templates.Models(c, tank.transform);
            // The animator sits on its own Animator child and not on the tank root.
            c.vaAnim = global::Build.Obj("Animator", tank.transform).AddComponent<Animator>();
        });
        return tank;
    }
}
