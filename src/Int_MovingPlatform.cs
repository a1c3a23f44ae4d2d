/*
 * Moves a platform back and forth along one local axis between the positions of the min and max
 * markers, pausing at each end. Start reads the two limits and builds a fixed per-step movement
 * vector. FixedUpdate then translates the platform each physics step and flips direction once it
 * passes a limit. Activate and Deactivate control the shared move flag through coroutines, and
 * Deactivate only takes effect at the next end reached. The audio source plays while the platform
 * moves and stops during pauses and stops.
 */
using UnityEngine;
using System.Collections;

public class Int_MovingPlatform : A_InteractiveElement {

	public Transform max;
	public Transform min;
	public Transform platform;
	public Transform platformMesh;
	public float speed;
	public float pauseAtEnd;
	/// <summary>
	/// Built once in Start from pauseAtEnd and reused by every end pause.
	/// </summary>
	private WaitForSeconds waitAtEnds;
	//if true, platform is supposed to move, independent of its actual movement status because of waiting
	private bool move = false;
	//extreme points the platform is supposed to reach
	private float targetMax;
	private float targetMin;
	private float relevantPosVal;
	private Vector3 movementVector;
	/// <summary>
	/// Axis the platform travels along; relevantAxisMinMax is the axis whose coordinate is compared
	/// with the limits and snapped.
	/// </summary>
	public movementAxis relevantAxisMovement;
	public movementAxis relevantAxisMinMax;
	public bool requiresActivation;
	public float startOffset;
	public bool dir = true;
	/// <summary>
	/// Counts end reversals since the last Activate.
	/// </summary>
	private int dirChanges = 0;
    /// <summary>
    /// Set by Deactivate so that the platform halts at the next limit instead of at once.
    /// </summary>
    private bool stopAtNextChange = false;

    public AudioSource audioSrc;

    // Use this for initialization
    void Start () {
		if (requiresActivation) {
            move = false;
            audioSrc.Stop();
		} else {
			if(startOffset == 0f)
            {
                move = true;
                audioSrc.Play();
            } else
            {
				StartCoroutine(StartOffsetWait());
            }
		}
		waitAtEnds = new WaitForSeconds(pauseAtEnd);

		// Limits are read once here from the markers' local positions, so moving the markers at
		// runtime does not change them.
		switch (relevantAxisMinMax){
			case movementAxis.X:
				targetMax = max.localPosition.x;
				targetMin = min.localPosition.x;
				break;
			case movementAxis.Y:
				targetMax = max.localPosition.y;
				targetMin = min.localPosition.y;
				break;
			case movementAxis.Z:
				targetMax = max.localPosition.z;
				targetMin = min.localPosition.z;
				break;
		}
		switch (relevantAxisMovement)
		{
			case movementAxis.X:
				// Speed is a distance per physics step, not per second, because the vector is
				// applied unscaled in every FixedUpdate: with speed 0.1 and a 0.02 s fixed step
				// the platform covers 5 units per second.
				movementVector = new Vector3(speed, 0f, 0f);
				break;
			case movementAxis.Y:
				movementVector = new Vector3(0f, speed, 0f);
				break;
			case movementAxis.Z:
				movementVector = new Vector3(0f, 0f, speed);
				break;
		}
    }

	IEnumerator StartOffsetWait()
    {
		yield return new WaitForSeconds(startOffset);
		move = true;
        audioSrc.Play();
	}

	private void FixedUpdate()
    {
        if (move)
        {
            if (dir)
            {
                // The position is sampled before the translate, so the limit test lags one step:
                // with targetMax 5, speed 0.3 and position 4.9, the platform moves to 5.2, and
                // only the next step reads 5.2, reverses and snaps back to 5.
                switch (relevantAxisMinMax)
                {
                    case movementAxis.X:
                        relevantPosVal = platform.localPosition.x;
                        break;
                    case movementAxis.Y:
                        relevantPosVal = platform.localPosition.y;
                        break;
                    case movementAxis.Z:
                        relevantPosVal = platform.localPosition.z;
                        break;
                }
                platform.Translate(movementVector, Space.Self);
                if (relevantPosVal > targetMax)
                {
					//correct value to be exact target
					relevantPosVal = targetMax;
                    // WaitAtEnd runs up to its first yield right away, clearing move in this same
                    // step, which lets the snap below run.
                    StartCoroutine(WaitAtEnd());
                    dir = false;
                    dirChanges++;
                    if (stopAtNextChange)
                    {
                        // The StopAllCoroutines inside StopMoving also cancels the end pause just
                        // started, so the platform stays at this limit until Activate.
                        StopMoving();
                    }
                }
            }
            else
            {
                switch (relevantAxisMinMax)
                {
                    case movementAxis.X:
                        relevantPosVal = platform.localPosition.x;
                        break;
                    case movementAxis.Y:
                        relevantPosVal = platform.localPosition.y;
                        break;
                    case movementAxis.Z:
                        relevantPosVal = platform.localPosition.z;
                        break;
                }
                platform.Translate(-movementVector, Space.Self);
                if (relevantPosVal < targetMin)
                {
					//correct value to be exact target
					relevantPosVal = targetMin;
                    StartCoroutine(WaitAtEnd());
                    dir = true;
                    dirChanges++;
                    if (stopAtNextChange)
                    {
                        StopMoving();
                    }
                }
            }
			// Sets the limit-axis coordinate to the exact limit, undoing the overshoot; this only
			// happens in the step of a reversal, because move is false then and relevantPosVal was
			// just set to a limit.
			if ((relevantPosVal == targetMax || relevantPosVal == targetMin) && !move) {
				switch (relevantAxisMinMax)
				{
					case movementAxis.X:
						platform.localPosition = new Vector3(relevantPosVal, platform.localPosition.y, platform.localPosition.z);
						break;
					case movementAxis.Y:
						platform.localPosition = new Vector3(platform.localPosition.x, relevantPosVal, platform.localPosition.z);
						break;
					case movementAxis.Z:
						platform.localPosition = new Vector3(platform.localPosition.x, platform.localPosition.y, relevantPosVal);
						break;
				}
			}
        }
    }

    public override void Activate()
    {
        // Cancels a pending start offset or end pause so that neither can toggle move or the audio
        // afterwards.
        StopAllCoroutines();
        move = true;
        audioSrc.Play();
        stopAtNextChange = false;
        dirChanges = 0;
    }

    void StopMoving()
    {
        StopAllCoroutines();
        move = false;
        audioSrc.Stop();
    }

    public override void Deactivate()
    {
        // Does not stop the platform now; FixedUpdate stops it when it next reaches either limit.
        stopAtNextChange = true;
    }

    IEnumerator WaitAtEnd()
    {
        move = false;
        audioSrc.Stop();
        // After the pause the platform resumes in the direction that FixedUpdate already flipped.
        yield return waitAtEnds;
        move = true;
        audioSrc.Play();
    }

	public override void UpdateInEditor()
    {
		// The true argument also collects Symbol components on inactive children.
		symbols = GetComponentsInChildren<Symbol>(true);
		base.UpdateInEditor();
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.green;
		// Draws the platform mesh as a wireframe at the min marker in green and at the max marker
		// in red, using the mesh object's rotation and local scale, to preview both ends in the
		// editor.
		Gizmos.DrawWireMesh(platformMesh.GetComponent<MeshFilter>().sharedMesh, min.position, platformMesh.rotation, platformMesh.localScale);
		Gizmos.color = Color.red;
		Gizmos.DrawWireMesh(platformMesh.GetComponent<MeshFilter>().sharedMesh, max.position, platformMesh.rotation, platformMesh.localScale);
	}

}
