using UnityEngine;

/// <summary>
/// Frame rate averaged over the last m_TimeBufferLen calls of Update.
/// </summary>
public class FPSCounter {
	float[] m_times;
	int m_idx;
	float m_fps;

	/// <summary>
	/// The buffer is sized in the constructor, so changing this value later breaks the index wrap.
	/// </summary>
	public int m_TimeBufferLen = 20;

	public FPSCounter() {
		m_times = new float[m_TimeBufferLen];

		for( int i=0; i < m_TimeBufferLen; ++i)	{
			m_times[i] = -1;
		}
	}

	public void Update() {
		float curTime = Time.time;
		m_times[m_idx] = curTime;
		// After advancing, the index points at the oldest sample. 20 samples span 19 frame gaps,
		// so gaps of 0.02 s give 50.
		m_idx = (m_idx + 1) % m_TimeBufferLen;

		float otherTime = m_times[m_idx];
		// Until the buffer fills the oldest sample is -1, so early readings are too low.
		m_fps = (m_TimeBufferLen - 1) / (curTime - otherTime);
	}

	public float GetFPS() {
		return m_fps;
	}
}
