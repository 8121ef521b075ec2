using UnityEngine;

public class FPSGUI : MonoBehaviour
{
    public Rect m_GUIRect = new Rect( 300, 0, 100, 40);
    
    FPSCounter m_counter = new FPSCounter();

    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
        // Must run once per rendered frame for the count to mean frames per second.
        m_counter.Update();
	}

    void OnGUI() {
        // Shows the raw float without rounding.
        GUI.Label( m_GUIRect, string.Format( "{0}", m_counter.GetFPS()));
    }
}
