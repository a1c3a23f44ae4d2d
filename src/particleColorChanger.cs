/*
 * Runs in edit mode and play mode and, every frame, copies each entry's gradient into the
 * color-over-lifetime module of every particle system in that entry. A gradient edited in the
 * inspector therefore shows on the particles at once.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class particleColorChanger : MonoBehaviour
{
    public colorChange[] colorChangeList;

    void Update()
    {
        for (int i = 0; i < colorChangeList.Length; i++)
        {
            for (int j = 0; j < colorChangeList[i].colored_ParticleSystem.Length; j++)
            {
                // The module is a struct, but setting color on it writes through to the particle
                // system, so the changed value is used.
                ParticleSystem.ColorOverLifetimeModule cOT = colorChangeList[i].colored_ParticleSystem[j].colorOverLifetime;
                cOT.color = colorChangeList[i].customer_Gradient;
            }
        }
    }

    [Serializable]
    public class colorChange
    {
        public string Name;
        public ParticleSystem[] colored_ParticleSystem;
        public Gradient customer_Gradient;
    }
}
