/*
 * Debug overlay that draws the attached Rigidbody's velocity and its magnitude in green, next to
 * the body's position on screen.
 */
namespace OBDEZA
{
    using UnityEngine;

    public class RigidbodyInfo : MonoBehaviour
    {
        Rigidbody m_Rb;
        Vector3 m_PrevVelocity;

        void Start()
        {
            m_Rb = this.GetComponent<Rigidbody>();
        }

        void OnGUI()
        {
            Camera main = Camera.main;
            Vector3 sp = main.WorldToScreenPoint(m_Rb.position);
            // GUI y grows downward while screen-point y grows upward, so y is flipped against the
            // camera's pixel height.
            Rect r = new Rect(sp.x, main.pixelHeight - sp.y, 400.0f, 200.0f);

            if ( sp.z < 0.0f ) // behind camera
                return;

            GUIUtil.PushGUIColor(Color.green);
            GUILayout.BeginArea(r);

            GUILayout.Label(string.Format("Velocity: {0}, mag: {1}", m_Rb.velocity.ToString("F2"), m_Rb.velocity.magnitude.ToString("F2")));
            GUILayout.EndArea();
            GUIUtil.PopGUIColor();
        }
    }
}
