/*
 * Holds a transform's local position, rotation and scale as serializable data; CopyFrom reads all
 * three from a Transform and Apply writes them back, so a pose can be stored and restored.
 */
using UnityEngine;

namespace OBDEZA
{
    /// <summary>
    /// A transform's pose in local space.
    /// </summary>
    [System.Serializable]
    public class XformData
    {
        public Vector3 pos;
        public Quaternion rot = Quaternion.identity;
        public Vector3 scale = Vector3.one;

        public void CopyFrom(Transform tr)
        {
            pos = tr.localPosition;
            rot = tr.localRotation;
            scale = tr.localScale;
        }

        public void Apply(Transform tr)
        {
            tr.localPosition = pos;
            tr.localRotation = rot;
            tr.localScale = scale;
        }
    }
}
