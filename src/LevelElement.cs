using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class LevelElement : MonoBehaviour {

    //reference to end for linking of prefabs
    public Transform endPoint;

    //for chosing closest projected obstacle
    public int width;

    //Filter Elements, adjust in editor!
    public string partName;

    //containers for all possile interactive elements, they will manage that through their own scripts
    [SerializeField]
    public List<A_InteractiveElement> interactiveElements = new List<A_InteractiveElement>();

    //simple obstacles
    public List<GameObject> simpleObstacles = new List<GameObject>();

    public List<Tower> hostiles = new List<Tower>();


    /// <summary>
    /// Rebuilds the list from this object and its children. Inactive children are skipped because
    /// includeInactive is not passed.
    /// </summary>
    public void UpdateInEditor()
    {
        interactiveElements = new List<A_InteractiveElement>(GetComponentsInChildren<A_InteractiveElement>());
    }

}
