/*
 * A library of inspector-set sound clips: most methods return one clip chosen by weapon type,
 * enemy size, index or at random from an array, and the caller plays it. Start plays the assembly
 * door sound on mainSfxSource when the active scene is VehicleAssembly. Array-backed methods pick
 * with the int overload of Random.Range(0, Length), whose upper bound is exclusive, so every
 * element can be chosen. An empty array gives index 0, which throws.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SFXController : MonoBehaviour
{

    public AudioClip cannonImpact;
    public AudioClip[] gatlingImpact;
    public AudioClip howitzerImpact;
    public AudioClip laserImpact;
    public AudioClip cannonFire;
    public AudioClip howitzerFire;
    public AudioClip howitzerHoldFire;
    public AudioClip gatlingBuildup;
    public AudioClip gatlingLastBullet;

    //if player's tank gets damaged but is not dead
    public AudioClip[] tankGetsDamaged;
    public AudioClip[] tankDies;
    public AudioClip[] tankCrashes;

    public AudioClip pickUpCoin;

    public AudioClip[] enterTrigger;
    public AudioClip leaveTrigger;
    public AudioClip doorOpen;
    public AudioClip doorOpenVehicleAssembly;
    public AudioClip doorClose;
    public AudioClip bridgeAppear;

    public AudioClip[] comboDoorOpen;

    public AudioClip triggerPuzzleComplete;
    public AudioClip switchPuzzleComplete;

    public AudioClip switchHit;
    public AudioClip switchComplete;

    public AudioClip towerSpotsPlayerSingle;
    public AudioClip towerSpotsPlayerCont;
    public AudioClip towerMissileImpact;
    public AudioClip towerFire;
    public AudioClip towerDies;

    public AudioClip enemySpotsPlayer;

    public AudioClip smallEnemyDies;
    public AudioClip smallEnemyMeleeAttack;
    public AudioClip smallEnemyGetDamaged;

    public AudioClip bigEnemyDies;
    public AudioClip bigEnemyMeleeAttack;
    public AudioClip[] bigEnemyGetDamaged;

    public AudioClip smallRangedEnemyChargeAttack; //charge + laser in one
    public AudioClip[] smallRangedEnemyMissileImpact;

    public AudioClip bigRangedEnemyChargeAttack;
    public AudioClip[] bigRangedEnemyMissileImpact;

    public AudioClip[] deadEnemyGetHit;
    public AudioClip[] deadEnemyBreak; //when part breaks off, play a dry impact

    public AudioClip[] levelTriggerCountdown;

    public AudioClip dropShipDropOff;
    public AudioClip dropShipLeave;

    public AudioClip changeWeapon;
    public AudioClip changeArmor;
    public AudioClip changeEngine;
    public AudioClip changeSkin;
    public AudioClip VADone;

    public AudioClip spawnWeaponInPvP;
    public AudioClip changeWeaponInPvP;
    public AudioClip spawnHealthInPvP;

    public AudioClip modeSelect;

    public AudioClip spikesAppear;
    public AudioClip spikesRetract;

    /// <summary>
    /// The only source this class plays on itself. Every other clip is handed back to the caller
    /// for playback.
    /// </summary>
    public AudioSource mainSfxSource;

    #region audio source select

    // Use this for initialization
    void Start()
    {
        // Start runs once per component, so the door sound plays only when this object starts
        // inside VehicleAssembly. Later scene loads do not replay it.
        if (SceneManager.GetActiveScene().name == "VehicleAssembly")
        {
            mainSfxSource.PlayOneShot(doorOpenVehicleAssembly);
        }
    }

    #endregion

    #region sfx library returns

    public AudioClip MissileImpact(WeaponType weapon)
    {
        switch (weapon)
        {
            case WeaponType.CANNON:
                return cannonImpact;
            case WeaponType.GATLING:
                // With three gatling clips, Random.Range(0, 3) returns 0, 1 or 2 with equal
                // chance. Index 3 is never returned.
                return gatlingImpact[Random.Range(0, gatlingImpact.Length)];
            case WeaponType.HOWITZER:
                return howitzerImpact;
            case WeaponType.LASER:
                return laserImpact;
            default:
                // Any weapon value not listed above falls back to the cannon impact clip.
                return cannonImpact;
        }
    }

    public AudioClip ComboDoorOpen(int sfxIndex)
    {
        // An in-range index returns that exact clip. With four clips, index 4 or -1 skips to the
        // random pick below.
        if (sfxIndex >= 0 && sfxIndex < comboDoorOpen.Length)
        {
            return comboDoorOpen[sfxIndex];
        }
        else //when in doubt, return a random sample
        {
            return comboDoorOpen[Random.Range(0, comboDoorOpen.Length)];
        }
        
    }

    public AudioClip TankGetsDamaged()
    {
        // The tank damage, tank death and tank crash methods below follow the same pattern. Each
        // draws uniformly from its own array, so repeated calls can return the same clip.
        return tankGetsDamaged[Random.Range(0, tankGetsDamaged.Length)];
    }

    public AudioClip DeadEnemyGetHit()
    {
        return deadEnemyGetHit[Random.Range(0, deadEnemyGetHit.Length)];
    }

    public AudioClip DeadEnemyBreak()
    {
        return deadEnemyBreak[Random.Range(0, deadEnemyBreak.Length)];
    }

    public AudioClip TankDies()
    {
        return tankDies[Random.Range(0, tankDies.Length)];
    }

    public AudioClip TankCrashes()
    {
        return tankCrashes[Random.Range(0, tankCrashes.Length)];
    }

    /// <summary>
    /// These size switches send any value other than SMALL or BIG to the small-enemy clip.
    /// </summary>
    public AudioClip EnemyDies(enemySize size)
    {
        switch (size)
        {
            case enemySize.SMALL:
                return smallEnemyDies;
            case enemySize.BIG:
                return bigEnemyDies;
            default:
                return smallEnemyDies;
        }
    }

    public AudioClip EnemyMeleeAttack(enemySize size)
    {
        switch (size)
        {
            case enemySize.SMALL:
                return smallEnemyMeleeAttack;
            case enemySize.BIG:
                return bigEnemyMeleeAttack;
            default:
                return smallEnemyMeleeAttack;
        }
    }

    public AudioClip EnemyRangedAttack(enemySize size)
    {
        switch (size)
        {
            case enemySize.SMALL:
                return smallRangedEnemyChargeAttack;
            case enemySize.BIG:
                return bigRangedEnemyChargeAttack;
            default:
                return smallRangedEnemyChargeAttack;
        }
    }

    public AudioClip EnemyRangedImpact(enemySize size)
    {
        switch (size)
        {
            case enemySize.SMALL:
                // Both sizes draw at random from their own impact arrays. The charge clips in
                // EnemyRangedAttack are single and fixed.
                return smallRangedEnemyMissileImpact[Random.Range(0, smallRangedEnemyMissileImpact.Length)];
            case enemySize.BIG:
                return bigRangedEnemyMissileImpact[Random.Range(0, bigRangedEnemyMissileImpact.Length)];
            default:
                return smallRangedEnemyChargeAttack;
        }
    }

    public AudioClip EnemyGetsDamaged(enemySize size)
    {
        switch (size) {
            case enemySize.SMALL:
                return smallEnemyGetDamaged;
            case enemySize.BIG:
                // Only big enemies have several damage clips to draw from. Small enemies always
                // get the same single clip.
                return bigEnemyGetDamaged[Random.Range(0, bigEnemyGetDamaged.Length)];
            default:
                return smallEnemyDies;
        } 
    }

    #endregion

}
