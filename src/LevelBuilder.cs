/*
 * Holds the data for assembling a level from prefab pieces: prefab arrays per part category and
 * per element category, the start part and the width adjustment pieces, lists of the elements and
 * components in use, and the most recently spawned object of each category. It has no methods of
 * its own, so all filling and reading of these fields happens outside this class.
 */
using System.Collections.Generic;
using UnityEngine;
using NDream.AirConsole;

public class LevelBuilder : MonoBehaviour {

    public GameLogic gl;

    //containers for all the different level parts
    public GameObject[] straightLevelPartPrefabs;
    public GameObject[] curvedLevelPartPrefabs;
    public GameObject[] upwardLevelPartPrefabs;
    public GameObject[] downwardLevelPartPrefabs;
    public GameObject[] roomsLevelPartPrefabs;
    public GameObject[] elevationLevelPartPrefabs;
    public GameObject[] specialLevelElements;

    //collections of all elements
    public GameObject[] interactiveParts;
    public GameObject[] obstacles;
    public GameObject[] hostiles;
    public GameObject[] individualHostiles;
    public GameObject[] collectibles;
    public GameObject[] enemyGroups;

    //start element
    public GameObject startPartPrefab;   //LEVELSELECTION INFO TRIGGER
    /// <summary>
    /// The start part as a placed LevelElement, held apart from its prefab above.
    /// </summary>
    public LevelElement start;
    //width adjustment pieces
    public GameObject widthAdjustmentPiece1; //Straight400
    public GameObject widthAdjustmentPiece2; //Straight2arms

    //all elements used
    [SerializeField]
    public List<LevelElement> currentLevel = new List<LevelElement>();
    //containers for object pooling
    [SerializeField]
    public List<LevelElement> allElements = new List<LevelElement>();
    [SerializeField]
    public List<A_InteractiveElement> allInteractives = new List<A_InteractiveElement>();
    [SerializeField]
    public List<A_InteractiveElement> interactivesDependentOnPlayerNumber = new List<A_InteractiveElement>();
    [SerializeField]
    public List<Tower> allTowers = new List<Tower>();
    [SerializeField]
    public List<Enemy> allEnemies = new List<Enemy>();
    [SerializeField]
    public List<Int_EnemyGroup> allEnemyGroups = new List<Int_EnemyGroup>();
    [SerializeField]
    public List<GameObject> allCollectibles = new List<GameObject>();

    /// <summary>
    /// Coins are kept in an array, unlike the list containers above.
    /// </summary>
    [SerializeField]
    public Coin[] allCoinsInLevel;

    [SerializeField]
    public GameObject latestInteractiveElementSpawned;
    [SerializeField]
    public GameObject latestObstacleSpawned;
    [SerializeField]
    public GameObject latestHostileSpawned;
    [SerializeField]
    public GameObject latestCollectibleSpawned;
}
