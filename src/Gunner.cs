/*
 * Declares an empty Gunner component with no fields or behaviour.
 */
using UnityEngine;

public class Gunner : MonoBehaviour {
	
}
