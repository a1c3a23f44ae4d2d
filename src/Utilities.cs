/*
 * Static helpers that find the closest living vehicle to a transform within a limit, by true
 * distance or by squared distance.
 */
using UnityEngine;

public class Utilities : MonoBehaviour 
{

	public static Vehicle NearestPlayer (Transform t, GameLogic gameLogic, float maxDistance) 
	{
		if (gameLogic.playerVehicles.Count > 0)
		{
			float leastDist = maxDistance;
			// This default is returned only after a living vehicle beats maxDistance, and by then
			// it has been overwritten. The strict comparison keeps the earlier vehicle on ties.
			Vehicle nearest = gameLogic.playerVehicles[0];
			for (int i = 0; i < gameLogic.playerVehicles.Count; i++)
			{
				float dist = Vector3.Distance(gameLogic.playerVehicles[i].transform.position, t.position);
				if (dist < leastDist && !gameLogic.playerVehicles[i].dead)
				{
					leastDist = dist;
					nearest = gameLogic.playerVehicles[i];
				}
			}
			if (leastDist < maxDistance) {
				return nearest;
			} else {
				return null;
			}
		} else {
			return null;
		}
	}

	public static Vehicle NearestPlayerBySqrMag (Transform t, GameLogic gameLogic, float maxDistance) 
	{
		if (gameLogic.playerVehicles.Count > 0)
		{
			float leastDist = maxDistance;
			Vehicle nearest = gameLogic.playerVehicles[0];
			for (int i = 0; i < gameLogic.playerVehicles.Count; i++)
			{
				// The squared distance is compared with maxDistance as given; for example,
				// maxDistance 25 accepts vehicles within 5 units.
				float dist = Vector3.SqrMagnitude(t.position - gameLogic.playerVehicles[i].transform.position);
				if (dist < leastDist && !gameLogic.playerVehicles[i].dead)
				{
					leastDist = dist;
					nearest = gameLogic.playerVehicles[i];
				}
			}
			if (leastDist < maxDistance) {
				return nearest;
			} else {
				return null;
			}
		} else {
			return null;
		}
	}
}
