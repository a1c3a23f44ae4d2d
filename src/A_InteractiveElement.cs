/*
 * Base for doors, barriers and similar elements that react when their child activators are
 * satisfied. Activators report through ActivatorWasTriggered and ActivatorWasUnTriggered, which
 * track them in activatedActivators. Those calls run the virtual Activate once all activators are
 * present and Deactivate once none are. AdjustDoorCenterFill compares the activators' summed hp
 * with the total from Awake to drive the center fill and, for timed elements, the ticking sounds.
 * UpdateInEditor gathers child activators and symbols, and UseTimedSwitch swaps blue and yellow
 * visuals.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class A_InteractiveElement : MonoBehaviour
{
	public bool playerNumberDependent;

	public List<string> symbolNames;
	[SerializeField]
	public Symbol[] symbols;

	public Image centerFillImage;
	public Sprite blueFillSpriteQuad, yellowFillSpriteQuad, blueFillSpriteHex, yellowFillSpriteHex;
	public float hpDeclinePerUpdate;
	public float secondsStayActive;

	public float totalActivatorHP;
	public float currentActivatorHP;

	public List<A_Activator> activatedActivators = new List<A_Activator>();

	public AudioSource slowTickingSource, fastTickingSource;

	[HideInInspector]
	public bool isTimed;
	[SerializeField]
	public A_Activator[] allActivators;

	/// <summary>
	/// The hp total is summed only once here, so allActivators must already be filled, for example
	/// by UpdateInEditor, before play starts.
	/// </summary>
	public virtual void Awake()
	{
		UseTimedSwitch(isTimed);

		totalActivatorHP = 0;
		foreach (A_Activator a in allActivators)
		{
			totalActivatorHP += a.fullHP;
		}
	}

	public virtual void UpdateInEditor()
	{
		allActivators = GetComponentsInChildren<A_Activator>();

		// A first child activator whose name contains MultiTrigger marks the element as depending
		// on player count; the flag is only set true here, never cleared.
		if (allActivators.Length > 0 && allActivators[0].name.Contains("MultiTrigger"))
		{
			playerNumberDependent = true;
		}

		// With a moving platform attached, the platform needs activation only if there are
		// activators; otherwise the symbols are hidden.
		if (GetComponent<Int_MovingPlatform>() != null)
		{
			if (allActivators.Length > 0)
			{
				GetComponent<Int_MovingPlatform>().requiresActivation = true;
			} else
			{
				GetComponent<Int_MovingPlatform>().requiresActivation = false;
				HideSymbol();
			}
		}

		symbols = GetComponentsInChildren<Symbol>(true);
		symbolNames = new List<string>();
		// Collects distinct symbol names, so children sharing a name appear once in the list.
		for (int i = 0; i < symbols.Length; i++)
		{
			if (!symbolNames.Contains(symbols[i].name))
			{
				symbolNames.Add(symbols[i].name);
			}
		}
	}

	/// <summary>
	/// Shows only the symbols whose name equals chosenName and hides the rest; a name that matches
	/// none hides them all.
	/// </summary>
	public void ApplySymbol(string chosenName)
	{

		for (int i = 0; i < symbols.Length; i++)
		{
			if (symbols[i].name == chosenName)
			{
				symbols[i].gameObject.SetActive(true);
			} else
			{
				symbols[i].gameObject.SetActive(false);
			}
		}
	}

	public void HideSymbol()
	{
		for (int i = 0; i < symbols.Length; i++)
		{
			symbols[i].gameObject.SetActive(false);
		}
	}

	public void UseLongSides(bool useLong)
	{
		// Requires a Door/DoorParent child path holding both side variants; exactly one of the two
		// is left active.
		transform.Find("Door").Find("DoorParent").Find("Door_sidesLong").gameObject.SetActive(useLong);
		transform.Find("Door").Find("DoorParent").Find("Door_sides").gameObject.SetActive(!useLong);
	}

	public void UseTimedSwitch(bool useTimed)
	{
		isTimed = useTimed;

		if (useTimed)
		{
			if (centerFillImage != null)
			{
				// The sprite variant is chosen by whether the current sprite's name contains quad,
				// so the center image must already hold a quad or hex fill sprite.
				if (centerFillImage.sprite.name.Contains("quad"))
				{
					centerFillImage.sprite = yellowFillSpriteQuad;
				}
				else
				{
					centerFillImage.sprite = yellowFillSpriteHex;
				}
			}
				
			Switch[] switches = GetComponentsInChildren<Switch>(true);
			foreach(Switch s in switches)
			{
				s.onMats = s.onMatsYellow;
			}

			// This local array hides the allActivators field and, without the include-inactive
			// flag, covers only active children.
			A_Activator[] allActivators = GetComponentsInChildren<A_Activator>();
			foreach (A_Activator a in allActivators)
			{
				// Activators are matched by their fill image object's name, not by its sprite's
				// name as for the center image.
				if (a.fillImage.name.Contains("quad"))
				{
					a.fillImage.sprite = yellowFillSpriteQuad;
				}
				else
				{
					a.fillImage.sprite = yellowFillSpriteHex;
				}
			}
		}
		else
		{
			if (centerFillImage != null)
			{
				if (centerFillImage.sprite.name.Contains("quad"))
				{
					centerFillImage.sprite = blueFillSpriteQuad;
				}
				else
				{
					centerFillImage.sprite = blueFillSpriteHex;
				}
			}

			Switch[] switches = GetComponentsInChildren<Switch>(true);
			foreach (Switch s in switches)
			{
				s.onMats = s.onMatsBlue;
			}

			A_Activator[] allActivators = GetComponentsInChildren<A_Activator>();
			foreach (A_Activator a in allActivators)
			{
				if (a.fillImage.name.Contains("quad"))
				{
					a.fillImage.sprite = blueFillSpriteQuad;
				}
				else
				{
					a.fillImage.sprite = blueFillSpriteHex;
				}
			}
		}
	}

	public virtual void ActivatorWasTriggered(A_Activator activator)
	{
		// Duplicates are ignored, so Activate fires once, when the count first reaches
		// allActivators.Length; with 3 activators, the third distinct one triggers it.
		if (!activatedActivators.Contains(activator))
		{
			activatedActivators.Add(activator);

			if (activatedActivators.Count == allActivators.Length)
			{
				Activate();
			}
		}
	}

	public virtual void ActivatorWasUnTriggered(A_Activator activator)
	{
		// Deactivate runs only when the last tracked activator is removed, not when the first one
		// leaves; an untracked activator changes nothing.
		if (activatedActivators.Contains(activator))
		{
			activatedActivators.Remove(activator);

			if (activatedActivators.Count == 0)
			{
				Deactivate();
			}
		}
	}

	public virtual void Activate()
	{

	}

	public virtual void Deactivate()
	{

	}

	public virtual void AdjustForPlayerNumber(int players)
	{
		MultiTrigger[] mts = GetComponentsInChildren<MultiTrigger>();
		for (int i = 0; i < mts.Length; i++)
		{
			mts[i].AdjustForPlayerNumber(players);
		}

	}

	public virtual void AdjustDoorCenterFill()
	{
		currentActivatorHP = 0;
		for (int i = 0; i < allActivators.Length; i++)
		{
			currentActivatorHP += allActivators[i].hp;
		}

		if (isTimed)
		{
			// While less than 20% of the total hp is drained the fast tick plays, otherwise the
			// slow one. For example, total 300 and current 270 gives (300-270)/300 = 0.1, so the
			// fast tick plays.
			if ((totalActivatorHP - currentActivatorHP) / totalActivatorHP < 0.2f)
			{
				if (slowTickingSource.isPlaying)
				{
					slowTickingSource.Stop();
				}
				if (!fastTickingSource.isPlaying)
				{
					fastTickingSource.Play();
				}
			} else
			{
				if (!slowTickingSource.isPlaying)
				{
					slowTickingSource.Play();
				}
				if (fastTickingSource.isPlaying)
				{
					fastTickingSource.Stop();
				}
			}
		}

		// Fill is the drained fraction of total hp: 0 with every activator at full hp, 1 with all
		// of them at 0.
		centerFillImage.fillAmount = (totalActivatorHP - currentActivatorHP) / totalActivatorHP;

		// Zero fill means every activator is back at full hp, so both ticking sounds stop even for
		// untimed elements.
		if (centerFillImage.fillAmount == 0)
		{
			fastTickingSource.Stop();
			slowTickingSource.Stop();
		}
	}
}
