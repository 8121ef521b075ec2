/*
 * Launches a player body upward when it lands on this object, scaling the push with impact speed
 * and playing a sound.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

namespace OBDEZA.MathKnight
{
	public class Bounce : MonoBehaviour
	{
		public float m_force = 15.0f;
		public float m_maxForce = 25.0f;
		public float m_boost = 2.0f;
		public ForceMode m_mode = ForceMode.Impulse;
		
		// Use this for initialization
		void Start () 
		{
		}
		
		// Update is called once per frame
		void Update () 
		{
		
		}

		void OnCollisionEnter(Collision c)
		{
			if(c.rigidbody && c.gameObject.CompareTag("Player"))
			{
				var relV = Mathf.Abs(c.relativeVelocity.y) * m_boost;
				// With the defaults, a vertical impact speed of 4 gives 4 * 2 + 15 = 23; a speed
				// of 6 gives 27, which is capped at 25.
				var force = Mathf.Min(m_maxForce, relV + m_force);
				
				c.rigidbody.AddForce(Vector3.up * force, m_mode);

				MasterAudio.PlaySound("Bounce");
			}
		}
	}
}
