/*
 * Chooses which enemies of a group are active for the current player count. AdjustForPlayerNumber
 * shuffles allEnemies and hides the coins on its first call. It then enables the first players
 * enemies, plus the second one for a solo player, hands coins to them by index, and disables the
 * rest. Extra enemies only get their values set.
 */
using System.Collections.Generic;
using UnityEngine;

public class Int_EnemyGroup : A_InteractiveElement
{
	public Enemy[] extraEnemies;
	public Transform extraEnemyParent;

	public int enemyLevel;
	private bool coinsInitialized;
	public Coin[] coins;
	public List<Enemy> allEnemies = new List<Enemy>();

	private void InitCoins()
	{
		coins = transform.GetComponentsInChildren<Coin>();
		for (int i = 0; i < coins.Length; i++)
		{
			coins[i].gameObject.SetActive(false);
		}

		if (coins.Length > 2)
		{
			Debug.LogError("There are more than " + coins.Length + " coins assigned to " + name + ". Players won't be able to pick up all of them with fewer players");
		}

		coinsInitialized = true;
	}

	public override void AdjustForPlayerNumber(int players)
	{
		ShuffleEnemies();

		if (!coinsInitialized) { InitCoins(); }

		for (int i = 0; i < allEnemies.Count; i++)
		{
			// With one player, indices 0 and 1 both stay active, so a solo game still gets two
			// enemies.
			if ((i < players) || (players == 1 && i == 1))
			{
				if (allEnemies[i] != null)
				{
					allEnemies[i].gameObject.SetActive(true);
					allEnemies[i].SetEnemyValues(players == 1);
					if (i < coins.Length)
					{
						allEnemies[i].coin = coins[i];
					}
				} else
				{
					Debug.LogWarning("wanted to adjust for player nr, but enemy at index " + i + " in " + name + " is null");
				}

			} else
			{
				if (allEnemies[i] != null)
				{
					allEnemies[i].gameObject.SetActive(false);
				}
			}
		}

		for (int i = 0; i < extraEnemies.Length; i++)
		{
			extraEnemies[i].SetEnemyValues(players == 1);
		}
	}

	public override void UpdateInEditor()
	{
	}

	private void ShuffleEnemies()
	{
		for (int i = 0; i < allEnemies.Count; i++) 
		{
			Enemy tmp = allEnemies[i];
			// Fisher-Yates shuffle: each slot swaps with a random slot from itself to the end,
			// since integer Random.Range excludes the upper bound.
			int r = Random.Range(i, allEnemies.Count);
			allEnemies[i] = allEnemies[r];
			allEnemies[r] = tmp;
		}
	}
}
