/*
 * Sums the missile damage taken by a target with huge hit points and averages it per second since
 * the first hit after Reset. damagePerSecond only refreshes when a hit arrives and never changes
 * between hits.
 */
using UnityEngine;

public class DPSMeasurer : Destructible
{
    private bool setNewStartTimeOnNextHit;

    public float startTime;
    public float totalDamageReceived;
    public float timeSinceStart;
    public float damagePerSecond;

    public override void Start()
    {
        hitPoints = 100000000; 
        Reset();
    }

    public override void GetHitByMissile(float dmg)
    {
        if (setNewStartTimeOnNextHit)
        {
            startTime = Time.time;
            setNewStartTimeOnNextHit = false;
        }

        totalDamageReceived += dmg;

        UpdateAverage();
    }

    public void UpdateAverage()
    {
        timeSinceStart = Time.time - startTime;

        // Under one second the rate stays 0. This also covers the first hit, whose elapsed time is
        // exactly 0.
        if (timeSinceStart > 1)
        {
            damagePerSecond = (totalDamageReceived) / timeSinceStart;
        }
        else
        {
            damagePerSecond = 0;
        }
    }

    public void Reset()
    {
        setNewStartTimeOnNextHit = true;

        totalDamageReceived = 0;
        damagePerSecond = 0;
        timeSinceStart = 0;
    }
}
