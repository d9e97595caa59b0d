/*
 * Base for components that give start and end offset pairs for multi-shot attacks.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class MultiTarget : MonoBehaviour
{
    public struct TargetOffsets
    {
        public Vector3 start;
        public Vector3 end;
    };

    public abstract List<TargetOffsets> GetTargets();
}
