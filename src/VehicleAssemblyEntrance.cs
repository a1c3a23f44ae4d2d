/*
 * Opens a door animation when the first player enters its trigger and closes it when the last
 * tracked player leaves. The player list ignores duplicate entries.
 */
using System.Collections.Generic;
using UnityEngine;

public class VehicleAssemblyEntrance : MonoBehaviour
{
    Animator anim;

    public LevelOverview lo;
    public GameLogic gl;

    public List<Vehicle> playersIn = new List<Vehicle>();

    // Start is called before the first frame update
    void Start()
    {
        // An assigned GameLogic is kept; the scene is searched only as a fallback.
        if(gl == null)
        {
            gl = FindObjectOfType<GameLogic>();
        }
        anim = GetComponent<Animator>();
    }

    public void PlayerEntersDoorTrigger(Vehicle player)
    {
        if(playersIn.Count == 0)
        {
            anim.SetBool("Open", true);
        }

        if (!playersIn.Contains(player))
        {
            playersIn.Add(player);
        }
    }

    public void PlayerLeavesDoorTrigger(Vehicle player)
    {
        // Leaving without a recorded entry changes nothing.
        if(playersIn.Contains(player))
        {
            playersIn.Remove(player);
            if (playersIn.Count == 0)
            {
                anim.SetBool("Open", false);
            }
        }
    }
}
