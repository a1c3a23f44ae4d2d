/*
 * Scales a tower's health and weapon stats to the player count and tower level.
 */
using UnityEngine;

public class Int_Tower : A_InteractiveElement {

    public Tower tower;
    public int towerLevel;

    public override void AdjustForPlayerNumber(int players)
    {
        tower.SetHP(players);
        // players is 1-based, so one player reads index 0 of each per-player table; the missile
        // cooldown is random between the minimum and 1.2 times it, for example 2 to 2.4.
        if(tower.isTowerType == towerType.MISSILE)
        {
            //fire cooldown is random, this determines the range
            tower.fireCooldown = Random.Range(tower.minFireCooldownPerPlayerNumber[players - 1], tower.minFireCooldownPerPlayerNumber[players - 1] * 1.2f);
        } else
        {
            tower.laserDamage = tower.laserDamagePerPlayerNumber[players - 1];
        }
        // Applies to both tower types, after the per-type values above.
        tower.fireCooldown *= tower.cooldownModifierPerTowerLevel[towerLevel];
    }

    public override void UpdateInEditor()
    {
        base.UpdateInEditor();
        tower.gl = FindObjectOfType<GameLogic>();
    }
}
