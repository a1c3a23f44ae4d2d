/*
 * Keeps two inspector-assigned lists sorting level selection triggers into premium and non-premium
 * groups.
 */
using System.Collections.Generic;
using UnityEngine;

public class PremiumLevelsAssignment : MonoBehaviour
{
    public List<LevelSelectionTrigger> premiumLevels = new List<LevelSelectionTrigger>();
    public List<LevelSelectionTrigger> nonPremiumLevels = new List<LevelSelectionTrigger>();
}
