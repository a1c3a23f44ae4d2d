/*
 * Holds decoration references: the level builder, the decoration prefabs, a table of category
 * properties and a list of decoration objects, with no methods.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
public class DecoBuilder : MonoBehaviour 
{
	public LevelBuilder levelBuilder;
	public GameObject[] allDecoPrefabs;
	public Dictionary<decoCategoryName, decoCategoryProperties> decoCategoryDefinitions = new Dictionary<decoCategoryName, decoCategoryProperties>();
	public List<GameObject> allDecorations = new List<GameObject>();

}
