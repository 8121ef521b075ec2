using ExtMethods;
using UnityEngine;

namespace OBDEZA.MathKnight
{
    public class SpawnPoint: MonoBehaviour
    {
        private Transform _tr;
        private bool _isBusy;
        private bool _isBusyBack;

        private void Awake()
        {
            _tr = transform;
        }

        /// <summary>
        /// Busy flags are double-buffered: trigger callbacks fill the back flag during physics, and
        /// FixedUpdate swaps it in before the next step, so IsBusy reflects the last physics step.
        /// </summary>
        private void FixedUpdate()
        {
            _isBusy = _isBusyBack;
            _isBusyBack = false;
        }

        private void OnTriggerStay(Collider c)
        {
            if (c.CompareTag("Enemy") || c.CompareTag("Player")) {
                _isBusyBack = true;
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
        }

        public void Spawn(GameObject agt)
        {
            GameObject obj = PrefabPool.SpawnPrefab(agt, SpawnData.Create(_tr.position, _tr.rotation));
            // Marked busy at once so the same point is not used again before its trigger sees the
            // new agent.
            _isBusy = _isBusyBack = true;
            GlobalEventSet.Instance.FireEvent(EvtSpawnEnemy.Acquire(this, obj.AssertGetComponent<BaseAgent>()));
        }
    }
}
