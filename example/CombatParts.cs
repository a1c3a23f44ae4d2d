// Combat parts for level scenes: enemy groups with their enemies, towers and weapon pickups, each
// with the children, tags, colliders and field values its scripts look up, and blank placeholder
// art. Their coins stay off the level's coin list.
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Builds enemy groups, single enemies, towers and pickups for level scenes and returns them for
/// the scene to register or place. Group calls Enemy three times and adds coins. Enemy and Tower
/// both take break effects from Template and missiles from Templates.Shell. Coins are made with
/// listed set to false and then reparented, so LevelScene.Coin never adds them to the
/// LevelBuilder's coin array. Components go through Build.Add or Build.Set, so fields still null
/// after the setter get placeholders, and centerFillImage is set back to null afterwards so it
/// stays empty.
/// </summary>
public static class CombatParts
{
    /// <summary>
    /// A bare object with an AudioSource, passed to EngineHost.MarkTemplate and used as a
    /// break-effect prefab by enemies and towers.
    /// </summary>
    static GameObject Template(string name)
    {
        GameObject go = Build.Obj(name);
        go.AddComponent<AudioSource>();
        EngineHost.MarkTemplate(go);
        return go;
    }

    /// <summary>A group of three enemies of the type in a row, with two coins; the scene lists it on the LevelBuilder.</summary>
    public static Int_EnemyGroup Group(Vector3 position, enemyType type)
    {
        GameObject go = Build.Obj("EnemyGroup", null, position);
        // Three enemies at local x -3, 0 and 3 (i * 3 - 3).
        var enemies = Enumerable.Range(0, 3).Select(i => Enemy(go.transform, new Vector3(i * 3 - 3, 0, 0), type)).ToList();
        // The coin is made at the group's world position and reparented with worldPositionStays
        // true, so it keeps that spot and ends up at local zero.
        LevelScene.Coin(position, false).transform.SetParent(go.transform, true);
        LevelScene.Coin(position, false).transform.SetParent(go.transform, true);
        var group = Build.Add<Int_EnemyGroup>(go, g => { g.allEnemies = enemies; g.extraEnemies = new Enemy[0]; g.allActivators = new A_Activator[0]; });
        // Set after Build.Add, so any placeholder Fill put here is dropped and the field stays
        // null.
        group.centerFillImage = null;
        return group;
    }

    /// <summary>
    /// An enemy tagged Hostile with a body box, two corpse colliders with nav obstacles, three HP
    /// rows of five renderers, and the navigation, animation, effect and missile fields its script
    /// receives.
    /// </summary>
    public static Enemy Enemy(Transform parent, Vector3 position, enemyType type)
    {
        GameObject go = Build.Obj("Enemy", parent, position, "Hostile");
        // The box is 2 high and centred one unit up, so it spans from the feet at y 0 to y 2.
        Build.Add<BoxCollider>(go, c => { c.center = Vector3.up; c.size = new Vector3(1.5f, 2, 1.5f); });
        var corpses = new Collider[2];
        var obstacles = new NavMeshObstacle[2];
        for (int i = 0; i < 2; i++)
        {
            // Each corpse is a child tagged DeadHostile, half a unit up, with its own 2x1x2 box
            // and NavMeshObstacle.
            GameObject corpse = Build.Obj("Corpse" + i, go.transform, new Vector3(0, 0.5f, 0), "DeadHostile");
            corpses[i] = Build.Add<BoxCollider>(corpse, c => c.size = new Vector3(2, 1, 2));
            obstacles[i] = corpse.AddComponent<NavMeshObstacle>();
        }
        var hpParents = new Transform[3];
        for (int l = 0; l < 3; l++)
        {
            // Three HP parents, each with five MeshRenderer containers; hpDisplayRenderers itself
            // is given an empty array.
            hpParents[l] = Build.Obj("HP" + l, go.transform).transform;
            for (int i = 0; i < 5; i++) Build.Obj("Container" + i, hpParents[l]).AddComponent<MeshRenderer>();
        }
        return Build.Add<Enemy>(go, e =>
        {
            e.type = type;
            e.navAgent = go.AddComponent<NavMeshAgent>();
            e.navAgent.stoppingDistance = 1.5f;
            e.anim = go.AddComponent<Animator>();
            e.exitPoint = Build.Obj("ExitPoint", go.transform, new Vector3(0, 0.8f, 0.9f)).transform;
            e.deadColliders = corpses;
            e.deadNavMeshObstacles = obstacles;
            e.hpDisplayParents = hpParents;
            e.hpDisplayRenderers = new MeshRenderer[0];
            e.meleeTrails = new[] { Build.Obj("Trail", go.transform).AddComponent<SpriteRenderer>() };
            e.deathParticlePrefabs = new[] { Template("EnemyBreak0"), Template("EnemyBreak1"), Template("EnemyBreak2") };
            e.missilePrefab = Templates.Shell("EnemyShell", missileType.ENEMY).gameObject;
            e.missileForceModifier = 20;
            // ~0 sets every bit, so the raycast mask covers all layers.
            e.layerMaskForRaycast = ~0;
        });
    }

    /// <summary>A tower facing -x with its coin inside (range 20); the scene lists it on the LevelBuilder.</summary>
    public static Int_Tower Tower(Vector3 position, towerType type)
    {
        GameObject root = Build.Obj("TowerElement", null, position);
        // A rotation of -90 degrees about y turns local forward (+z) to -x, so the tower faces -x.
        root.transform.rotation = Quaternion.Euler(0, -90, 0);
        GameObject go = Build.Obj("Tower", root.transform, default, "tower");
        GameObject model = Build.Obj("Model", go.transform);
        GameObject cannon = Build.Obj("Cannon", model.transform, new Vector3(0, 1, 0));
        Transform exit = Build.Obj("Exit", cannon.transform, new Vector3(0, 0, 1.2f)).transform;
        // The exit sits 1.2 in front of the cannon and is turned 180 degrees about y relative to
        // it.
        exit.localRotation = Quaternion.Euler(0, 180, 0);
        GameObject bar = Build.Obj("Lifebar", go.transform, new Vector3(0, 3, 0));
        Build.Obj("Fill", bar.transform).AddComponent<MeshRenderer>();
        LevelScene.Coin(position, false).transform.SetParent(go.transform, true);
        // Int_Tower is added bare so the Tower setter below can reference it; it is filled with
        // Build.Set only once the Tower exists.
        Int_Tower element = root.AddComponent<Int_Tower>();
        Tower tower = Build.Add<Tower>(go, t =>
        {
            t.isTowerType = type;
            t.intScript = element;
            t.towerCollider = Build.Add<BoxCollider>(go, c => { c.center = Vector3.up; c.size = new Vector3(2, 2, 2); });
            t.cannon = cannon;
            t.cannonExitPoint = exit;
            t.lifebarScalers = new[] { bar.transform };
            // One cooldown factor per tower level 0 to 2; the next two arrays hold six entries,
            // one per player number.
            t.cooldownModifierPerTowerLevel = new[] { 1f, 0.9f, 0.8f };
            t.minFireCooldownPerPlayerNumber = new[] { 2f, 2f, 2f, 2f, 2f, 2f };
            t.laserDamagePerPlayerNumber = new[] { 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f };
            t.maxDist = 20;
            t.missilePower = 10;
            t.missilePrefab = Templates.Shell("TowerShell", missileType.TOWER).gameObject;
            t.deathParticles = new[] { Template("TowerBreak0"), Template("TowerBreak1"), Template("TowerBreak2") };
            t.layerMaskForRaycast = ~0;
        });
        // Completes the two-way link from element to tower, then clears the centerFillImage that
        // Fill may have set.
        Build.Set(element, e => { e.tower = tower; e.allActivators = new A_Activator[0]; }).centerFillImage = null;
        return element;
    }

    /// <summary>A pickup's tagged trigger box.</summary>
    public static GameObject Pickup(Transform parent, string name, Vector3 position, string tag)
    {
        GameObject go = Build.Obj(name, parent, position, tag);
        // A 2x2x2 trigger box on the tagged object.
        Build.Add<BoxCollider>(go, c => { c.size = new Vector3(2, 2, 2); c.isTrigger = true; });
        return go;
    }

    /// <summary>A pickup with a model and an effect for each weapon; gives the given weapon, or a random one.</summary>
    public static WeaponPickup WeaponPickup(Transform parent, Vector3 position, int weaponInt, bool random = false)
    {
        GameObject go = Pickup(parent, "WeaponPickup", position, "WeaponPickup");
        return Build.Add<WeaponPickup>(go, p =>
        {
            p.weaponInt = weaponInt;
            p.randomizeWeaponInt = random;
            p.weaponModels = new GameObject[4];
            p.fxGameObjects = new GameObject[4];
            // Four model and effect children, one pair per weapon index 0 to 3.
            for (int k = 0; k < 4; k++) { p.weaponModels[k] = Build.Obj("Model" + k, go.transform); p.fxGameObjects[k] = Build.Obj("Fx" + k, go.transform); }
        });
    }
}
