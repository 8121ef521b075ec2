/*
 * Controls a pooled pickup carrying a number. It spins while alive, shrinks during its last
 * seconds and returns to the pool when it times out or when the player touches it, and the player
 * receives its value.
 */
using UnityEngine;

namespace OBDEZA.MathKnight
{
	public class LootNum : MonoBehaviour
	{
		public int _val = 1;
		public float _startScale = 1.0f;
		public float _rotSpeed = 180.0f;
		public float _duration = 6.0f;
		public float _shrinkTime = 1.0f;

		Transform _tr;
		float _spawnTime;

		public int Val { get { return _val; } }

		void OnSpawn()
		{
			// Pooled instances are reused, so scale, rotation and the lifetime clock are reset on
			// each spawn.
			_tr.localScale = Vector3.one * _startScale;
			_tr.localRotation = Quaternion.identity;
			_spawnTime = Time.time;
		}

		void Awake()
		{
			_tr = this.transform;
		}
		
		// Update is called once per frame
		void Update ()
		{
			_tr.Rotate(Vector3.up, Time.deltaTime * _rotSpeed);

			// check destroy
			if (Time.time - _spawnTime > _duration)
			{
				PrefabPool.DespawnPrefab( this.gameObject );
			}
			else if(Time.time - _spawnTime > _duration - _shrinkTime)
			{
				var s = _tr.localScale.x;
				// The scale falls at a steady rate that takes it from _startScale to 0.2 over
				// _shrinkTime. With the defaults, it starts shrinking at 5 s and falls 0.8 per
				// second until it despawns after 6 s.
				s = Mathf.MoveTowards(s, 0.2f, (_startScale - 0.2f) / _shrinkTime * Time.deltaTime);
				_tr.localScale = Vector3.one * s;
			}
		}

		void OnCollisionEnter(Collision c)
		{
			// The tag is checked on the rigidbody's object, so a player child collider still
			// counts.
			if(c.rigidbody && c.rigidbody.CompareTag("Player"))
			{
				c.rigidbody.AssertGetComponent<PlayerCtrl>().OnLootNumber(this);

				// destroy
				PrefabPool.DespawnPrefab(this.gameObject);
			}
		}
	}
}
