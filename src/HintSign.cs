/*
 * Shows a sign's hint while players stand in its trigger. The first vehicle to enter shows the
 * hint and fades the outline in over 0.3 s, and the last to leave hides both.
 */
using System.Collections.Generic;
using UnityEngine;

public class HintSign : MonoBehaviour {

	public List<Vehicle> playersInInfoTrigger = new List<Vehicle>();
	private GameLogic gl;
	public hintID signHintId;

	public GameObject outlineRenderer;

	public void PlayerEntersInfoTrigger (Vehicle player) 
	{
		// Tested before the add, so only the first entrant shows the hint.
		if (playersInInfoTrigger.Count == 0) {
			if (gl == null) gl = FindObjectOfType<GameLogic>();
			gl.activeCanvas.ShowHint(signHintId);
			LeanTween.alpha(outlineRenderer, 1f, .3f);
		}
		if (!playersInInfoTrigger.Contains(player)) playersInInfoTrigger.Add(player);
	}

	public void PlayerLeavesInfoTrigger (Vehicle player) 
	{
		if (playersInInfoTrigger.Contains(player)) {
			playersInInfoTrigger.Remove(player);
			if (playersInInfoTrigger.Count == 0) {
				if (gl == null) gl = FindObjectOfType<GameLogic>();
				gl.activeCanvas.HideHint();
				LeanTween.alpha(outlineRenderer, 0f, .3f);
			}
		}
	}
}
