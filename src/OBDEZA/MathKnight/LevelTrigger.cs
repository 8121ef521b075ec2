/*
 * Loads the next level and plays a teleport sound when the player enters this trigger.
 */
using UnityEngine;

namespace OBDEZA.MathKnight
{
	public class LevelTrigger : MonoBehaviour
	{
		void OnTriggerEnter(Collider c)
		{
			if(c.CompareTag("Player"))
			{
				Singleton<LevelMaster>.Instance.LoadNextLevel();
				DarkTonic.MasterAudio.MasterAudio.PlaySound("Teleport");
			}
		}
	}
}
