/*
 * Door that opens for premium AirConsole players. At start it subscribes to premium events and
 * polls every 0.5 s until A/B setup is done, then places the door at the position chosen by the
 * active paywall version. The proximity trigger reports entries and exits. Premium players open
 * the door, others are reported to the input handler, and a hint with an outline shows while
 * players are near and no device is premium.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NDream.AirConsole;

public class PayWall : MonoBehaviour
{
    public Transform[] positions;
    public Transform doorTransform;
    Animator anim;
    public Collider proximityTrigger;

    public GameObject outlineRenderer;

    AirConsoleInputIngame acI;
    GameLogic gl;

    void Start()
    {
        acI = FindObjectOfType<AirConsoleInputIngame>();
        gl = FindObjectOfType<GameLogic>();
        anim = GetComponentInChildren<Animator>();
        AirConsole.instance.onPremium += OnPremium;

        StartCoroutine(WaitForABSetup());
    }

    IEnumerator WaitForABSetup()
    {
        while (!GlobalGameLogic.abTestingHasBeenSetUp)
        {
            yield return new WaitForSeconds(0.5f);
        }

        //set position here
        PlaceDoor();
    }

    void PlaceDoor()
    {
        // An out-of-range version falls back to a random index from 0 to positions.Length - 1.
        if (GlobalGameLogic.activePaywallVersion >= 0 && GlobalGameLogic.activePaywallVersion < positions.Length)
        {
            doorTransform.position = positions[GlobalGameLogic.activePaywallVersion].position;
            doorTransform.localEulerAngles = positions[GlobalGameLogic.activePaywallVersion].localEulerAngles;
        }
        else
        {
            Debug.LogWarning("invalid paywall version : " + GlobalGameLogic.activePaywallVersion + ". Randomizing instead");
            int versionToUse = Random.Range(0, positions.Length);

            doorTransform.position = positions[versionToUse].position;
            doorTransform.localEulerAngles = positions[versionToUse].localEulerAngles;
        }
    }

    /// <summary>
    /// heroPlayersInProximity holds only premium players; allPlayersInProximity holds every player
    /// in range, without duplicates.
    /// </summary>
    List<Vehicle> heroPlayersInProximity = new List<Vehicle>();
    List<Vehicle> allPlayersInProximity = new List<Vehicle>();

    public void PlayerEntersProxTrigger(Vehicle player)
    {
        if(AirConsole.instance.IsPremium(player.deviceId))
        {
            // The door opens only when the first premium player arrives; later ones find it
            // already open.
            if(heroPlayersInProximity.Count == 0)
            {
                OpenDoor();
            }

            if(!heroPlayersInProximity.Contains(player))
            {
                heroPlayersInProximity.Add(player);
            }
        }
        else
        {
            acI.PlayerEntersPremiumTrigger(player.deviceId);
        }

        if (!allPlayersInProximity.Contains(player))
        {
            allPlayersInProximity.Add(player);

            // The hint and outline fade in on a player's first entry, and only if no connected
            // device is premium.
            if(AirConsole.instance.GetPremiumDeviceIds().Count == 0)
            {
                gl.activeCanvas.ShowHint(hintID.GETHERO);

                LeanTween.alpha(outlineRenderer, 1f, 0.3f);
            }
        }
    }

    public void PlayerLeavesProxTrigger(Vehicle player)
    {
        if (heroPlayersInProximity.Contains(player))
        {
            heroPlayersInProximity.Remove(player);
            // The door closes once the last premium player leaves.
            if(heroPlayersInProximity.Count == 0)
            {
                anim.SetBool("Open", false);
            }
        }

        if(allPlayersInProximity.Contains(player))
        {
            allPlayersInProximity.Remove(player);
            // Called for every tracked player who leaves, premium or not.
            acI.PlayerLeavesPremiumTrigger(player.deviceId);

            if(allPlayersInProximity.Count == 0)
            {
                gl.activeCanvas.HideHint();
                
                LeanTween.alpha(outlineRenderer, 0f, 0.3f);
            }
        }
    }

    void OpenDoor()
    {
        anim.SetBool("Open", true);
    }

    void OnPremium(int deviceId)
    {
        // A player who becomes premium while in range is added to the hero list and opens the
        // door. Players out of range are not tracked here.
        for (int i = 0; i < allPlayersInProximity.Count; i++)
        {
            if(allPlayersInProximity[i].deviceId == deviceId)
            {
                if(!heroPlayersInProximity.Contains(allPlayersInProximity[i]))
                {
                    heroPlayersInProximity.Add(allPlayersInProximity[i]);
                }
                OpenDoor();
                break;
            }
        }

        // Logging does not depend on whether the player is near the door.
        if (GlobalGameLogic.abTestLoggingEnabled)
        {
            GameLogic.PlayerGetsPremium();
        }
    }

    private void OnDestroy()
    {
        // Guarded because the AirConsole singleton can be null at teardown.
        if(AirConsole.instance != null)
        {
            AirConsole.instance.onPremium -= OnPremium;
        }
    }
}
