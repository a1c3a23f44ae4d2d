/*
 * Scene component whose only method, Awake, is empty.
 */
using UnityEngine;

public class CoinManager : MonoBehaviour {

	void Awake () 
	{
	}
}
