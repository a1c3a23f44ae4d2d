using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This script allows my camera using Bounds to follow the players and keep them in view
/// </summary>
public class MainCamera : MonoBehaviour
{
    public GameLogic gl;

    // Camera specific variables
    private Vector3 startPos;
    private Camera camScript;
    private float camDistY = 22f;      // overhead distance from players
    public Vector3 currentCenter;
    private Vector3 tempPos;
    private float camDistZ;

    // calculate distance for cam
    private Bounds currentBounds;
    public float boundsZ;
    /// <summary>
    /// Extra pull-back per unit of group depth. With a depth of 10 and 0.5, camDistZ = 20 + 5 = 25.
    /// </summary>
    public float zOffsetMulti;

    // Shake
    private float shakeDuration;
    private float shakeAmount = 0.5f;
    private float decreaseFactor = 1f;

    // for intro
    public bool spawningShipDone;

    void Start()
    {
        startPos = transform.position;
        camScript = GetComponent<Camera>();

        tempPos = transform.position;
    }

    void Update()
    {
        // get center to focus on based on positions of alive vehicles
        currentCenter = FindCenterPoint(gl.notDeadPlayers);

        // FindCenterPoint returns startPos when no one is alive, so the camera then holds its last
        // follow position.
        if (currentCenter != startPos)
        {
            tempPos = currentCenter;

            // also pan out as players move away from each other on z axis
            boundsZ = currentBounds.size.z;
            camDistZ = 20f + currentBounds.size.z * zOffsetMulti;
            // Height follows the first living player's y plus 22, not the bounds center. The list
            // must not be empty here.
            tempPos.y = gl.notDeadPlayers[0].transform.position.y + camDistY;
            tempPos.z -= camDistZ;

            // set new pos
            transform.position = tempPos;
        }
        CamShake();
    }

    /// <summary>
    /// A new shake replaces any running one. duration is in seconds, counted down by deltaTime *
    /// decreaseFactor.
    /// </summary>
    public void Shake(float duration, float amount)
    {
        shakeAmount = amount;
        shakeDuration = duration;
    }

    bool IsVehicleVisible(Vehicle v)
    {
        // get planes 
        Plane[] planes = GeometryUtility.CalculateFrustumPlanes(camScript);
        // check which planes are visible
        if (GeometryUtility.TestPlanesAABB(planes, v.rendererForBounds.GetComponent<Collider>().bounds))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Draws the bounds from the most recent FindCenterPoint call with a vehicle.
    /// </summary>
    void OnDrawGizmos()
    {
        // draw the bounds
        Gizmos.color = Color.green;
        Gizmos.DrawWireCube(currentBounds.center, currentBounds.size);

        //     Visualisation of the center of the players (not cam pos!)
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(currentBounds.center, 0.5f);
    }

    /// <summary>
    /// Empty list gives startPos. One vehicle gives its position, with bounds of its renderer size.
    /// Otherwise the center of bounds that start at the first vehicle with its renderer size and
    /// grow to every non-dead vehicle.
    /// </summary>
    Vector3 FindCenterPoint(List<Vehicle> vehicles)
    {
        if (vehicles.Count > 0)
        {
            // create bounds from renderer size
            currentBounds = new Bounds(vehicles[0].transform.position, vehicles[0].rendererForBounds.bounds.size);

            // if only one player is alive - follow him
            if (vehicles.Count == 1)
            {
                return vehicles[0].transform.position;
            }

            // adapt bounds according to all entities
            for (int i = 0; i < vehicles.Count; i++)
            {
                if (!vehicles[i].dead)
                {
                    currentBounds.Encapsulate(vehicles[i].transform.position);
                }
            }

            return currentBounds.center;
        }

        return startPos;
    }

    void CamShake()
    {
        if (shakeDuration > 0)
        {
            // The offset is taken from tempPos, not the current position, so shakes never drift.
            transform.position = tempPos + Random.insideUnitSphere * shakeAmount;

            shakeDuration -= Time.deltaTime * decreaseFactor;
        }
        else
        {
            shakeDuration = 0f;
            // Snaps back to the follow position every frame once the shake ends.
            transform.position = tempPos;
        }
    }
}
