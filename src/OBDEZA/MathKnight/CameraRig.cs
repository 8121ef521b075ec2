/*
 * Orbits a camera around an anchor transform from mouse input each LateUpdate. First the saved
 * distance re-places the camera behind its current rotation, so the rig follows when the anchor
 * moves. Mouse X then yaws around world up, mouse Y tilts within an elevation range, and the
 * scroll wheel changes the distance within limits. Finally the camera is aimed back at the anchor.
 * The Plane properties give the camera's flattened forward and right for movement input.
 */
using UnityEngine;

namespace OBDEZA.MathKnight
{
    public class CameraRig: MonoBehaviour
    {
        public Transform _orbitAnchor;
        [Tooltip("the angular speed to rotate around Y-axis, in deg/s")]
        public float _rotYSpd = 180f;
        [Tooltip("the angular speed to rotate vertically, in deg/s")]
        public float _rotVSpd = 70f;
        [Tooltip("the speed to scroll near/away")]
        public float _zoomSpd = 3f;
        [Tooltip("the min angle between line<rig-anchor> and ground plane")]
        public float _minAngle = 20f;
        [Tooltip("the max angle between line<rig-anchor> and ground plane")]
        public float _maxAngle = 70f;

        public float _minDist = 3f;
        public float _maxDist = 10f;

        private Transform _tr;

        private float _dist;

        /// <summary>
        /// Not normalized: its length is the cosine of the camera's downward tilt, for example 0.5
        /// at a 60 degree tilt.
        /// </summary>
        public Vector3 PlaneForward
        {
            get
            {
                var xz = _tr.forward;
                xz.y = 0f;
                return xz;
            }
        }

        public Vector3 PlaneRight
        {
            get
            {
                var xz = _tr.right;
                xz.y = 0f;
                return xz;
            }
        }

        public Vector2 PlaneForward2D
        {
            get
            {
                var xz = V3Ext.ToNormalDir2D(_tr.forward);
                Dbg.Assert(xz != Vector2.zero, "CameraRig.PlaneForward2D: shouldn't get zero vec!!");
                return xz;
            }
        }

        public Vector2 PlaneRight2D
        {
            get
            {
                var xz = V3Ext.ToNormalDir2D(_tr.right);
                Dbg.Assert(xz != Vector2.zero, "CameraRig.PlaneRight2D: shouldn't get zero vec!!");
                return xz;
            }
        }

        void Awake()
        {
            _tr = transform;
        }

        void Start()
        {
            Dbg.Assert(_orbitAnchor != null, "CameraRig.Start: not set _orbitAnchor");

            // The starting orbit distance comes from where the camera is placed in the scene.
            _dist = (_tr.position - _orbitAnchor.position).magnitude;
        }

        void LateUpdate()
        {
            // Must run first. It uses last frame's _dist and rotation, so anchor motion since then
            // is carried over to the camera.
            _InverseCalc();

            Vector3 initVec = _tr.position - _orbitAnchor.position;

            float x = Input.GetAxis("Mouse X");
            float y = -Input.GetAxis("Mouse Y");
            // Scroll is negated, so a positive wheel value shortens the distance.
            float z = -Input.GetAxis("Mouse ScrollWheel");

            var curVertAngle = _GetCurVertAngle();

            Quaternion rotY = Quaternion.Euler(0f, x * _rotYSpd * Time.deltaTime, 0f);
            Vector3 axisH = _tr.right;

            //clamp to lowest and highest
            float newAngle = Mathf.Clamp(curVertAngle + y * _rotVSpd * Time.deltaTime, _minAngle, _maxAngle);
            // Tilt is clamped as an absolute elevation, and only the difference is applied. At 65
            // degrees with input worth +10, the new angle is 70 and the rotation is 5 degrees
            // about the camera's right axis.
            Quaternion rotV = Quaternion.AngleAxis(newAngle - curVertAngle, axisH);

            Vector3 targetVec = rotY * rotV * initVec;

            _dist = targetVec.magnitude;

            if (!Mathf.Approximately(z, 0f)) {
                _dist = Mathf.Clamp(_dist + z * _zoomSpd * Time.deltaTime, _minDist, _maxDist);
                targetVec = targetVec.normalized * _dist;
            }

            _tr.position = targetVec + _orbitAnchor.position;
            // Aiming at the anchor keeps rotation and position consistent, which the next frame's
            // _InverseCalc relies on.
            _tr.rotation = Quaternion.LookRotation(_orbitAnchor.position - _tr.position);
        }

        private void _InverseCalc()
        {
            var rotOpposite = _tr.rotation * -Vector3.forward;
            var vec = rotOpposite * _dist;
            _tr.position = _orbitAnchor.position + vec;
        }

        private float _GetCurVertAngle()
        {
            Vector3 dir = _tr.position - _orbitAnchor.position;
            return V3Ext.AngleWithPlaneProject(dir, Vector3.up);
        }

    }
}
