/*
 * Carries an optional position and rotation for spawning, with bit flags marking which were set;
 * each Create overload sets only its own fields and the matching flag.
 */
using UnityEngine;

namespace OBDEZA
{
    public struct SpawnData
    {
        public const int P = 1;
        public const int R = 2;
        /// <summary>
        /// PR is P | R (1 | 2 = 3), so HasPos and HasRot both return true for it.
        /// </summary>
        public const int PR = 3;

        public Vector3              pos;
        public Quaternion           rot;
        public int                  flags;

        public static SpawnData Create(Vector3 p)
        {
            return new SpawnData() { pos = p, flags = P };
        }

        public static SpawnData Create(Quaternion r)
        {
            return new SpawnData() { rot = r, flags = R };
        }

        public static SpawnData Create(Vector3 p, Quaternion r)
        {
            return new SpawnData() { pos = p, rot = r, flags = PR };
        }

        public bool HasPos()
        {
            return (flags & P) != 0;
        }

        public bool HasRot()
        {
            return (flags & R) != 0;
        }
    }
}
