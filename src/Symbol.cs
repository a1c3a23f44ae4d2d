/*
 * Empty marker component; interactive elements find these children and show or hide them by name.
 */
using UnityEngine;
using UnityEngine.UI;

public class Symbol : MonoBehaviour
{
}
