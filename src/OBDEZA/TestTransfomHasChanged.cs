/*
 * Logs the frame number whenever the transform's hasChanged flag is set, then clears the flag so
 * the next log marks a new change.
 */
namespace OBDEZA
{
    using UnityEngine;

    public class TestTransfomHasChanged : MonoBehaviour
    {
        Transform m_Tr;

        void Start()
        {
            m_Tr = this.transform;
        }

        void Update()
        {
            if ( m_Tr.hasChanged )
            {
                Dbg.Log("HasChanged: {0}", Time.frameCount);
                m_Tr.hasChanged = false;
            }
        }
    }
}
