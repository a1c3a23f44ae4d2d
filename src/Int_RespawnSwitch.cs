/*
 * Respawn switch that scales its health to the player count and starts the drop ship's player
 * respawn when activated. While at least one player stands in its info trigger, it shows a respawn
 * hint and a faded-in outline.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class Int_RespawnSwitch : A_InteractiveElement {

	public Switch switchScr;
	public GameLogic gl;
	public Transform[] playerSpawnTransforms;
	public Transform dropShipPos;

	public float switchFullHP;
	public GameObject outlineRenderer;

	public List<Vehicle> playersInInfoTrigger = new List<Vehicle>();


	public override void Awake()
	{
		//this is for debugging reasons, as this is not updated when game logic transforms to singleton
		if (gl == null)
		{
			gl = FindObjectOfType<GameLogic>();
			Debug.LogWarning("Finding gl manually for respawn switch on tile " + transform.root.name + " in scene " + SceneManager.GetActiveScene().name + ". Please assign");
		}
	}

	//both, for all switches and the life bar
	public override void AdjustForPlayerNumber(int nr)
	{
		// Operator precedence makes this 24 + 10 * nr: 34 for one player, 44 for two.
		switchFullHP = 25 + 10 * nr - 1;
		switchScr.InitRespawnSwitch(switchFullHP);
    }

	public override void Activate()
    {
		Debug.LogWarning("respawn switch was hit");
		// Runs the coroutine on the drop ship controller, so the coroutine belongs to that object
		// rather than to this switch.
		gl.dropShipController.StartCoroutine(gl.dropShipController.RespawnPlayers(this));
    }

	public void PlayerEntersInfoTrigger(Vehicle player)
    {
        // The hint and fade run only for the first player to enter; later entries just join the
        // list.
        if (playersInInfoTrigger.Count == 0)
        {
            gl.activeCanvas.ShowHint(hintID.RESPAWN);
            LeanTween.alpha(outlineRenderer, 1f, 0.3f);
        }
		if (!playersInInfoTrigger.Contains(player))
        {
			playersInInfoTrigger.Add(player);
        }
    }

	public void PlayerLeavesInfoTrigger(Vehicle player)
    {
		if (playersInInfoTrigger.Contains(player))
		{
			playersInInfoTrigger.Remove(player);
            if (playersInInfoTrigger.Count == 0)
            {
                gl.activeCanvas.HideHint();
                LeanTween.alpha(outlineRenderer, 0f, 0.3f);
            }
		}
    }
}
