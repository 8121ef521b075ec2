using UnityEngine;

namespace OBDEZA
{
    public static class Misc
    {
        /// <summary>
        /// Trailing zero bits; 32 for 0.
        /// </summary>
        public static int CountZeroOnRight(uint v)
        {
            return System.Numerics.BitOperations.TrailingZeroCount(v);
        }

        // lerps without clamping t, so values outside [0,1] extrapolate
        public static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) { return a + (b - a) * t; }
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }

        public static string ToBase64(byte[] bytes) { return System.Convert.ToBase64String(bytes); }
        public static byte[] FromBase64(string s) { return System.Convert.FromBase64String(s); }

        /// <summary>
        /// The path that root.Find takes back to tr; "" for root itself.
        /// </summary>
        public static string GetTransformPath(Transform root, Transform tr)
        {
            string path = string.Empty;
            for (Transform cur = tr; cur != null && cur != root; cur = cur.parent)
            {
                path = path.Length == 0 ? cur.name : cur.name + "/" + path;
            }
            return path;
        }

        public static bool IsAcuteAngle(Vector3 a, Vector3 b)
        {
            return Vector3.Dot(a, b) > 0f;
        }

        /// <summary>
        /// To the range -180..180.
        /// </summary>
        public static float NormalizeAngle(float deg)
        {
            deg %= 360f;
            if (deg > 180f)
                deg -= 360f;
            else if (deg < -180f)
                deg += 360f;
            return deg;
        }

        /// <summary>
        /// Degrees from one direction to the other, signed by the turn about axis.
        /// </summary>
        public static float ToAngleAxis(Vector3 from, Vector3 to, Vector3 axis)
        {
            float angle = Vector3.Angle(from, to);
            return Vector3.Dot(axis, Vector3.Cross(from, to)) < 0f ? -angle : angle;
        }

        public static void LockCursor(bool bLock)
        {
            Cursor.lockState = bLock ? CursorLockMode.Locked : CursorLockMode.None;
            Cursor.visible = !bLock;
        }
    }

    public static class V3Ext
    {
        const float kMinLen = 1e-4f;

        public static Vector2 ToDir2D(Vector3 v) { return new Vector2(v.x, v.z); }
        public static Vector3 ToDir3D(Vector2 v) { return new Vector3(v.x, 0f, v.y); }

        /// <summary>
        /// Normalized (x, z); zero when too short to have a direction.
        /// </summary>
        public static Vector2 ToNormalDir2D(Vector3 v)
        {
            Vector2 d = ToDir2D(v);
            return d.magnitude < kMinLen ? Vector2.zero : d.normalized;
        }

        /// <summary>
        /// Degrees between dir and the plane, negative below it.
        /// </summary>
        public static float AngleWithPlaneProject(Vector3 dir, Vector3 planeNormal)
        {
            return 90f - Vector3.Angle(dir, planeNormal);
        }
    }
}
