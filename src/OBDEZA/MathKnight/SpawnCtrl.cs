/*
 * Keeps the number of live enemies near a target by spawning random agent prefabs at random child
 * spawn points. The live count is not read from the scene. It rises on each EvtSpawnEnemy and
 * falls on each EvtDespawnEnemy, which SpawnPoint.Spawn and BaseAgent.Explode fire.
 */
using System.Collections.Generic;
using ExtMethods;
using UnityEngine;

namespace OBDEZA.MathKnight
{
    public class SpawnCtrl: MonoBehaviour
    {
        [Tooltip("spawnable agents")]
        public List<GameObject> _agents = new List<GameObject>();
        public int _maxAliveAgents = 4;
        public int _targetAliveAgents = 4;
        [Tooltip("debug use")] [SerializeField]
        private List<SpawnPoint> _spawnPts = new List<SpawnPoint>();
        public int _aliveAgents;

        private Transform _tr;
        private SlotKeeper _keeper = new SlotKeeper();

        private void Start()
        {
            _tr = transform;

            _tr.GetComponentsInChildren<SpawnPoint>(true, _spawnPts);

            // Subscriptions are kept in _keeper so OnDestroy can remove them all at once.
            _keeper.Add("EvtSpawnEnemy", _OnSpawnEnemy);
            _keeper.Add("EvtDespawnEnemy", _OnDespawnEnemy);
        }

        private void OnDestroy()
        {
            _keeper.UnsubAll();
        }


        private void Update()
        {
            // At most one attempt per frame, and a busy point just skips that frame, so a
            // shortfall is refilled over several frames.
            if (_targetAliveAgents > _aliveAgents) {
                TrySpawn();
            }
        }

        public void SetTargetAgent(int v)
        {
            // Caps the target at _maxAliveAgents: with a maximum of 4, a request for 10 becomes 4.
            _targetAliveAgents = Mathf.Min(_maxAliveAgents, v);
        }

        public void TrySpawn()
        {
            var pt = _spawnPts.RandomGetElem();
            if (pt.IsBusy) {
                return;
            }

            GameObject agt = _agents.RandomGetElem();

            pt.Spawn(agt);
        }

        private SubscribeSlot.RES _OnSpawnEnemy(EvtArg e)
        {
            _aliveAgents++;
            return SubscribeSlot.RES.DONE;
        }


        private SubscribeSlot.RES _OnDespawnEnemy(EvtArg e)
        {
            _aliveAgents--;
            return SubscribeSlot.RES.DONE;
        }
    }
}
