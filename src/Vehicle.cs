/*
 * Runs one player's tank: it builds the tank's model, weapon and stats from the per-device vehicle
 * data kept in the AirConsole custom device state, then handles damage, healing, death, respawn,
 * boosters, pickups and level triggers during play. Initialize has to run before the vehicle is
 * used, because FixedUpdate and the trigger and damage handlers read the weapon it creates. With
 * delayed activation the tank stays hidden and marked dead until Activate is called. Triggers the
 * tank touches are sent by tag to the level objects they belong to. Weapon pickups go through
 * ApplyNewWeapon and ApplyVehicleDataIngame, which replace the weapon and write the changed data
 * back to the device state. GetHit lowers or raises hp and updates the lifebars; at zero hp it
 * starts a timed deactivation that Reactivate cancels and undoes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using Newtonsoft.Json.Linq;
using NDream.AirConsole;

public class Vehicle : MonoBehaviour
{
    /// <summary>
    /// Index into weaponPrefabs for the tank that Initialize builds when GlobalGameLogic.instance
    /// is null.
    /// </summary>
    [HideInInspector]
    public int defaultWeaponInt;
    /// <summary>
    /// Level written into all four weapon levels of the fallback vehicle data that Initialize
    /// creates when a device has none stored.
    /// </summary>
    [HideInInspector]
    public int defaultWeaponLevel;

    public Rigidbody rb;
    public GameLogic gl;
    public VehicleConfiguration vehicleConfig;
    /// <summary>
    /// AirConsole device id that keys every read and write of vehicle, coin and cooldown data in
    /// the custom device state.
    /// </summary>
    public int deviceId;
    public Driver driver;

    [HideInInspector]
    public A_Weapon weapon;
    [HideInInspector]
    public GameObject weaponGO;
    public Transform cannonRotationReference;
    /// <summary>
    /// Created in Awake as a child copying the spawn-time pose of cannonRotationReference; weapons
    /// swapped in during play are spawned here.
    /// </summary>
    public Transform newCannonRotationReference;
    private Vector3 localPosOfWeapon;

    public Transform enemyAimTarget;

    /// <summary>
    /// Parent recorded in Awake; the vehicle returns to it when it leaves a moving platform or
    /// dies.
    /// </summary>
    public Transform originalParent;

    public Transform armatureHead;

    public AudioSource audioSource;
    public AudioSource boosterAudioSource;

    /// <summary>
    /// Fill follows hp / fullHP and is colored lifebarLow below a quarter, lifebarFull otherwise.
    /// </summary>
    public Image lifebar;
    public Image lifebarBG;

    public Color lifebarFull;

    public Color lifebarLow;

    public Image cooldown;

    public Image tankOutline;

    /// <summary>
    /// Maximum hp, set by Initialize (fixed at 62 in the PvP arena); healing is clamped to it and
    /// the lifebar fill is measured against it.
    /// </summary>
    public float fullHP;
    /// <summary>
    /// Current hit points; a killing hit can leave it below zero, and GetHit treats any value at or
    /// below zero as death.
    /// </summary>
    [HideInInspector]
    public float hp;

    /// <summary>
    /// Running total of coin value, raised by valuePerCoin at the index taken from each coin's tag.
    /// </summary>
    public int coinsCollectedInLevel;
    /// <summary>
    /// Set on death and while a delayed-activation tank waits; cleared by Activate and Reactivate.
    /// </summary>
    public bool dead;
    public bool isBeingRespawnedInPvP;

    [HideInInspector] public Renderer[] renderersToColor;
    [HideInInspector] public Renderer rendererForBounds;

    [HideInInspector] public Vector3 vehicleTargetRot;

    public GameObject[] weaponPrefabs;

    /// <summary>
    /// Collected in Awake from this object and its children; only the GameObject of element 0 has
    /// its layer switched on death and respawn.
    /// </summary>
    [HideInInspector] public Collider[] allColliders;

    public Animator anim;

    /// <summary>
    /// Value per coin type; the same index from the coin's tag also selects the entry in
    /// coinPickupParticles.
    /// </summary>
    public int[] valuePerCoin;

    public ParticleSystem muzzleFlashParticles;

    public ParticleSystem driveParticles;

    public ParticleSystem[] coinPickupParticles;
    public ParticleSystem[] meleeGetHitParticles;
    public ParticleSystem[] weaponPickupParticles;

    /// <summary>
    /// Vehicle data kept for the PvP arena, set by Initialize there and again after every in-game
    /// weapon change.
    /// </summary>
    public JToken tempVehicleDataForPvP;

    /// <summary>
    /// Slot of this player's box in gl.pvpLogic.playerUIBoxes, whose lifebar GetHit mirrors in PvP.
    /// </summary>
    [HideInInspector]
    public int playerIndex;

    /// <summary>
    /// Debug switch: when it is set, the next FixedUpdate deals getHitFor damage and clears it.
    /// </summary>
    public bool dieManually;

    public float getHitFor;

    /// <summary>
    /// While boosted is true, FixedUpdate pushes along the forward axis of currentBooster scaled by
    /// currentBoostForce; entering a booster trigger sets it, leaving one or dying clears it.
    /// </summary>
    private bool boosted;
    private float currentBoostForce;
    private Transform currentBooster;

    public Transform offScreenIndicatorCube;

    public Color playerColor;
    public int playerColorIndex;

    /// <summary>
    /// When false, GetHit changes no hp and the lifebar stays hidden; it is turned off on death and
    /// back on by Reactivate.
    /// </summary>
    public bool allowDamage;
    public bool allowFriendlyFire;
    /// <summary>
    /// Scale for friendly damage, taken from the argument passed to Initialize.
    /// </summary>
    private float friendlyFireMulti;

    /// <summary>
    /// Handle of the pending Deactivate coroutine so Reactivate can cancel it.
    /// </summary>
    Coroutine deactivationCoroutine;

    /// <summary>
    /// Idle variation timing in FixedUpdate steps; a new random threshold is drawn from this range
    /// after each change.
    /// </summary>
    int minStepsForIdleAniChange = 350;
    int maxStepsForIdleAniChange = 1100;
    [HideInInspector]
    public int stepsSinceLastIdleAniChange;
    int currentStepsForIdleAniChange;

    public int pvpScore;

    public GameObject arenaCrown;

    public ParticleSystem lastTankWinParticles;

    /// <summary>
    /// Collects colliders and the audio source, records the starting parent and lines the cannon
    /// reference up with the driver before any weapon exists.
    /// </summary>
    private void Awake()
    {
        muzzleFlashParticles.Stop();
        driveParticles.Stop();
        allColliders = GetComponentsInChildren<Collider>();
        audioSource = GetComponent<AudioSource>();
        originalParent = transform.parent;
        cannonRotationReference.eulerAngles = driver.transform.eulerAngles;
        rb.WakeUp();
        // Random.Range with ints excludes the maximum, so thresholds run from 350 to 1099 steps.
        currentStepsForIdleAniChange = UnityEngine.Random.Range(minStepsForIdleAniChange, maxStepsForIdleAniChange);

        // A new empty transform copies the world pose of the cannon reference and is parented with
        // that pose kept, so weapons swapped in later spawn at the spawn-time mount point relative
        // to the tank.
        newCannonRotationReference = new GameObject().transform;
        newCannonRotationReference.name = "NewWeaponRef";
        newCannonRotationReference.position = cannonRotationReference.position;
        newCannonRotationReference.rotation = cannonRotationReference.rotation;
        newCannonRotationReference.SetParent(transform, true);
        
    }

    void Start()
    {
        // Coin particles are hidden until a pickup needs them; the other effects are only stopped
        // and stay active.
        for (int i = 0; i < coinPickupParticles.Length; i++)
        {
            coinPickupParticles[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < meleeGetHitParticles.Length; i++)
        {
            meleeGetHitParticles[i].Stop();
        }

        for (int i = 0; i < weaponPickupParticles.Length; i++)
        {
            weaponPickupParticles[i].Stop();
        }

        lastTankWinParticles.Stop();
    }

    /// <summary>
    /// Builds the tank from stored vehicle data when GlobalGameLogic exists, otherwise from
    /// defaultWeaponInt with default looks. The steps after the branch link the weapon back to this
    /// vehicle and run its Init, and they need weaponGO to exist.
    /// </summary>
    public void Initialize(bool delayActivation, float friendlyFireMultiplier)
    {
        if (GlobalGameLogic.instance != null)
        {
            JToken vehicleData = GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(), deviceId);

            // Missing or empty data, or data that GameStateManager does not report for this
            // device, is replaced with validated defaults and saved back with a coin count of
            // zero, so the keys read below are set.
            if (vehicleData == null || !vehicleData.HasValues || !GameStateManager.HasVehicleData(AirConsole.instance.GetCustomDeviceState(), deviceId))
            {
                Debug.LogWarning("Vehicle Init: no vehicle data for device " + deviceId + " using defaults");
                vehicleData = AirConsoleInputAssembly.ValidateVehicleData(new JObject(), 100);
                vehicleData["preferredWeapon"] = 0;
                vehicleData["weaponLevels"]["howitzerLevel"] = defaultWeaponLevel;
                vehicleData["weaponLevels"]["cannonLevel"] = defaultWeaponLevel;
                vehicleData["weaponLevels"]["gatlingLevel"] = defaultWeaponLevel;
                vehicleData["weaponLevels"]["laserLevel"] = defaultWeaponLevel;
                vehicleData["selectedEngine"] = 0;
                vehicleData["selectedArmor"] = 0;
                AirConsole.instance.SetCustomDeviceState(GameStateManager.UpdateVehicleData(AirConsole.instance.GetCustomDeviceState(), deviceId, vehicleData));
                AirConsole.instance.SetCustomDeviceState(GameStateManager.UpdateCoinData(AirConsole.instance.GetCustomDeviceState(), deviceId, 0));
            }

            if (vehicleData != null && vehicleData.HasValues)
            {
                // In the PvP arena every player gets the same loadout whatever they stored: weapon
                // 0, engine 1, armor 0 and all weapon levels at 1.
                if (gl.isPvPArena)
                {
                    vehicleData["preferredWeapon"] = 0;
                    vehicleData["selectedEngine"] = 1;
                    vehicleData["selectedArmor"] = 0;
                    vehicleData["weaponLevels"]["howitzerLevel"] = 1;
                    vehicleData["weaponLevels"]["cannonLevel"] = 1;
                    vehicleData["weaponLevels"]["gatlingLevel"] = 1;
                    vehicleData["weaponLevels"]["laserLevel"] = 1;
                }

                vehicleConfig.ApplyVehicleData(vehicleData);


                // preferredWeapon indexes weaponPrefabs directly, so it must be below
                // weaponPrefabs.Length.
                weaponGO = Instantiate(weaponPrefabs[(int)vehicleData["preferredWeapon"]], cannonRotationReference.position, cannonRotationReference.rotation);

                if (gl.isPvPArena)
                {
                    // In PvP, hit points are fixed instead of being computed from the loadout.
                    fullHP = 62f;
                    tempVehicleDataForPvP = vehicleData;
                }
                else
                {
                    fullHP = VehicleSettings.GetHitpoints(GlobalGameLogic.GetVehicleStats(), vehicleData);
                }
                // Drive force and top speed still come from the data, so in PvP they follow the
                // forced engine 1.
                driver.driveForceMulti = VehicleSettings.GetDriveForceMulti(GlobalGameLogic.GetVehicleStats(), vehicleData);
                driver.maxPositiveSpeed = VehicleSettings.GetMaxSpeed(GlobalGameLogic.GetVehicleStats(), vehicleData);
                driver.basicMaxSpeed = VehicleSettings.GetBasicMaxSpeed();

                weapon = weaponGO.GetComponent<A_Weapon>();
                weapon.cooldown = VehicleSettings.GetWeaponCooldown(GlobalGameLogic.GetVehicleStats(), vehicleData);
                // The cooldown is also written into this device's custom state.
                AirConsole.instance.SetCustomDeviceState(GameStateManager.SetCooldown(AirConsole.instance.GetCustomDeviceState(), deviceId, weapon.cooldown));

                weapon.missilePower = VehicleSettings.GetWeaponDamage(GlobalGameLogic.GetVehicleStats(), vehicleData);
                // Indirect hits deal 60% of direct damage; a missilePower of 10 gives 6.
                weapon.indirectMissilePower = weapon.missilePower * 0.6f;
                weapon.weaponLevel = VehicleSettings.GetWeaponLevel(vehicleData);

                // selectedColor must be a valid index into gl.playerColors.
                playerColorIndex = (int)vehicleData["selectedColor"];
                playerColor = gl.playerColors[playerColorIndex];
            }
        }

        else
        {
            Debug.Log("no GGL for player " + playerIndex + " using default config. DOES NOT INCLUDE CORRECT DAMAGE / COOLDOWN VALUES");
            vehicleConfig.DisplayTankModels(defaultWeaponInt, 0, 0, 0, false);

            weaponGO = Instantiate(weaponPrefabs[defaultWeaponInt], cannonRotationReference.position, cannonRotationReference.rotation);

            vehicleConfig.ColorAllRenderers(0);
        }

        // Both branches share the setup from here on: hp starts full and the cooldown display
        // starts empty.
        hp = fullHP;

        lifebar.fillAmount = 1;

        weapon = weaponGO.GetComponent<A_Weapon>();

        weapon.vehicle = this;

        cooldown.fillAmount = 0;

        weapon.Init();

        // The weapon becomes a child with its world pose kept, so it follows the tank from where
        // it spawned.
        weaponGO.transform.SetParent(transform, true);

        friendlyFireMulti = friendlyFireMultiplier;

        muzzleFlashParticles.transform.position = weapon.exitPoint.position;

        // With delayed activation the object is disabled, its UI is hidden and it is marked dead
        // until Activate is called.
        if (delayActivation)
        {
            gameObject.SetActive(false);
            lifebar.enabled = false;
            lifebarBG.enabled = false;
            cooldown.enabled = false;
            tankOutline.enabled = false;
            driver.centerOfMassDebugSphere.gameObject.SetActive(false);
            dead = true;
            driver.arrowCircleSprite.enabled = false;
        }

        if(!allowDamage)
        {
            lifebar.enabled = false;
            lifebarBG.enabled = false;
        }
    }

    /// <summary>
    /// Swaps the weapon during play. The old weapon's live and pending missiles are destroyed
    /// first, then the weapon itself; the new data is then saved, applied to the model and used to
    /// spawn and set up a new weapon. fullHP and hp are left unchanged, so a swap keeps the current
    /// health.
    /// </summary>
    private void ApplyVehicleDataIngame(JToken newData)
    {
        for(int i = 0; i < weapon.missileInstances.Count; i++)
        {
            Destroy(weapon.missileInstances[i].gameObject);
        }

        if (weapon.newMissileInstance != null)
        {
            Destroy(weapon.newMissileInstance.gameObject);
        }

        

        Destroy(weaponGO);

        // Animator layer 1 is weighted out and both shooting flags are cleared so the old weapon's
        // firing pose does not carry over.
        anim.SetLayerWeight(1, 0);
        anim.SetBool("ShootGatling", false);
        anim.SetBool("Shoot", false);

        //save vehicle data
        AirConsole.instance.SetCustomDeviceState(GameStateManager.UpdateVehicleData(AirConsole.instance.GetCustomDeviceState(), deviceId, newData));

        //config model
        vehicleConfig.ApplyVehicleData(newData);

        //spawn new weapon
        weaponGO = Instantiate(weaponPrefabs[(int)newData["preferredWeapon"]], newCannonRotationReference.position, newCannonRotationReference.rotation);

        //config new weapon
        driver.driveForceMulti = VehicleSettings.GetDriveForceMulti(GlobalGameLogic.GetVehicleStats(), newData);
        driver.maxPositiveSpeed = VehicleSettings.GetMaxSpeed(GlobalGameLogic.GetVehicleStats(), newData);
        driver.basicMaxSpeed = VehicleSettings.GetBasicMaxSpeed();

        weapon = weaponGO.GetComponent<A_Weapon>();
        
        weapon.cooldown = VehicleSettings.GetWeaponCooldown(GlobalGameLogic.GetVehicleStats(), newData);
        // As in Initialize, the new cooldown is pushed to this device's state.
        AirConsole.instance.SetCustomDeviceState(GameStateManager.SetCooldown(AirConsole.instance.GetCustomDeviceState(), deviceId, weapon.cooldown));

        weapon.missilePower = VehicleSettings.GetWeaponDamage(GlobalGameLogic.GetVehicleStats(), newData);
        weapon.indirectMissilePower = weapon.missilePower * 0.6f;
        weapon.weaponLevel = VehicleSettings.GetWeaponLevel(newData);

        playerColorIndex = (int)newData["selectedColor"];
        playerColor = gl.playerColors[playerColorIndex];

        

        //config weapon reference
        weapon = weaponGO.GetComponent<A_Weapon>();

        weapon.vehicle = this;

        cooldown.fillAmount = 0;

        weapon.Init();

        weaponGO.transform.SetParent(transform, true);

        tempVehicleDataForPvP = newData;
    }

    /// <summary>
    /// Counterpart to the delayed activation in Initialize: shows the tank's UI and clears dead,
    /// but does not re-enable the GameObject or change hp.
    /// </summary>
    public void Activate()
    {
        if (allowDamage)
        {
            lifebar.enabled = true;
            lifebarBG.enabled = true;
        }
        else
        {
            lifebar.enabled = false;
            lifebarBG.enabled = false;
        }
        tankOutline.enabled = true;
        driver.arrowCircleSprite.enabled = true;
        dead = false;
        cooldown.enabled = true;
        driver.centerOfMassDebugSphere.gameObject.SetActive(true);
    }

    /// <summary>
    /// Dispatches by tag. The SingleTrigger script sits on the trigger itself, PayWall is searched
    /// for under the trigger's root, and the other handlers sit on the trigger's parent. Tags
    /// containing "Coin" are only tested after all the exact tags above fail.
    /// </summary>
    void OnTriggerEnter(Collider trigger)
    {
        if (trigger.tag == "SingleTrigger")
        {
            trigger.GetComponent<SingleTrigger>().PlayerEntersTrigger(this);
        }
        else if (trigger.tag == "MultiTrigger")
        {
            trigger.transform.parent.GetComponent<MultiTrigger>().PlayerEntersTrigger(this);
        }
        else if(trigger.tag == "LevelSelectionTrigger")
        {
            trigger.transform.parent.GetComponent<LevelSelectionTrigger>().PlayerEntersTrigger(this);
        }
        else if(trigger.tag == "VehicleAssemblyDoor")
        {
            trigger.transform.parent.GetComponent<VehicleAssemblyEntrance>().PlayerEntersDoorTrigger(this);
        }
        else if(trigger.tag == "LevelInfoTrigger")
        {
            trigger.transform.parent.GetComponent<LevelSelectionTrigger>().PlayerEntersInfoTrigger(this);
        }
        else if(trigger.tag == "RespawnInfoTrigger")
        {
            trigger.transform.parent.GetComponent<Int_RespawnSwitch>().PlayerEntersInfoTrigger(this);
        }
        else if(trigger.tag == "LaserProximityTrigger")
        {
            trigger.transform.parent.GetComponent<Int_LaserBarrier>().PlayerEntersProxTrigger(this);
        }
        else if(trigger.tag == "SpikeDamageTrigger")
        {
            trigger.transform.parent.GetComponent<SpikeTrap>().PlayerEntersDmgTrigger(this);
        }
        else if(trigger.tag == "PayWallProximityTrigger")
        {
            trigger.transform.root.GetComponentInChildren<PayWall>().PlayerEntersProxTrigger(this);
        }
        else if(trigger.tag == "MovingPlatformTrigger")
        {
            // Becoming a child of the platform carries the tank along with it; the world pose is
            // kept so the tank does not jump.
            transform.SetParent(trigger.transform.parent, true);
        }
        else if(trigger.tag == "HintTrigger")
        {
            trigger.transform.parent.GetComponent<HintSign>().PlayerEntersInfoTrigger(this);
        }
        else if (trigger.tag.Contains("Coin"))
        {
            // The coin is disabled, its value added, its particle slot shown and played, and then
            // its Coin component is told about the pickup.
            audioSource.PlayOneShot(gl.sfx.pickUpCoin);
            trigger.gameObject.SetActive(false);
            int coinVal;
            // The coin value index is what follows "Coin" in the tag, so a tag like "Coin2" gives
            // 2. If parsing fails, as for a plain "Coin", coinVal stays 0 and the coin counts as
            // the first value and particle slot.
            int.TryParse(trigger.tag.Substring(4), out coinVal);
            coinsCollectedInLevel += valuePerCoin[coinVal];

            if (!coinPickupParticles[coinVal].gameObject.activeSelf)
            {
                coinPickupParticles[coinVal].gameObject.SetActive(true);
            }

            coinPickupParticles[coinVal].Play();

            trigger.gameObject.GetComponent<Coin>().GetPickedUp(gl);   
        }
        else if (trigger.tag == "Booster")
        {
            currentBooster = trigger.transform;
            // The normal booster uses driver.boostForceMulti and plays the booster sound; the slow
            // one below uses boostForceMultiSlow and plays no sound.
            currentBoostForce = driver.boostForceMulti;
            trigger.GetComponent<Booster>().PlayerEnters(this);
            boosterAudioSource.Play();
            boosted = true;
        }
        else if (trigger.tag == "BoosterSlow")
        {
            currentBooster = trigger.transform;
            trigger.GetComponent<Booster>().PlayerEnters(this);
            currentBoostForce = driver.boostForceMultiSlow;
            boosted = true;
        }
        else if(trigger.tag == "HealthUp")
        {
            audioSource.PlayOneShot(gl.sfx.pickUpCoin);
            trigger.gameObject.SetActive(false);
            // Negative damage heals: GetHit subtracts -35, which adds 35 hp capped at fullHP.
            // Element 3 of coinPickupParticles serves as the heal effect.
            GetHit(-35, causeOfDamage.HEALTHUP, trigger.transform.position, false);
            if (!coinPickupParticles[3].gameObject.activeSelf)
            {
                coinPickupParticles[3].gameObject.SetActive(true);
            }
            coinPickupParticles[3].Play();
        }
        else if(trigger.tag == "WeaponPickup")
        {
            // weaponInt picks both the new weapon prefab, through ApplyNewWeapon, and the pickup
            // particle to play.
            int weaponInt = trigger.gameObject.GetComponent<WeaponPickup>().weaponInt;
            audioSource.PlayOneShot(gl.sfx.changeWeaponInPvP);
            ApplyNewWeapon(weaponInt);
            trigger.gameObject.SetActive(false);
            weaponPickupParticles[weaponInt].Play();
        }
    }

    /// <summary>
    /// Mirrors OnTriggerEnter for the triggers that track presence; "doortrigger" is handled only
    /// on exit.
    /// </summary>
    void OnTriggerExit(Collider trigger)
    {
        if (trigger.tag == "doortrigger")
        {
            trigger.GetComponent<A_Activator>().PlayerLeavesTrigger(this);
        }
        else if (trigger.tag == "LevelSelectionTrigger")
        {
            trigger.transform.parent.GetComponent<LevelSelectionTrigger>().PlayerLeaves(this);
        }
        else if (trigger.tag == "SingleTrigger")
        {
            trigger.GetComponent<SingleTrigger>().PlayerLeavesTrigger(this);
        }
        else if (trigger.tag == "MultiTrigger")
        {
            trigger.transform.parent.GetComponent<MultiTrigger>().PlayerLeavesTrigger(this);
        }
        else if(trigger.tag == "VehicleAssemblyDoor")
        {
            trigger.transform.parent.GetComponent<VehicleAssemblyEntrance>().PlayerLeavesDoorTrigger(this);
        }
        else if (trigger.tag == "LevelInfoTrigger")
        {
            trigger.transform.parent.GetComponent<LevelSelectionTrigger>().PlayerLeavesInfoTrigger(this);
        }
        else if (trigger.tag == "RespawnInfoTrigger")
        {
            trigger.transform.parent.GetComponent<Int_RespawnSwitch>().PlayerLeavesInfoTrigger(this);
        }
        else if (trigger.tag == "LaserProximityTrigger")
        {
            trigger.transform.parent.GetComponent<Int_LaserBarrier>().PlayerLeavesProxTrigger(this);
        }
        else if (trigger.tag == "SpikeDamageTrigger")
        {
            trigger.transform.parent.GetComponent<SpikeTrap>().PlayerLeavesDmgTrigger(this);
        }
        else if(trigger.tag == "PayWallProximityTrigger")
        {
            trigger.transform.root.GetComponentInChildren<PayWall>().PlayerLeavesProxTrigger(this);
        }
        else if(trigger.tag == "MovingPlatformTrigger")
        {
            // The parent is restored only if the tank is still on this platform, so leaving one
            // platform after entering another keeps the newer parent.
            if(trigger.transform.parent == transform.parent)
            {
                transform.SetParent(originalParent, true);
            }
        }
        else if (trigger.tag == "HintTrigger")
        {
            trigger.transform.parent.GetComponent<HintSign>().PlayerLeavesInfoTrigger(this);
        }
        else if (trigger.tag == "Booster" || trigger.tag == "BoosterSlow")
        {
            // Leaving either booster type stops the boost and the booster sound.
            boosted = false;
            boosterAudioSource.Stop();
            trigger.GetComponent<Booster>().PlayerLeaves(this);
        }
    }

    /// <summary>
    /// Positive damage hurts and negative damage heals. The hit animation and sounds run even when
    /// damage is disabled, but hp changes only when allowDamage is set and no scene is loading. In
    /// PvP, damage from this vehicle to itself is scaled by gl.friendlyFireMultiplierPvPSelf, which
    /// takes precedence over the isFriendlyFire scaling.
    /// </summary>
    public void GetHit(float damage, causeOfDamage damageSource, Vector3 positionOfHitOrigin, bool isFriendlyFire = false, Vehicle pvpDmgSource = null)
    {
        if (damage > 0)
        {
            anim.SetBool("GetHit", true);
            StartCoroutine(ResetAni("GetHit", 0.5f, false, 0));
        }
        else
        {
            Debug.LogWarning(AirConsole.instance.GetNickname(deviceId) + ": health up, value " + damage + ". hp before: " + hp);
        }

        if (allowDamage && !SceneController.instance.SceneIsLoading)
        {
            if (gl.isPvPArena && pvpDmgSource != null && pvpDmgSource == this)
            {
                damage *= gl.friendlyFireMultiplierPvPSelf;
            }
            else if (isFriendlyFire)
            {
                damage *= friendlyFireMulti;
            }

            float oldHP = hp;
            hp -= damage;

            //fyi: hp could be lower than 0 here

            if (hp > fullHP) hp = fullHP;
            Debug.Log("player got hit by " + damageSource + ". damage: " + damage + ", hp before: " + oldHP + ", hp now: " + hp);

            // Example with fullHP 62: hp 50 taking 35 leaves 15, a fill of 15/62 ≈ 0.24, which is
            // under 0.25, so the low color is used. Healing 35 from 50 gives 85, which is clamped
            // to 62 before this fill is computed.
            lifebar.fillAmount = hp / fullHP;
            // In PvP the player's UI box lifebar mirrors the same fill and color threshold.
            if(gl.isPvPArena)
            {
                gl.pvpLogic.playerUIBoxes[playerIndex].lifebar.fillAmount = lifebar.fillAmount;

                if(lifebar.fillAmount < 0.25f)
                {
                    gl.pvpLogic.playerUIBoxes[playerIndex].lifebar.color = lifebarLow;
                }
                else
                {
                    gl.pvpLogic.playerUIBoxes[playerIndex].lifebar.color = lifebarFull;
                }
            }
            if (lifebar.fillAmount < 0.25f)
            {
                lifebar.color = lifebarLow;
            }
            else
            {
                lifebar.color = lifebarFull;
            }

            // A zero origin means no position is given. Otherwise the first melee particle faces
            // the origin and turns 180 degrees to point away from it, and then all melee particles
            // play.
            if (damageSource == causeOfDamage.MELEEENEMY && positionOfHitOrigin != Vector3.zero)
            {
                meleeGetHitParticles[0].gameObject.transform.LookAt(positionOfHitOrigin);
                meleeGetHitParticles[0].gameObject.transform.Rotate(0, 180, 0);
                for(int i = 0; i < meleeGetHitParticles.Length; i++)
                {
                    meleeGetHitParticles[i].Play();
                }
            }

            // Death stops driving, boosting and sounds, hides the UI, detaches the tank from any
            // platform and schedules deactivation two seconds later. allowDamage is switched off
            // here, so later hits before Reactivate skip this whole block.
            if (hp <= 0)
            {
                audioSource.PlayOneShot(gl.sfx.TankDies());
                dead = true;
                driver.accelerating = false;
                anim.SetBool("Die", true);
                driver.arrowCircleSprite.enabled = false;
                allowDamage = false;
                cooldown.enabled = false;
                tankOutline.enabled = false;
                weapon.PlayerDied();
                transform.SetParent(originalParent, true);
                driver.driverAudioSrc.Stop();
                boosted = false;
                boosterAudioSource.Stop();
                deactivationCoroutine = StartCoroutine(Deactivate());
                lifebarBG.enabled = false;

                // The first collider's object moves to layer 15; Reactivate sets it back to 9.
                allColliders[0].gameObject.layer = 15;
                gl.PlayerDied(this, damageSource, pvpDmgSource);

            }
            else if (!audioSource.isPlaying)
            {
                audioSource.PlayOneShot(gl.sfx.TankGetsDamaged());
            }
        }
        else if (!audioSource.isPlaying)
        {
            audioSource.PlayOneShot(gl.sfx.TankGetsDamaged());
        }
    }

    /// <summary>
    /// Pushes the tank away from the blast. The force scales with the offset from the origin, the
    /// mass and the missile velocity: 2 units away, mass 10 and velocity 20 give 2 × 10 × 20 × 0.3
    /// = 120.
    /// </summary>
    public void HitByHowitzerExplosion(Vector3 originPos, float missileVelocity)
    {
        Debug.Log("player hit indirectly by howitzer with velocity: " + missileVelocity + ", adding force * " + missileVelocity * 2);
        rb.AddForce((transform.position - originPos) * rb.mass * missileVelocity * 0.3f);
    }

    /// <summary>
    /// Starts from this device's stored vehicle data, validated, and sets the weapon to
    /// newWeaponInt with engine 1 and armor 1 before the in-game swap saves it.
    /// </summary>
    void ApplyNewWeapon(int newWeaponInt)
    {
        anim.Play("Tank_Idle");

        //get a copy of the vehicle data and apply the new values
        JToken newData = AirConsoleInputAssembly.ValidateVehicleData(GameStateManager.GetVehicleData(AirConsole.instance.GetCustomDeviceState(), deviceId) as JObject, 200);
        newData["preferredWeapon"] = newWeaponInt;
        newData["selectedEngine"] = 1;
        newData["selectedArmor"] = 1;

        //apply new data to vehicle
        ApplyVehicleDataIngame(newData);
    }

    void FixedUpdate()
    {

        if (boosted)
        {
            // Force is booster forward × mass × driver.basicMaxSpeed × currentBoostForce, applied
            // on every physics step while the tank is inside.
            rb.AddForce(currentBooster.forward * rb.mass * driver.basicMaxSpeed * currentBoostForce);
        }

        if (dieManually)
        {
            GetHit(getHitFor, causeOfDamage.DEBUG, Vector3.zero, false);
            dieManually = false;
        }

        // Falling below y = -40 deals 1000 damage each step; once that kills the tank, allowDamage
        // is false and later calls leave hp alone.
        if(transform.position.y < -40)
        {
            GetHit(1000, causeOfDamage.OUTSIDELEVEL, Vector3.zero, false);
        }

        if (weapon.buttonIsDown) return; //return if player is shooting (no idle animation needed)

        stepsSinceLastIdleAniChange++;

        // With a threshold of 500 the variation fires on step 501. IdleVar becomes 1 or 2 (the int
        // Range excludes 3), and ResetAni sets it back to 0 half a second later. At 50 steps a
        // second, the 350 to 1099 range is about 7 to 22 seconds.
        if(stepsSinceLastIdleAniChange > currentStepsForIdleAniChange)
        {
            stepsSinceLastIdleAniChange = 0;
            currentStepsForIdleAniChange = UnityEngine.Random.Range(minStepsForIdleAniChange, maxStepsForIdleAniChange);
            anim.SetInteger("IdleVar", UnityEngine.Random.Range(1,3));
            StartCoroutine(ResetAni("IdleVar", 0.5f, false, 0));
        }
    }

    /// <summary>
    /// Disables the object two seconds after death unless Reactivate stops it first.
    /// </summary>
    IEnumerator Deactivate()
    {
        yield return new WaitForSeconds(2);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Restores a dead tank for respawn. In PvP it first resets to weapon 0 through ApplyNewWeapon.
    /// It then re-enables the UI and the weapon, registers the player as alive again, restores the
    /// collider layer, cancels any pending deactivation and refills hp.
    /// </summary>
    public void Reactivate()
    {
        if (gl.isPvPArena)
        {
            ApplyNewWeapon(0);
        }

        Debug.Log("respawn over");
        rb.velocity = Vector3.zero;
        driver.arrowCircleSprite.enabled = true;
        cooldown.enabled = true;
        cooldown.fillAmount = 0;
        tankOutline.enabled = true;
        weapon.PlayerRespawned();
        gl.notDeadPlayers.Add(this);
        Debug.Log("added player w id " + deviceId + " to notDeadPlayers in Vehicle Reactivate. new count: " + gl.notDeadPlayers.Count);

        gl.inputHandler.PlayerWasRevived(deviceId);

        // Coin particles are hidden again, as in Start.
        for (int i = 0; i < coinPickupParticles.Length ; i++)
        {
            coinPickupParticles[i].gameObject.SetActive(false);
        }
        
        allColliders[0].gameObject.layer = 9;
        if (deactivationCoroutine != null) StopCoroutine(deactivationCoroutine);
        dead = false;
        allowDamage = true;
        hp = fullHP;
        Debug.Log("reactivated player. Full hp is " + fullHP + ", set hp to " + hp);
        lifebar.fillAmount = 1;
        lifebar.color = lifebarFull;
        lifebarBG.enabled = true;
        anim.SetBool("Die", false);
        anim.Play("Tank_Idle", 0);
    }

    /// <summary>
    /// Scans gl.lb.currentLevel linearly for the element closest to the tank; returns null for an
    /// empty list or when every element is 100000 units or more away.
    /// </summary>
    LevelElement FindNearestLevelTile()
    {
        if (gl.lb.currentLevel.Count > 0)
        {
            float smallestDistance = 100000;
            LevelElement closestTile = gl.lb.currentLevel[0];
            for (int i = 0; i < gl.lb.currentLevel.Count; i++)
            {
                float distToTile = Vector3.Distance(gl.lb.currentLevel[i].transform.position, transform.position);
                if (distToTile < smallestDistance)
                {
                    smallestDistance = distToTile;
                    closestTile = gl.lb.currentLevel[i];
                }
            }
            if(smallestDistance < 100000)
            {
                return closestTile;
            }
            else
            {
                return null;
            }
        }
        else
        {
            return null;
        }

    }

    /// <summary>
    /// After the wait, "IdleVar" is set as an integer to intValue and any other name is set as a
    /// bool to boolValue; GetHit and FixedUpdate use this to return triggered parameters to false
    /// and 0.
    /// </summary>
    public IEnumerator ResetAni(string name, float wait, bool boolValue = false, int intValue = 0)
    {
        yield return new WaitForSeconds(wait);
        if(name != "IdleVar")
        {
            anim.SetBool(name, boolValue);
        }
        else
        {
            anim.SetInteger(name, intValue);
        }
    }
}
