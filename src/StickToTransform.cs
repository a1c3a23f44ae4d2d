/*
 * Copies stickTo's position, plus its rotation when includeRotation is set, onto this object each
 * frame, and warns every frame while stickTo is unassigned.
 */
using UnityEngine;

public class StickToTransform : MonoBehaviour {

	public Transform stickTo;
	public bool includeRotation;

	void Update()
	{
		if(stickTo != null)
		{
			transform.position = stickTo.transform.position;
			if (includeRotation)
				transform.rotation = stickTo.transform.rotation;
		}
		else
			Debug.LogWarning ("stickToTransform script on GO: " + gameObject.name + " has no stickTo assigned!");
		 
	}

}
