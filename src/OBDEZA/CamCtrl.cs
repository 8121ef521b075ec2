/*
 * Singleton that finds and caches the scene's cameras: the main camera plus optional 2D and 3D UI
 * cameras located by the tags Cam2D and Cam3D. It looks them up in Start and again each time
 * LevelMaster reports a level load, since a new scene brings new camera objects; Fini unsubscribes
 * from that event. MapWPosTo2DCamWPos uses the main and 2D UI cameras together to put a world
 * point at the same screen spot in UI space.
 */
using UnityEngine;
using OBDEZA.Scene;

namespace OBDEZA
{
    public class CamCtrl: Singleton<CamCtrl>
    {
        public enum Mode {
            Free,           // only has target position
            Fixed,          // target position + fixed position
            Follow,         // target position + offset position
            Orbit,          // target position + orbit position

            None,

            END
        }


        // misc
        public bool m_cam3DUIRequired;
        /// <summary>
        /// These flags decide whether a missing tagged camera is logged as an error; when a camera
        /// is not required, its absence is silent.
        /// </summary>
        public bool m_cam2DUIRequired = true;

        // 3D
        private Transform       m_camTr;
        private Camera          m_cam;

        // 2D UI cam
        private Transform       m_cam2DUITr;
        private Camera          m_cam2DUI;

        // 3D UI cam
        private Transform       m_cam3DUITr;
        private Camera          m_cam3DUI;


        // setter/getter
        public Transform camTr              { get { return m_camTr; } }
        public Camera cam                   { get { return m_cam; } }

        public Transform cam2DUITr          { get { return m_cam2DUITr; } }
        public Camera cam2DUI               { get { return m_cam2DUI; } }

        public Transform cam3DUITr          { get { return m_cam3DUITr; } }
        public Camera cam3DUI               { get { return m_cam3DUI; } }


        /////////////////////////////////////
        // operations
        /////////////////////////////////////

        void Start()
        {
            LevelMaster.evtLevelWasLoaded += GenericOnLevelWasLoaded;

            _InitCam();
        }

        public override void Fini()
        {
            LevelMaster.evtLevelWasLoaded -= GenericOnLevelWasLoaded;
        }

        void GenericOnLevelWasLoaded()
        {
            _InitCam();
        }

        public Vector3 MapWPosTo2DCamWPos(Vector3 wpos)
        {
            // Goes through viewport coordinates, which run from 0 to 1 across each camera's view,
            // so the point keeps its screen fraction. The viewport z, the distance from the main
            // camera, becomes the depth in front of the 2D camera. Example: a point at screen
            // center maps to (0.5, 0.5, z) and then to the 2D camera's center at depth z.
            Vector3 posViewport = m_cam.WorldToViewportPoint(wpos);
            return m_cam2DUI.ViewportToWorldPoint(posViewport);
        }


        /////////////////////////////////////
        // private functions
        /////////////////////////////////////

        void _InitCam()
        {
            var cam2DGO = GameObject.FindGameObjectWithTag("Cam2D");
            // When a tagged object is not found, the earlier camera fields are kept rather than
            // cleared.
            if (cam2DGO == null)
            {
                // err if not 3D-only game & 2D cam null
                if (m_cam2DUIRequired) Dbg.LogErr("CamCtrl._InitCam: failed to find gameObject of tag Cam2D");
            }
            else
            {
                m_cam2DUI = cam2DGO.GetComponent<Camera>();
                Dbg.Assert(m_cam2DUI != null, "CamCtrl._InitCam: failed to find camera component for Cam2D");
                m_cam2DUITr = cam2DGO.transform;
            }

            var cam3DGO = GameObject.FindGameObjectWithTag("Cam3D");
            if (cam3DGO == null)
            {
                // err if not 2D-only game & 3D cam null
                if (m_cam3DUIRequired) Dbg.LogErr("CamCtrl._InitCam: failed to find gameObject of tag Cam3D");
            }
            else
            {
                m_cam3DUI = cam3DGO.GetComponent<Camera>();
                Dbg.Assert(m_cam3DUI != null, "CamCtrl._InitCam: failed to find camera component for Cam3D");
                m_cam3DUITr = cam3DGO.transform;
            }

            // Camera.main is the first enabled camera tagged MainCamera, so the scene needs one
            // before the transform is read on the next line.
            m_cam = Camera.main;
            m_camTr = m_cam.transform;
        }

    }//CamCtrl
}
