// Inactive templates the scripts Instantiate: the tank with its four weapons and their shells,
// and the drop ship. Built once per scene load, kept inactive, handed to the scripts.
using UnityEngine;
using UnityEngine.UI;

public static class Templates
{
    /// <summary>
    /// Thirteen colours; Models makes one tank skin per entry, so skin i has playerColors[i].
    /// </summary>
    public static readonly Color[] playerColors = {
        Color.red, Color.blue, Color.green, Color.yellow, Color.cyan, Color.magenta, Color.white,
        new Color(1, 0.5f, 0), new Color(0.5f, 0, 1), new Color(0.5f, 1, 0.5f), new Color(1, 0.5f, 0.5f), Color.grey, new Color(0.2f, 0.2f, 0.2f) };

    /// <summary>
    /// In masks, 1 &lt;&lt; groundLayer is 256 and 1 &lt;&lt; playerLayer is 512.
    /// </summary>
    public const int groundLayer = 8, playerLayer = 9;

    /// <summary>
    /// Every template is a parentless object passed through EngineHost.MarkTemplate; the shell,
    /// weapons, tank and drop ship all start here.
    /// </summary>
    static GameObject Template(string name)
    {
        GameObject go = Build.Obj(name);
        EngineHost.MarkTemplate(go);
        return go;
    }

    /// <summary>
    /// Makes count inactive renderer objects under parent, named name0, name1 and so on.
    /// </summary>
    static GameObject[] Models(Transform parent, string name, int count)
    {
        var models = new GameObject[count];
        for (int i = 0; i < count; i++) { models[i] = Build.Obj(name + i, parent); models[i].AddComponent<MeshRenderer>(); models[i].SetActive(false); }
        return models;
    }

    /// <summary>A configuration's models (base, 3 armours, 3 engines, 4 levels a weapon) and its skins.</summary>
    public static void Models(VehicleConfiguration c, Transform parent)
    {
        // The base model stays active, while every armour, engine and weapon model below starts
        // inactive.
        c.baseTankModel = Build.Obj("BaseTank", parent);
        c.baseTankModel.AddComponent<MeshRenderer>();
        c.tankArmorModels = Models(parent, "Armor", 3);
        c.tankEngineModels = Models(parent, "Engine", 3);
        c.cannonModels = Models(parent, "CannonModel", 4);
        c.gatlingModels = Models(parent, "GatlingModel", 4);
        c.howitzerModels = Models(parent, "HowitzerModel", 4);
        c.laserModels = Models(parent, "LaserModel", 4);
        // One skin per player colour, so thirteen materials.
        c.tankMaterials = new Material[playerColors.Length];
        for (int i = 0; i < playerColors.Length; i++) c.tankMaterials[i] = new Material { color = playerColors[i], name = "Skin" + i };
    }

    public static Missile Shell(string name, missileType type)
    {
        GameObject go = Template(name);
        go.layer = 10;
        return Build.Add<Missile>(go, m =>
        {
            m.type = type;
            m.rb = go.AddComponent<Rigidbody>();
            m.coll = Build.Add<SphereCollider>(go, c => c.radius = 0.3f);
            m.renderers = new Renderer[] { go.AddComponent<MeshRenderer>() };
            // The Impact child, with its ParticleSystem, is kept as the impact prefab.
            m.impactParticlesPrefab = Build.Obj("Impact", go.transform);
            m.impactParticlesPrefab.AddComponent<ParticleSystem>();
        });
    }

    /// <summary>
    /// Every weapon starts with its exit point 1.5 ahead and 0.5 up, force modifier 30 and
    /// knockback 1; WeaponSet changes the exit rotation for two of them.
    /// </summary>
    static T Weapon<T>(string name, WeaponType type, Missile shell) where T : A_Weapon
    {
        GameObject go = Template(name);
        return Build.Add<T>(go, w =>
        {
            w.isWeaponType = type;
            w.missilePrefab = shell.gameObject;
            w.exitPoint = Build.Obj("ExitPoint", go.transform, new Vector3(0, 0.5f, 1.5f)).transform;
            w.exitPoint.localRotation = Quaternion.Euler(-90, 0, 0);
            w.missileForceModifier = 30;
            w.knockback = 1;
        });
    }

    public static GameObject[] WeaponSet()
    {
        // One shell template serves all four weapons, all firing missileType PLAYER.
        Missile shell = Shell("Shell", missileType.PLAYER);
        Gatling gatling = Weapon<Gatling>("Gatling", WeaponType.GATLING, shell);
        gatling.gameObject.AddComponent<AudioSource>().clip = new AudioClip { name = "GatlingSound" };
        // the howitzer and the laser shoot along their exit point's up axis, the others against it
        Howitzer howitzer = Weapon<Howitzer>("Howitzer", WeaponType.HOWITZER, shell);
        // Euler(90,0,0) turns the exit's up onto the weapon's +z, and the default -90 turns it
        // onto -z. With the rule above, all four weapons shoot toward +z.
        howitzer.exitPoint.localRotation = Quaternion.Euler(90, 0, 0);
        howitzer.minForceMod = 10; howitzer.forceDelta = 1; howitzer.forceDeltaDecay = 0.97f;
        howitzer.maxAngle = 1; howitzer.angleDelta = 0.05f; howitzer.angleDeltaDecay = 0.97f;
        Laser laser = Weapon<Laser>("Laser", WeaponType.LASER, shell);
        laser.exitPoint.localRotation = Quaternion.Euler(90, 0, 0);
        // DefaultRaycastLayers covers every layer except Ignore Raycast.
        laser.layerMaskForRaycast = Physics.DefaultRaycastLayers;
        laser.gameObject.AddComponent<AudioSource>().clip = new AudioClip { name = "LaserSound" };
        // The array order Cannon, Gatling, Howitzer, Laser matches WeaponType values 0 to 3, even
        // though the cannon is built last.
        return new[] { Weapon<Cannon>("Cannon", WeaponType.CANNON, shell).gameObject, gatling.gameObject, howitzer.gameObject, laser.gameObject };
    }

    /// <summary>The player prefab: a root whose first child holds the Vehicle.</summary>
    public static GameObject Tank()
    {
        GameObject root = Template("Player");
        // The root stays untagged. Tank and Body carry the Player tag and layer, and only Body
        // gets a collider, 2×1×3.
        GameObject tank = Build.Obj("Tank", root.transform, default, "Player");
        tank.layer = playerLayer;
        var rb = tank.AddComponent<Rigidbody>();
        rb.mass = 10;
        // shots find the Vehicle on the parent of the collider they hit
        GameObject body = Build.Obj("Body", tank.transform, default, "Player");
        body.layer = playerLayer;
        Build.Add<BoxCollider>(body, c => c.size = new Vector3(2, 1, 3));
        tank.AddComponent<AudioSource>();
        Driver driver = null;
        VehicleConfiguration config = null;
        // The Vehicle is added first, still empty, so the configuration and driver lambdas can
        // point at it; Build.Set then fills it with both.
        Vehicle vehicle = tank.AddComponent<Vehicle>();
        GameObject model = Build.Obj("Model", tank.transform);
        config = Build.Add<VehicleConfiguration>(model, c =>
        {
            c.vehicle = vehicle;
            Models(c, model.transform);
        });
        driver = Build.Child<Driver>(tank.transform, "Driver", default, d =>
        {
            d.vehicle = vehicle;
            // Ground mask 256 covers only the ground layer; pushAwayFrom 0 is an empty mask.
            d.countsAsGroundedOn = 1 << groundLayer;
            d.pushAwayFrom = 0;
            d.maxPositiveSpeed = 10; d.basicMaxSpeed = 10; d.driveForceMulti = 1; d.dragForceMulti = 1;
            d.boostForceMulti = 2; d.boostForceMultiSlow = 1;
        });
        Build.Set(vehicle, v =>
        {
            v.rb = rb;
            v.driver = driver;
            v.vehicleConfig = config;
            v.anim = Build.Obj("Animator", tank.transform).AddComponent<Animator>();
            v.weaponPrefabs = WeaponSet();
            v.fullHP = 100;
            // Three coin values, each 1.
            v.valuePerCoin = new[] { 1, 1, 1 };
            v.coinPickupParticles = Particles(tank.transform, "CoinParticles", 1);
            v.meleeGetHitParticles = Particles(tank.transform, "MeleeHitParticles", 1);
            // a particle slot for each weapon a pickup gives
            v.weaponPickupParticles = Particles(tank.transform, "WeaponParticles", 4);
            // shells hurt fellow tanks, by the level's friendly-fire multiplier
            v.allowFriendlyFire = true;
            v.lifebarFull = Color.green; v.lifebarLow = Color.red;
            // The tank object's own MeshRenderer serves as the bounds renderer.
            v.rendererForBounds = tank.AddComponent<MeshRenderer>();
        });
        vehicle.arenaCrown.SetActive(false);
        return root;
    }

    /// <summary>
    /// Makes count particle systems under parent; count 4 with WeaponParticles gives
    /// WeaponParticles0 to WeaponParticles3.
    /// </summary>
    public static ParticleSystem[] Particles(Transform parent, string name, int count)
    {
        var ps = new ParticleSystem[count];
        for (int i = 0; i < count; i++) ps[i] = Build.Obj(name + i, parent).AddComponent<ParticleSystem>();
        return ps;
    }

    public static GameObject DropShip()
    {
        // The ship's Body child holds its Animator and an AudioSource with a placeholder clip.
        GameObject ship = Template("DropShip");
        GameObject body = Build.Obj("Body", ship.transform);
        body.AddComponent<Animator>();
        body.AddComponent<AudioSource>().clip = new AudioClip { name = "DropShipSound" };
        return ship;
    }
}
