// Stand-in for the off-screen indicator UI asset (Greyman): keeps the tracked targets with their
// colour; draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Greyman
{
    public class OffScreenIndicator : MonoBehaviour
    {
        public GameObject canvas;
        public readonly Dictionary<Transform, Color> targets = new Dictionary<Transform, Color>();

        public void Init() { }
        public void AddIndicator(Transform target, int indicatorId, Color color) { targets[target] = color; }
        public void RemoveIndicator(Transform target) { targets.Remove(target); }
    }

    public class OffScreenIndicatorManager : MonoBehaviour
    {
        public void Init() { }
    }

    public class OffScreenIndicatorManagerCanvas : MonoBehaviour
    {
        public void Initialize() { }
    }
}
