/*
 * Kills a player or an enemy whose collider enters this trigger volume.
 */
using UnityEngine;

namespace OBDEZA.MathKnight
{
	public class DeathTrigger : MonoBehaviour
	{
		void OnTriggerEnter(Collider c)
		{
			if(c.CompareTag("Player"))
			{
				PlayerCtrl.instance.Die();
			}
			else if(c.CompareTag("Enemy"))
			{
				// The enemy tag may sit on a child collider, so the agent is looked up on its
				// parents.
				var enemy = c.GetComponentInParent<BaseAgent>();
				enemy.Die();
			}
		}
	}
}
