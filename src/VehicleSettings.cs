/*
 * Holds the vehicle balance tables as JSON built in code, plus static readers that look up a
 * vehicle's stats from its selected part indices. VehicleStats builds fresh stat tables on every
 * call. As a side effect, it sets the static maxima used to scale UI bars, so before it first runs
 * those getters return 0 and GetMaxFirerate returns 4. VehiclePrices builds a separate price
 * table. Fire rate is derived as firerateBaseVal minus the weapon cooldown.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class VehicleSettings : MonoBehaviour
{
	private static float maxSpeed;
	private static float maxHP;
	static float firerateBaseVal = 4;
	private static float maxFirerate;
	private static float maxFirePower;
	private static float basicMaxSpeed;
	private static float lowestCooldown;
	private static float lowestArmorPenalty;
	/// <summary>
	/// Holds 1.3, the largest weapon factor; GetMaxDriveForceMulti relies on it being the top
	/// value.
	/// </summary>
	private static float lowestWeaponPenalty;
	private static float highestDriveForceBase;

	/// <summary>
	/// Returns a new price table with a three-entry array, one price per level, for each weapon and
	/// for armor and engine, plus one flat skin price.
	/// </summary>
	public static JToken VehiclePrices()
	{
        JObject possibleUpgradeData = new JObject();

		JObject weaponPrices = new JObject();
		int[] cppr = new int[]{ 0, 12, 26};
		int[] gppr = new int[]{ 8, 12, 26};
		int[] hppr = new int[]{ 9, 13, 26};
		int[] lppr = new int[]{ 8, 12, 26};
		weaponPrices.Add ("cannonPrices", new JArray(cppr));
		weaponPrices.Add ("gatlingPrices", new JArray(gppr));
		weaponPrices.Add ("howitzerPrices", new JArray(hppr));
		weaponPrices.Add ("laserPrices", new JArray(lppr));
        possibleUpgradeData.Add("weaponPrices", weaponPrices);

		JObject vehiclepricesPart = new JObject();
		int[] armp = new int[]{ 0, 12, 24};
		int[] enginep = new int[]{0, 12, 24};
		int skinp = 3;
		vehiclepricesPart.Add ("armorPrices", new JArray(armp));
		vehiclepricesPart.Add ("enginePrices", new JArray(enginep));
		vehiclepricesPart.Add ("skinPrice", skinp);
        possibleUpgradeData.Add("vehiclePrices", vehiclepricesPart);

        Debug.Log("defined upgrade prices: " + possibleUpgradeData);

        return possibleUpgradeData;
	}

	public static float GetMaxSpeed()
	{
		return maxSpeed;
	}

	/// <summary>
	/// After VehicleStats has run, this is 2.2 × 1 × 1.3 = 2.86, combining the top engine value
	/// with the largest armor and weapon factors in the tables.
	/// </summary>
	public static float GetMaxDriveForceMulti ()
	{
		return highestDriveForceBase * lowestArmorPenalty * lowestWeaponPenalty;
	}

	public static float GetMaxHitPoints()
	{
		return maxHP;
	}

	public static float GetMaxWeaponDamage()
	{
		return maxFirePower;
	}

	public static float GetMaxFirerate()
	{
		// Recomputed on each call: 4 − 0.08 = 3.92 once WeaponStats has run, with lowestCooldown
		// being the gatling level-2 cooldown.
		maxFirerate = firerateBaseVal - lowestCooldown;
		return maxFirerate;
	}

	public static JToken VehicleStats()
	{
		// The engine, armor and weapon builders each refresh their static maxima before the JSON
		// is assembled.
		JToken engineS = EngineStats ();
		JToken armorS = ArmorStats ();
		JToken weaponS = WeaponStats ();

		JObject vehicleStats = new JObject { 
			{"weaponStats", weaponS},
			{"engineStats", engineS},
			{"armorStats", armorS}
		};

		return vehicleStats;
	}

	private static JToken ArmorStats()
	{
		JObject armorStats = new JObject ();
		lowestArmorPenalty = 1f;
		maxHP = 160;
		// One hit point value per armor level from 0 to 2. The top value equals maxHP, so level 2
		// fills the hit point bar.
		float[] armorPoints = new float[3]{ 100, 130, maxHP};
		// Multiplies drive force in GetDriveForceMulti and is indexed by the same armor level.
		float[] armorPenaltyFactor = new float[3]{ 1, 0.98f, 0.94f};
		armorStats.Add ("hitpointsPerLevel", new JArray(armorPoints));
		armorStats.Add ("armorPenaltyFactor", new JArray(armorPenaltyFactor));

		return armorStats;
	}

	private static JToken EngineStats ()
	{
		JObject engineStats = new JObject ();
		highestDriveForceBase = 2.2f;
		// maxSpeed is read by the parameterless GetMaxSpeed; the overload below looks up the
		// selected engine instead.
		maxSpeed = 13;
        basicMaxSpeed = 9;
		// Both arrays are indexed by selectedEngine. The top entries are the stored maxima, and
		// the bottom max speed is basicMaxSpeed.
		float[] driveForceMultis = new float[3]{1.8f, 2f, highestDriveForceBase};
		float[] maxSpeeds = new float[3]{basicMaxSpeed,11f,maxSpeed};
		engineStats.Add ("driveForceMultis", new JArray (driveForceMultis));
		engineStats.Add ("maxSpeeds", new JArray (maxSpeeds));
		return engineStats;
	}

	private static JToken WeaponStats ()
	{
		JObject weaponStats = new JObject ();
		lowestWeaponPenalty = 1.3f;
		lowestCooldown = 0.08f;
		maxFirePower = 35;

		// only count up to lvl 3; more advanced weapon is just more expensive
		float[] weaponPenaltyFactors = new float[4]{1.1f, 1f, 0.9f, lowestWeaponPenalty};

		JObject shootingCooldowns = new JObject ();
		// Cooldowns per weapon level from 0 to 2. GetFirerate turns them into rates; for example,
		// cannon level 1 gives 4 − 0.4 = 3.6.
		float[] cannonCooldowns = new float[3]{0.5f, 0.4f, 0.3f};
		float[] gatlingCooldowns = new float[3]{0.13f, 0.1f, lowestCooldown};
		float[] howitzerCooldowns = new float[3]{1.2f, 1.05f, 0.9f};
		float[] laserCooldowns = new float[3]{0f, 0f, 0f}; //doesnt shoot anyway
		shootingCooldowns.Add ("cannonCooldowns", new JArray(cannonCooldowns));
		shootingCooldowns.Add ("gatlingCooldowns", new JArray(gatlingCooldowns));
		shootingCooldowns.Add ("howitzerCooldowns", new JArray(howitzerCooldowns));
		shootingCooldowns.Add ("laserCooldowns", new JArray(laserCooldowns));

        JObject weaponDamage = new JObject();
        float[] cannonDamages = new float[3]{ 12, 15, 19 };
        float[] gatlingDamages = new float[3]{ 2.8f, 3.8f, 5 };
        // Howitzer level 2 holds maxFirePower, the largest damage here, so only it fills the
        // firepower bar. Cannon level 2 fills 19 / 35 ≈ 0.54.
        float[] howitzerDamages = new float[3]{25, 30, maxFirePower};
        float[] laserDamages = new float[3]{0.45f, 0.75f, 1.25f};
        weaponDamage.Add("cannonDamages", new JArray(cannonDamages));
        weaponDamage.Add("gatlingDamages", new JArray(gatlingDamages));
        weaponDamage.Add("howitzerDamages", new JArray(howitzerDamages));
        weaponDamage.Add("laserDamages", new JArray(laserDamages));

        weaponStats.Add ("weaponPenaltyFactors", new JArray(weaponPenaltyFactors));
		weaponStats.Add ("cooldowns", shootingCooldowns);
        weaponStats.Add("weaponDamage", weaponDamage);

        return weaponStats;
	}

	public static float GetHitpoints(JToken vehicleStats, JToken vehicleData)
	{
		// selectedArmor must be a level from 0 to 2, as there is no range check.
		return (float) vehicleStats ["armorStats"] ["hitpointsPerLevel"] [(int)vehicleData ["selectedArmor"]];
	}

    public static float GetDriveForceMulti(JToken vehicleStats, JToken vehicleData)
    {
        // Multiplies engine base, armor factor and weapon factor. For example, engine 1, armor 2
        // and cannon give 2 × 0.94 × 1.1 = 2.068.
        float multiTemp = (float)vehicleStats["engineStats"]["driveForceMultis"][(int)vehicleData["selectedEngine"]];
        multiTemp *= (float)vehicleStats["armorStats"]["armorPenaltyFactor"][(int)vehicleData["selectedArmor"]];
        multiTemp *= (float)vehicleStats["weaponStats"]["weaponPenaltyFactors"][(int)vehicleData["preferredWeapon"]];
        // With the tables built here, the product is at least 1.8 × 0.94 × 0.9 ≈ 1.52, so the
        // clamp to 1 only acts on other tables.
        if (multiTemp < 1)
        {
            multiTemp = 1;
            Debug.LogWarning("drive force multi < 1, setting to 1");
        }
        return multiTemp;
    }

    public static float GetMaxSpeed(JToken vehicleStats, JToken vehicleData)
	{
		return (float) vehicleStats ["engineStats"] ["maxSpeeds"] [(int)vehicleData ["selectedEngine"]];
	}

	public static float GetBasicMaxSpeed()
    {
        return basicMaxSpeed;
    }

	/// <summary>
	/// Maps preferredWeapon 0 to 3 onto the cannon, gatling, howitzer and laser levels; any other
	/// value gives level 0.
	/// </summary>
	public static int GetWeaponLevel(JToken vehicleData)
	{
		switch((int) vehicleData["preferredWeapon"])
		{
			case 0:
				return (int)vehicleData ["weaponLevels"] ["cannonLevel"];
			case 1:
				return (int)vehicleData ["weaponLevels"] ["gatlingLevel"];
			case 2:
				return (int)vehicleData ["weaponLevels"] ["howitzerLevel"];
            case 3:
				return (int)vehicleData ["weaponLevels"] ["laserLevel"];
			default:
				return 0;
		}
	}

	public static float GetWeaponCooldown(JToken vehicleStats, JToken vehicleData)
	{
		// Reads the cooldown of the preferred weapon at its level, which must be below 3 since
		// only negative levels are redirected. An unknown weapon index logs a warning and gives a
		// cooldown of 1.
		switch((int) vehicleData["preferredWeapon"])
		{
			case 0:
			if ((int)vehicleData ["weaponLevels"] ["cannonLevel"] < 0) 	// not purchased
				return (float) vehicleStats["weaponStats"]["cooldowns"]["cannonCooldowns"][0];  // standard lvl0 value
				return (float) vehicleStats ["weaponStats"] ["cooldowns"] ["cannonCooldowns"] [(int)vehicleData ["weaponLevels"] ["cannonLevel"]];
			case 1:
				if ((int)vehicleData ["weaponLevels"] ["gatlingLevel"] < 0) 
					return (float) vehicleStats["weaponStats"]["cooldowns"]["gatlingCooldowns"][0];  
				return (float) vehicleStats ["weaponStats"] ["cooldowns"] ["gatlingCooldowns"] [(int)vehicleData ["weaponLevels"] ["gatlingLevel"]];
			case 2:
				if ((int)vehicleData ["weaponLevels"] ["howitzerLevel"] < 0) 
					return (float) vehicleStats["weaponStats"]["cooldowns"]["howitzerCooldowns"][0];  
				return (float) vehicleStats ["weaponStats"] ["cooldowns"] ["howitzerCooldowns"] [(int)vehicleData ["weaponLevels"] ["howitzerLevel"]];
            case 3:
                if ((int)vehicleData["weaponLevels"]["laserLevel"] < 0)
                    return (float)vehicleStats["weaponStats"]["cooldowns"]["laserCooldowns"][0];
                return (float)vehicleStats["weaponStats"]["cooldowns"]["laserCooldowns"][(int)vehicleData["weaponLevels"]["laserLevel"]];
            default:
                Debug.LogWarning("couldnt find cooldown for data: " + vehicleData);
			    return 1f;
		}
	}

    public static float GetWeaponDamage(JToken vehicleStats, JToken vehicleData)
    {
        // Mirrors GetWeaponCooldown over the damage tables, with 20 as the damage for an unknown
        // weapon index.
        switch ((int)vehicleData["preferredWeapon"])
        {
            case 0:
                if ((int)vehicleData["weaponLevels"]["cannonLevel"] < 0)    // not purchased
                    return (float)vehicleStats["weaponStats"]["weaponDamage"]["cannonDamages"][0];  // standard lvl0 value
                return (float)vehicleStats["weaponStats"]["weaponDamage"]["cannonDamages"][(int)vehicleData["weaponLevels"]["cannonLevel"]];
            case 1:
                if ((int)vehicleData["weaponLevels"]["gatlingLevel"] < 0)
                    return (float)vehicleStats["weaponStats"]["weaponDamage"]["gatlingDamages"][0];
                return (float)vehicleStats["weaponStats"]["weaponDamage"]["gatlingDamages"][(int)vehicleData["weaponLevels"]["gatlingLevel"]];
            case 2:
                if ((int)vehicleData["weaponLevels"]["howitzerLevel"] < 0)
                    return (float)vehicleStats["weaponStats"]["weaponDamage"]["howitzerDamages"][0];
                return (float)vehicleStats["weaponStats"]["weaponDamage"]["howitzerDamages"][(int)vehicleData["weaponLevels"]["howitzerLevel"]];
            case 3:
                if ((int)vehicleData["weaponLevels"]["laserLevel"] < 0)
                    return (float)vehicleStats["weaponStats"]["weaponDamage"]["laserDamages"][0];
                return (float)vehicleStats["weaponStats"]["weaponDamage"]["laserDamages"][(int)vehicleData["weaponLevels"]["laserLevel"]];
            default:
                Debug.LogWarning("couldnt find damage for data: " + vehicleData);
                return 20;
        }
    }

    public static float GetCooldown(JToken vehicleStats, JToken vehicleData)
	{
		// Returns the same value as GetWeaponCooldown under a second name.
		return GetWeaponCooldown (vehicleStats, vehicleData);
	}

	public static float GetFirerate(JToken vehicleStats, JToken vehicleData)
	{
		float fr;

		fr = GetWeaponCooldown (vehicleStats, vehicleData);
		// Fire rate is 4 minus the cooldown. For example, howitzer level 0 gives 4 − 1.2 = 2.8,
		// about 0.71 of GetMaxFirerate's 3.92.
		fr = firerateBaseVal - GetWeaponCooldown (vehicleStats, vehicleData);

		return fr;
	}

}
