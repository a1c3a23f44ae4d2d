/*
 * A barrier that gates later levels. MarkLevelsAsCompleted shows each dependent level trigger as
 * completed or not, passing the value stored under its level name. It opens the barrier once every
 * dependent level is present in completedLevelNames. Open sets the child animator's Open flag and
 * plays the sound.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Int_LevelBarrier : A_InteractiveElement
{
	public GameObject[] tilesPerPlayerNumber;
	public GameObject tilesParent;
	public Renderer[] tilesRenderers;
	public Material triggerOffMat;
	public Material triggerOnMat;
	private Material[] offMats;
	private Material[] onMats;
	public AudioSource audioSrc;

	public int spawnPosInt;

	public LevelSelectionTrigger[] dependantLevelTriggers;

	public bool isOpen;


	public override void UpdateInEditor()
	{
		symbols = GetComponentsInChildren<Symbol>(true);
		// Dependent triggers include inactive children.
		dependantLevelTriggers = GetComponentsInChildren<LevelSelectionTrigger>(true);
		base.UpdateInEditor();
	}

	public void MarkLevelsAsCompleted(Dictionary<string, float> completedLevelNames, Int_LevelBarrier[] allLevelBarriers)
	{
		//check if all dependant levels are completed. if so, open the barrier.

		int numClears = 0;

		for (int i = 0; i < dependantLevelTriggers.Length; i++)
		{
			if (completedLevelNames.ContainsKey(dependantLevelTriggers[i].levelName))
			{
				dependantLevelTriggers[i].ShowLevelAsCompleted(true, completedLevelNames[dependantLevelTriggers[i].levelName]);
				numClears++;
				
			} else
			{
				dependantLevelTriggers[i].ShowLevelAsCompleted(false, 0);
			}
		}

		// With no dependent triggers, 0 equals 0 and the barrier opens at once.
		if (numClears == dependantLevelTriggers.Length)
		{
			isOpen = true;
			Open();
		}
	}

	private void Open()
	{
		GetComponentInChildren<Animator>().SetBool("Open", true);
		audioSrc.Play();
	}
}
