/*
 * Base IRecyclable with empty spawn and despawn hooks to override.
 */
using UnityEngine;

namespace OBDEZA
{
    public class BRecyclable : IRecyclable
    {
        public virtual void OnSpawn(){}
        public virtual void OnDespawn(){}
    }
}
