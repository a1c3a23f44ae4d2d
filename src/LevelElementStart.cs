using UnityEngine;

/// <summary>
/// Start piece; adds the positions where players spawn.
/// </summary>
public class LevelElementStart : LevelElement
{

    //spawn positions of the players
    public Transform[] playerSpawnPositions;

}
