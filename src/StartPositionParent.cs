/*
 * Holds a set of spawn position transforms, with no behavior.
 */
using UnityEngine;

public class StartPositionParent : MonoBehaviour {

	public Transform[] spawnPositions;
}
