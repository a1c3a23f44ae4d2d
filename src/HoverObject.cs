/*
 * Bobs the object along a sine wave of height amplitude around its starting y, using unscaled real
 * time, while x and z keep their Start values.
 */
using UnityEngine;

public class HoverObject : MonoBehaviour {
	public float verticalSpeed;
	public float amplitude;

	private float startPosY;
	private Vector3 tempPosition;

	void Start()
	{
		startPosY = transform.position.y;	
		tempPosition = transform.position;
	}
	
	void FixedUpdate ()
	{
		tempPosition.y = Mathf.Sin(Time.realtimeSinceStartup * verticalSpeed) * amplitude + startPosY;
		transform.position = tempPosition;
	}
}
