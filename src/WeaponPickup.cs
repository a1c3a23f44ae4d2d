/*
 * Chooses which weapon this pickup shows and spins it. Init selects weaponInt, randomly if asked,
 * and activates only the matching model and effect.
 */
using System;
using UnityEngine;

[Serializable]
public class WeaponPickup : MonoBehaviour
{
    public GameObject[] weaponModels;
    public GameObject[] fxGameObjects;
    public Vector3 rotationSpeed;
    public int weaponInt = 0;
    public bool randomizeWeaponInt = false;

    public ParticleSystem spawnParticleSystem;

    void Start()
    {
        Init();
    }

    public void Init()
    {
        if (randomizeWeaponInt)
        {
            float chanceCalc = UnityEngine.Random.value;
            // Weights are 10% for 0 and 30% each for 1, 2 and 3. For example, a value of 0.55
            // gives 2.
            if (chanceCalc < 0.1f)
            {
                weaponInt = 0;
            }
            else if (chanceCalc < 0.4f)
            {
                weaponInt = 1;
            }
            else if (chanceCalc < 0.7f)
            {
                weaponInt = 2;
            }
            else
            {
                weaponInt = 3;
            }
        }

        // fxGameObjects needs at least as many entries as weaponModels. A weaponInt outside the
        // range hides them all.
        for (int i = 0; i < weaponModels.Length; i++)
        {
            if (i == weaponInt)
            {
                weaponModels[i].SetActive(true);
                fxGameObjects[i].SetActive(true);
            }
            else
            {
                weaponModels[i].SetActive(false);
                fxGameObjects[i].SetActive(false);
            }
        }
    }

    void Update()
    {
        // The rotation is applied per frame, not scaled by time, so the spin speed follows the
        // frame rate.
        transform.Rotate(rotationSpeed);
    }

    public void GetPickedUp(GameLogic gl)
    {
    }
}
