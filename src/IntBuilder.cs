/*
 * Holds activator prefabs and one interactive element reference, with no behavior.
 */
using UnityEngine;

public class IntBuilder : MonoBehaviour {

    public GameObject[] activatorPrefabs;
    public A_InteractiveElement intScript;
}
