// Puzzle elements and hazards for small level scenes: each builder makes one element with the
// children, tags, colliders and field values its scripts look up, and blank placeholder art.
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

public static class PuzzleParts
{
    /// <summary>
    /// Each call makes a new one-element array holding a fresh material with that name. Two slots
    /// share a material only when one array is assigned to both, as in the switch builders below.
    /// </summary>
    static Material[] Mats(string name) => new[] { new Material { name = name } };

    /// <summary>
    /// Builds an object with a box trigger of the given size. It returns the object so callers can
    /// fetch the collider or change the layer. A null parent, as the booster passes, makes it a
    /// scene root.
    /// </summary>
    static GameObject Trigger(Transform parent, string name, string tag, Vector3 size, Vector3 position = default)
    {
        GameObject t = Build.Obj(name, parent, position, tag);
        Build.Add<BoxCollider>(t, c => { c.isTrigger = true; c.size = size; });
        return t;
    }

    /// <summary>An element with its center fill; listed on the LevelBuilder for the player count.</summary>
    public static T Element<T>(string name, Vector3 position, bool timed = false, System.Action<T> set = null) where T : A_InteractiveElement
    {
        // Element roots have no parent. A LevelBuilder must already be in the scene, because
        // FindObjectOfType looks it up on every call.
        GameObject go = Build.Obj(name, null, position);
        go.AddComponent<Animator>();
        T e = Build.Add<T>(go, x =>
        {
            x.isTimed = timed;
            x.secondsStayActive = 2;
            x.hpDeclinePerUpdate = 1;
            // The list starts empty because Activator appends to it, so activators can only be
            // attached to an element whose list is non-null, as it is here.
            x.allActivators = new A_Activator[0];
            // set runs after the defaults above, so a caller's lambda can override any of them.
            set?.Invoke(x);
        });
        Object.FindObjectOfType<LevelBuilder>().interactivesDependentOnPlayerNumber.Add(e);
        return e;
    }

    /// <summary>
    /// Wires an activator both ways: intScript points it at its element, and the element's
    /// allActivators array gains it as its last entry.
    /// </summary>
    static T Activator<T>(A_InteractiveElement e, GameObject go, System.Action<T> set) where T : A_Activator
    {
        T a = Build.Add<T>(go, x =>
        {
            x.intScript = e;
            // Six entries, one per player number, all 1.
            x.timingMultipliersPerPlayerNr = new float[] { 1, 1, 1, 1, 1, 1 };
            set(x);
        });
        // Append plus ToArray builds a new array, so allActivators is replaced rather than grown
        // in place.
        e.allActivators = e.allActivators.Append(a).ToArray();
        return a;
    }

    /// <summary>A shootable switch: its target child carries the "Switch" tag and collider.</summary>
    public static Switch Switch(A_InteractiveElement e, Vector3 localPosition, float hp = 20)
    {
        // The Switch component sits on this outer object, one level above the Target child.
        GameObject go = Build.Obj("Switch", e.transform, localPosition);
        Build.Add<BoxCollider>(Build.Obj("Target", go.transform, default, "Switch"), c => c.size = new Vector3(2, 2, 2));
        return Activator<Switch>(e, go, s =>
        {
            s.fullHP = hp;
            // onMats and onMatsBlue are the same array.
            s.offMats = Mats("off"); s.onMats = s.onMatsBlue = Mats("blue"); s.onMatsYellow = Mats("yellow");
        });
    }

    public static SingleTrigger SingleTrigger(A_InteractiveElement e, Vector3 localPosition)
    {
        // The trigger box, its tag and the SingleTrigger component are all on one 4×2×4 object,
        // and coll hands the script that same box.
        GameObject go = Trigger(e.transform, "SingleTrigger", "SingleTrigger", new Vector3(4, 2, 4), localPosition);
        return Activator<SingleTrigger>(e, go, t => { t.fullHP = 10; t.coll = go.GetComponent<Collider>(); });
    }

    /// <summary>A floor trigger for all players: one tile set per player count, its trigger a child.</summary>
    public static MultiTrigger MultiTrigger(A_InteractiveElement e, Vector3 localPosition, Vector3 size)
    {
        GameObject go = Build.Obj("MultiTrigger", e.transform, localPosition);
        // The trigger is a child of go, so the MultiTrigger component and its collider sit on
        // different objects.
        Trigger(go.transform, "Trigger", "MultiTrigger", size);
        // Set i is named Tiles(i+1) and holds i+1 tile renderers: Tiles1 has Tile0, Tiles3 has
        // Tile0 to Tile2, and Tiles6 has six.
        var sets = new GameObject[6];
        for (int i = 0; i < sets.Length; i++)
        {
            sets[i] = Build.Obj("Tiles" + (i + 1), go.transform);
            for (int j = 0; j <= i; j++) Build.Obj("Tile" + j, sets[i].transform).AddComponent<MeshRenderer>();
        }
        return Activator<MultiTrigger>(e, go, t => { t.fullHP = 90; t.tilesPerPlayerNumber = sets; });
    }

    public static Int_SimpleDoor SimpleDoor(Vector3 position, bool timed = false) =>
        Element<Int_SimpleDoor>("SimpleDoor", position, timed, d => Wings(d.transform, out d.leftWing, out d.rightWing));

    public static Int_ComboDoor ComboDoor(Vector3 position) =>
        Element<Int_ComboDoor>("ComboDoor", position, false, d =>
        {
            Wings(d.transform, out d.leftWing, out d.rightWing);
            // DoorBlock sits at the door's origin, and its 6-wide box spans from x -3 to +3, the
            // gap between the two wings.
            d.doorCollider = Build.Add<BoxCollider>(Build.Obj("DoorBlock", d.transform), c => c.size = new Vector3(6, 3, 1));
            // The sounds component goes on the door's own object and is pointed back at the door.
            Build.Add<ComboDoorSounds>(d.gameObject, s => s.door = d);
        });

    /// <summary>
    /// Both door kinds share this so their wings match: 6 apart at local x -3 and +3, 1.5 up.
    /// </summary>
    static void Wings(Transform door, out Transform left, out Transform right)
    {
        left = Build.Obj("LeftWing", door, new Vector3(-3, 1.5f, 0)).transform;
        right = Build.Obj("RightWing", door, new Vector3(3, 1.5f, 0)).transform;
    }

    /// <summary>
    /// The deck's 6×1×12 collider is built disabled, so the bridge neither blocks nor carries
    /// anything until something enables it.
    /// </summary>
    public static Int_Bridge Bridge(Vector3 position) =>
        Element<Int_Bridge>("Bridge", position, false, b =>
            b.bridgeCollider = Build.Add<BoxCollider>(Build.Obj("Deck", b.transform, default, null), c => { c.size = new Vector3(6, 1, 12); c.enabled = false; }));

    /// <summary>A platform shuttling along its local z between min and max, its ride trigger on top.</summary>
    public static Int_MovingPlatform MovingPlatform(Vector3 position, float length, bool requiresActivation = false) =>
        Element<Int_MovingPlatform>("MovingPlatform", position, false, p =>
        {
            p.requiresActivation = requiresActivation;
            p.min = Build.Obj("Min", p.transform).transform;
            // Min is at the element's origin and Max is length further along local z, so with
            // length 20 the ends are z 0 and z 20.
            p.max = Build.Obj("Max", p.transform, new Vector3(0, 0, length)).transform;
            p.platform = Build.Obj("Platform", p.transform).transform;
            // On the ground layer, which the tank driver's grounded mask (1 << groundLayer)
            // includes.
            p.platform.gameObject.layer = Templates.groundLayer;
            Build.Add<BoxCollider>(p.platform.gameObject, c => c.size = new Vector3(6, 0.2f, 6));
            // The ride trigger is a child of the moving platform, so it travels with it. Its
            // centre sits 1 up, above the 0.2-thick collider.
            Trigger(p.platform, "RideTrigger", "MovingPlatformTrigger", new Vector3(6, 2, 6), new Vector3(0, 1, 0));
            p.speed = 0.1f;
            p.pauseAtEnd = 1;
            // Both axes are Z, matching Min and Max, which differ only in z.
            p.relevantAxisMovement = movementAxis.Z;
            p.relevantAxisMinMax = movementAxis.Z;
        });

    /// <summary>A beam along +x from -width/2 to +width/2, hurting what it hits while a player is near.</summary>
    public static Int_LaserBarrier LaserBarrier(Vector3 position, float width, float damage) =>
        Element<Int_LaserBarrier>("LaserBarrier", position, false, l =>
        {
            l.damage = damage;
            // Exit and End sit 1 up at the two ends of the span; with width 10, Exit is at x -5
            // and End at x +5.
            l.laserExitPoint = Build.Obj("Exit", l.transform, new Vector3(-width / 2, 1, 0)).transform;
            // World rotation: yaw 90 turns the exit's forward from +z to +x, toward End, as long
            // as the element itself is unrotated.
            l.laserExitPoint.rotation = Quaternion.Euler(0, 90, 0);
            l.laserEndPoint = Build.Obj("End", l.transform, new Vector3(width / 2, 1, 0)).transform;
            // The box is centred on the element: width along x, 3 high and 12 deep, so it reaches
            // 6 on either side of the beam.
            GameObject prox = Trigger(l.transform, "Proximity", "LaserProximityTrigger", new Vector3(width, 3, 12));
            // Layer 2 is Unity's built-in Ignore Raycast layer.
            prox.layer = 2;
            l.proximityTrigger = prox.GetComponent<Collider>();
            // << binds tighter than |, so this is 512 | 256 = 768: the player and ground layers
            // only.
            l.layerMaskForRaycast = 1 << Templates.playerLayer | 1 << Templates.groundLayer;
            l.redParts = new Renderer[] { Build.Obj("Emitter", l.transform).AddComponent<MeshRenderer>() };
            l.redMats = Mats("red"); l.disabledMats = Mats("disabled");
        });

    /// <summary>The revive antenna: its switch is the shot target, spawn points and ship spot beside it.</summary>
    public static Int_RespawnSwitch RespawnSwitch(Vector3 position, GameLogic gl)
    {
        Int_RespawnSwitch r = Element<Int_RespawnSwitch>("RespawnSwitch", position, false, x =>
        {
            x.gl = gl;
            x.dropShipPos = Build.Obj("DropShipPos", x.transform, new Vector3(0, 0, -6)).transform;
            // DropShipPos and the six spawns sit 6 behind the antenna; spawn i is at x = 3i - 8,
            // giving -8, -5, -2, 1, 4 and 7.
            x.playerSpawnTransforms = Enumerable.Range(0, 6).Select(i => Build.Obj("Spawn" + i, x.transform, new Vector3(i * 3 - 8, 0.6f, -6)).transform).ToArray();
        });
        // Here the tagged shot target and the Switch share the Antenna object, unlike Switch
        // above, where the tag is on a child.
        GameObject go = Build.Obj("Antenna", r.transform, default, "RespawnSwitch");
        Build.Add<BoxCollider>(go, c => c.size = new Vector3(2, 3, 4));
        Trigger(r.transform, "InfoTrigger", "RespawnInfoTrigger", new Vector3(10, 3, 10));
        // Activator also adds this switch to the element's allActivators; switchScr keeps a direct
        // reference as well.
        r.switchScr = Activator<Switch>(r, go, s =>
        {
            s.isRespawnSwitch = true;
            s.offMats = s.onMats = Mats("off"); s.onMatsBlue = Mats("blue"); s.onMatsYellow = Mats("yellow");
        });
        return r;
    }

    public static SpikeTrap SpikeTrap(Vector3 position, trapTimeMode mode, float damage, params float[] pattern)
    {
        // Not built through Element, so a trap is not listed on the LevelBuilder and has no
        // activators.
        GameObject go = Build.Obj("SpikeTrap", null, position);
        Build.Obj("Spikes", go.transform).AddComponent<Animator>();
        Trigger(go.transform, "DamageTrigger", "SpikeDamageTrigger", new Vector3(4, 2, 4), new Vector3(0, 1, 0));
        return Build.Add<SpikeTrap>(go, s =>
        {
            // pattern takes all remaining arguments and is set whatever the mode; the rhythm and
            // random timings are fixed here for every trap.
            s.timeMode = mode; s.damage = damage; s.pattern = pattern;
            s.rhythmInterval = 2; s.randomMin = 1; s.randomMax = 3; s.activeTime = 1;
        });
    }

    /// <summary>A pad pushing along its forward direction.</summary>
    public static Booster Booster(Vector3 position, float yaw = 0)
    {
        // The pad is its own trigger and a scene root; yaw turns its forward about y, so yaw 90
        // points it along +x.
        GameObject go = Trigger(null, "Booster", "Booster", new Vector3(4, 2, 4), position);
        go.transform.rotation = Quaternion.Euler(0, yaw, 0);
        go.AddComponent<AudioSource>();
        return Build.Add<Booster>(go);
    }

    /// <summary>A crystal with the given number of coins inside; DPSMeasurer makes the DPS target.</summary>
    public static T Crystal<T>(Vector3 position, int coins = 0) where T : Destructible
    {
        GameObject go = Build.Obj(typeof(T).Name, null, position, "Destructible");
        Build.Add<BoxCollider>(go, c => c.size = new Vector3(2, 3, 2));
        go.AddComponent<MeshRenderer>();
        go.AddComponent<NavMeshObstacle>();
        go.AddComponent<AudioSource>();
        // A coin count of zero or less builds no coins.
        for (int i = 0; i < coins; i++)
        {
            GameObject coin = Build.Obj("Coin" + i, go.transform, default, "Coin");
            Build.Obj("CoinModel", coin.transform).AddComponent<Animator>();
            // Each coin is picked up through a trigger sphere of radius 1 on the tagged Coin
            // object.
            Build.Add<SphereCollider>(coin, c => { c.isTrigger = true; c.radius = 1; });
            Build.Add<Coin>(coin);
        }
        // Each crystal makes its own particle template as a separate scene root, passed through
        // EngineHost.MarkTemplate and set as the death prefab.
        GameObject particles = Build.Obj("CrystalBreakParticles");
        particles.AddComponent<ParticleSystem>();
        EngineHost.MarkTemplate(particles);
        return Build.Add<T>(go, d => d.deathParticlePrefab = particles);
    }
}
