/*
 * Moves an enemy with its rigidbody while a NavMeshAgent only plans the path. Awake stops the
 * agent from writing the transform. The Select tasks set _nav.destination, and MoveToDest pushes
 * the body toward _nav.nextPosition each tick while feeding Speed and RotAngle to the animator.
 * Methods marked [Task] are behaviour-tree leaves and conditions. WaitTime and Stunned share one
 * timer record. _isBeHit is set by OnBeHit and cleared only by ResetBeHit. Explode spawns effects
 * and loot, fires the despawn event and returns the object to the prefab pool.
 */
using ExtMethods;
using OBDEZA.Constants;
using Panda;
using UnityEngine;

namespace OBDEZA.MathKnight
{
    public class BaseAgent: MonoBehaviour
    {
        private const float kGizmoSize = 0.3f;
        private const float kVelocityThres = 1f;
        /// <summary>
        /// Search radius given to NavMesh.SamplePosition by every destination picker; a candidate
        /// with no navmesh within this distance is rejected.
        /// </summary>
        public const float kSamplePosDist = 2f;
        /// <summary>
        /// Lag in metres between body and nav.nextPosition above which MoveToDest adds its catch-up
        /// speed bonus.
        /// </summary>
        private const float kExtraSpdLen = 0.1f;
        private const float kDirVecLowestLength = 0.01f;
        private const float kAllowRotateLen = 0.01f;

        [Tooltip("used in random roadming")]
        public float _roamRandomDistance = 5f;
        [Tooltip("will drop out when this dies")]
        public GameObject _dropLoot;
        [Tooltip("when nav.nextPosition is above rb.position by this much, will apply _upwardSpd")]
        public float _upwardDistThres = 0.1f;
        [Tooltip(
            "when nav.nextPosition is above current position, the upward speed applies to rigidbody\nused to prevent stuck by ledge"
        )]
        public float _upwardSpd = 2f;
        [Tooltip("used to make agent catch up the nav.nextPosition")]
        public float _extraSpdPerc = 20f;
        [Tooltip("when behit, apply a force multiplied by this coef")]
        public float _beHitBounceMul = 1f;

        public float _beHitBounceUpwardForce = 5f;
        [Tooltip("when behit, no action for this long time, could be overriden by AI")]
        public float _beHitStunnedTime = 2f;
        /// <summary>
        /// Set by OnBeHit and cleared only by the ResetBeHit task, so the tree can react to a hit
        /// on a later tick.
        /// </summary>
        public bool _isBeHit;
        public bool _drawNavGizmos;

        protected Transform _tr;
        protected BasicData _bdata;
        protected NavMeshAgent _nav;
        protected Rigidbody _rb;
        protected Animator _animator;

        protected Transform _aimTarget;
        /// <summary>
        /// Shared by WaitTime and Stunned; each overwrites it when it starts, so only one of them
        /// can be timing at once.
        /// </summary>
        protected WaitTimeData _waitTimeData = new WaitTimeData();
        /// <summary>
        /// Centre for SelectDestNearPost, read from the position in Awake and again in OnSpawn.
        /// </summary>
        protected Vector3 _spawnPost = Vector3.zero;

        private Vector3 _vcForce = Vector3.zero;

        #region animator hash name
        private static readonly int PSpeed = Animator.StringToHash("Speed");
        private static readonly int PRotAngle = Animator.StringToHash("RotAngle");

        private static readonly int PEscapeFail = Animator.StringToHash("EscapeFail");
        #endregion

        public BasicData basicData
        {
            get { return _bdata; }
        }

        public Transform Tr
        {
            get { return _tr; }
        }

        protected virtual void Awake()
        {
            _tr = transform;
            _rb = this.AssertGetComponent<Rigidbody>();
            _bdata = this.AssertGetComponent<BasicData>();
            _animator = this.AssertGetComponent<Animator>();
            _nav = this.AssertGetComponent<NavMeshAgent>();

            // With both off, the NavMeshAgent only simulates a path position. The body is moved by
            // forces in MoveToDest, so _nav.nextPosition and the rigidbody can drift apart.
            _nav.updatePosition = false;
            _nav.updateRotation = false;

            // Destination and simulated position start on the spot, so _ReachDest reports arrival
            // until a Select task sets a target.
            _nav.destination = _tr.position;
            _nav.nextPosition = _tr.position;

            _spawnPost = _tr.position;

            Dbg.Assert(_dropLoot != null, "BaseAgent.Start: _dropLoot not set");
        }

        protected virtual void Start()
        {
        }

        private void OnSpawn()
        {
            _spawnPost = _tr.position;
            _nav.nextPosition = _tr.position;
        }

        private void OnDrawGizmos()
        {
            if (_nav != null && _drawNavGizmos) {
                Color saved = Gizmos.color;

                Gizmos.color = Color.red;
                Gizmos.DrawCube(_nav.nextPosition + Vector3.up, Vector3.one * kGizmoSize);

                Gizmos.color = Color.green;
                Gizmos.DrawSphere(_rb.position, kGizmoSize);

                Gizmos.color = Color.magenta;
                Gizmos.DrawCube(_nav.destination + Vector3.up, Vector3.one * kGizmoSize * 0.7f);

                Gizmos.color = saved;
            }
        }

        public virtual void OnBeHit(Collision c, PlayerCtrl pctrl)
        {
            Dbg.Log("{0} BeHit", name);
            // HP can go below zero here; IsDead tests <= 0, so any overkill still counts as dead.
            _bdata.HP -= pctrl.basicData.AtkPwr;

            _isBeHit = true;
            // Impulse is a unit vector against the relative velocity times _beHitBounceMul, plus a
            // fixed upward part. With defaults 1 and 5 that is one unit sideways and five up,
            // whatever the impact speed.
            _rb.AddForce(-c.relativeVelocity.normalized * _beHitBounceMul +
                         Vector3.up * _beHitBounceUpwardForce, ForceMode.Impulse);
        }

        public virtual void OnHit(Collision c, PlayerCtrl pctrl)
        {
            Dbg.Log("{0} Hit", name);
        }


        public virtual void Die()
        {
            // Only zeroes HP so IsDead turns true; removal happens in Explode, not here.
            _bdata.HP = 0f;
        }

        #region Panda Tasks
        [Task]
        public bool ResetBeHit()
        {
            _isBeHit = false;
            return true;
        }
        #endregion

        #region Task Conditions
        [Task]
        public bool IsBeHit
        {
            get { return _isBeHit; }
        }
        [Task]
        public bool IsDead
        {
            get { return _bdata.HP <= 0f; }
        }
        [Task]
        public bool IsEscapeFail
        {
            get
            {
                // True only while layer 0 of the animator is in the escape-fail state; EscapeFail
                // polls this to know when that state has been left.
                return _animator.GetCurrentAnimatorStateInfo(0).shortNameHash == AState.HASH_EscapeFail;
            }
        }
        #endregion


        #region Panda Tasks
        [Task]
        public void Explode()
        {
            // Effect and loot spawn at the current position, with the loot three units higher. The
            // despawn event then lets listeners such as SpawnCtrl lower their live count before
            // the object goes back to the pool.
            PrefabPool.SpawnPrefab(ConfigData.DieFx, SpawnData.Create(_tr.position));
            PrefabPool.SpawnPrefab(_dropLoot, SpawnData.Create(_tr.position + Vector3.up * 3f));

            GlobalEventSet.Instance.FireEvent(EvtDespawnEnemy.Acquire(this));

            PrefabPool.DespawnPrefab(gameObject);

            DarkTonic.MasterAudio.MasterAudio.PlaySound("Explode");

            Task.current.Succeed();
        }

        [Task]
        public bool SelectRoamingDest()
        {
            // A random spot in a horizontal disk of radius _roamRandomDistance, at the current
            // height. The random point itself is stored, not the sampled hit; sampling only checks
            // that navmesh lies within kSamplePosDist of it.
            Vector3 dest = _RandomPos2D(_tr.position, _roamRandomDistance);
            NavMeshHit hit;
            if (NavMesh.SamplePosition(dest, out hit, kSamplePosDist, NavMesh.AllAreas)) {
                _nav.destination = dest;
                return true;
            }

            return false;
        }

        [Task]
        public void EscapeFail()
        {
            // The first tick fires the trigger. Later ticks keep the task running until
            // IsEscapeFail is false.
            if (Task.current.isStarting) {
                _animator.SetTrigger(PEscapeFail);
            }
            else
            {
                if (!this.IsEscapeFail) {
                    Task.current.Succeed();
                }
            }
        }

        [Task]
        public bool SelectDestNearerPlayer(float maxDist, int maxTry)
        {
            const int kSampleCount = 10;
            const float angleThres = 45f;

            PlayerCtrl pc = PlayerCtrl.instance;
            Transform pt = pc.Tr;
            Vector3 curDest = Vector3.zero;
            // Runs up to maxTry rounds, each drawing up to kSampleCount points within maxDist of
            // the agent. A point passes when, seen from the player, it is within 45 degrees of the
            // agent's bearing and closer to the player than the agent. A round with no passing
            // point, or no navmesh near it, moves on. A maxTry of zero returns false.
            for (int t = 0; t < maxTry; ++t) {
                int i = 0;
                for (; i < kSampleCount; ++i) {
                    curDest = _RandomPos2D(_tr.position, maxDist);
                    Vector3 p2c = _tr.position - pt.position;
                    Vector3 p2d = curDest - pt.position;
                    // Example: player at origin, agent at (10,0,0). Point (7,0,1) is about 8
                    // degrees off with squared distance 50 < 100, so it is accepted. Point (7,0,8)
                    // is about 49 degrees off and is rejected.
                    if (Vector3.Angle(p2c, p2d) < angleThres && p2d.sqrMagnitude < p2c.sqrMagnitude) {
                        break;
                    }
                }

                if (i >= kSampleCount) {
                    continue;
                }

                NavMeshHit hit;
                if (NavMesh.SamplePosition(curDest, out hit, kSamplePosDist, NavMesh.AllAreas)) {
                    _nav.destination = curDest;
                    return true;
                }
            }

            return false;
        }

        [Task]
        public bool SelectDestAwayFromPlayer(float maxDist, int maxTry)
        {
            const int kSampleCount = 10;
            const float angleThres = 45f;

            PlayerCtrl pc = PlayerCtrl.instance;
            Transform pt = pc.Tr;
            Vector3 curDest = Vector3.zero;
            for (int t = 0; t < maxTry; ++t) {
                int i = 0;
                for (; i < kSampleCount; ++i) {
                    curDest = _RandomPos2D(_tr.position, maxDist);
                    Vector3 p2c = _tr.position - pt.position;
                    Vector3 p2d = curDest - pt.position;
                    // Mirror of the nearer test: the point must be farther from the player.
                    // Example: player at origin, agent at (5,0,0). Point (8,0,2) has squared
                    // distance 68 > 25 and is about 14 degrees off, so it passes.
                    if (Vector3.Angle(p2c, p2d) < angleThres && p2d.sqrMagnitude > p2c.sqrMagnitude) {
                        break;
                    }
                }

                if (i >= kSampleCount) {
                    continue;
                }

                NavMeshHit hit;
                if (NavMesh.SamplePosition(curDest, out hit, kSamplePosDist, NavMesh.AllAreas)) {
                    _nav.destination = curDest;
                    return true;
                }
            }

            return false;
        }

        [Task]
        public void MoveToDest()
        {
            // The first tick pulls the simulated position back to the body, so the path starts
            // where the agent stands and not where an earlier run left it.
            if (Task.current.isStarting) {
                _nav.nextPosition = _rb.position;
            }

            float curSpd = _rb.velocity.magnitude;
            Vector3 navDir = _nav.nextPosition - _rb.position;
            Vector3 dirAtoB = _nav.destination - _rb.position;
            Vector3 dirFacingPlane = _GetFacingDir2D();

            // Forward or back speed depends on whether the horizontal step toward nextPosition is
            // within 90 degrees of the facing direction.
            bool isMoveFwd = Misc.IsAcuteAngle(dirFacingPlane, new Vector3(navDir.x, 0f, navDir.z));
            if (!_ReachDest()) {
                //move
                _nav.acceleration = _bdata.Acceleration;
                _nav.speed = isMoveFwd ? _bdata.FwdSpeed : _bdata.BackSpeed;

                // When the body lags behind nextPosition by more than kExtraSpdLen, speed is
                // raised by _extraSpdPerc percent of the base speed. With speed 3 and 20, that gives
                // 3 + 0.6 = 3.6, and the acceleration clamp below limits how fast it is reached.
                var spd = _nav.speed + (navDir.magnitude > kExtraSpdLen ? _extraSpdPerc * 0.01f * _nav.speed : 0f);
                Vector3 rbCurVelo = _rb.velocity;
                rbCurVelo.y = 0;

                Vector3 destVelo = new Vector3(navDir.x, 0f, navDir.z).normalized * spd;

                Vector3 addVelo = destVelo - rbCurVelo;
                //clamp velocity change to acceleration limitation
                addVelo = Vector3.ClampMagnitude(addVelo, _nav.acceleration * 3 * Time.fixedDeltaTime);

                // The change per fixed step is capped at acceleration*3*fixedDeltaTime, for
                // example 8*3*0.02 = 0.48 m/s. Speed therefore ramps over several steps toward the
                // target velocity.
                _rb.AddForce(addVelo, ForceMode.VelocityChange);
                _vcForce = addVelo;

                // When nextPosition is above the body by more than _upwardDistThres, the vertical
                // velocity is pushed to _upwardSpd by adding the difference. With the default 2
                // and a body falling at -1, the change is +3.
                if (navDir.y > _upwardDistThres) {
                    _rb.AddForce(Vector3.up * (_upwardSpd - _rb.velocity.y), ForceMode.VelocityChange);
                    _vcForce += Vector3.up * (_upwardSpd - _rb.velocity.y);
                }

                //rotation
                if (_aimTarget == null) {
                    // Without an aim target the body turns toward the agent's planned horizontal
                    // velocity; with one it turns toward the target. Each turn is capped at
                    // angularSpeed*fixedDeltaTime degrees per step. Zero vectors are skipped
                    // because LookRotation has no direction for them.
                    Vector3 planeVelocity = _GetDir2D(_nav.velocity);
                    if (planeVelocity != Vector3.zero) {
                        _rb.MoveRotation(Quaternion.RotateTowards(_rb.rotation, Quaternion.LookRotation(planeVelocity),
                            _nav.angularSpeed * Time.fixedDeltaTime));
                    }
                }
                else {
                    Vector3 planeDir = _aimTarget.position - _rb.position;
                    planeDir.y = 0f;
                    if (planeDir != Vector3.zero) {
                        _rb.MoveRotation(Quaternion.RotateTowards(_rb.rotation, Quaternion.LookRotation(planeDir),
                            _nav.angularSpeed * Time.fixedDeltaTime));
                    }
                }

                //animator
                float animSpd = Mathf.MoveTowards(_animator.GetFloat(PSpeed), curSpd / _bdata.FwdSpeed, 1f * Time.fixedDeltaTime);
                // The Speed value above is body speed as a fraction of FwdSpeed, eased at 1 per
                // second: at speed 1.5 with FwdSpeed 3 it heads for 0.5. RotAngle is the
                // normalized signed angle from facing to nav velocity around up, eased at 180
                // degrees per second.
                float deltaAng = Misc.NormalizeAngle(Misc.ToAngleAxis(dirFacingPlane,
                    _GetDir2D(_nav.velocity), Vector3.up));
                deltaAng = Mathf.MoveTowardsAngle(_animator.GetFloat(PRotAngle), deltaAng, 180f * Time.fixedDeltaTime);

                _animator.SetFloat(PSpeed, animSpd);
                _animator.SetFloat(PRotAngle, deltaAng);
            }
            else {
                //stop
                float animSpd = Mathf.MoveTowards(_animator.GetFloat(PSpeed), 0f, 2f * Time.fixedDeltaTime);
                // After arrival no force is applied. Both parameters ease to zero, and the task
                // succeeds only once speed is about zero and the angle is under one degree, so it
                // keeps running while the animation settles.
                float deltaAng = Mathf.MoveTowardsAngle(_animator.GetFloat(PRotAngle), 0f, 360f * Time.fixedDeltaTime);
                _animator.SetFloat(PSpeed, animSpd);
                _animator.SetFloat(PRotAngle, deltaAng);

                if (Mathf.Approximately(animSpd, 0f) && Mathf.Abs(deltaAng) < 1f) {
                    Task.current.Succeed();
                }
            }
        }

        [Task]
        public void WaitTime(float min, float max)
        {
            if (Task.current.isStarting) {
                _waitTimeData.startTime = Time.time;
                // Drawn once per run. For example, WaitTime(1, 3) waits a random time between 1
                // and 3 seconds of scaled Time.time.
                _waitTimeData.duration = Random.Range(min, max);
            }

            if (Time.time - _waitTimeData.startTime > _waitTimeData.duration) {
                Task.current.Succeed();
            }
        }

        [Task]
        public bool SelectDestNearPost(float maxDist)
        {
            // The radius is drawn between kGizmoSize (0.3) and maxDist. A point is then picked
            // inside a disk of that radius around the spawn post.
            float randDist = Random.Range(kGizmoSize, maxDist);
            Vector3 dest = _RandomPos2D(_spawnPost, randDist);
            NavMeshHit hit;
            if (NavMesh.SamplePosition(dest, out hit, kSamplePosDist, NavMesh.AllAreas)) {
                _nav.destination = dest;
                return true;
            }

            return false;
        }

        [Task]
        public void Stunned()
        {
            if (Task.current.isStarting) {
                _waitTimeData.startTime = Time.time;
                _waitTimeData.duration = _beHitStunnedTime;
            }

            if (Time.time - _waitTimeData.startTime > _waitTimeData.duration) {
                Task.current.Succeed();
            }
        }
        #endregion

        private Vector3 _RandomPos2D(Vector3 curPos, float randDist)
        {
            Vector2 randDir = Random.insideUnitCircle * randDist;
            curPos.x += randDir.x;
            curPos.z += randDir.y;

            return curPos;
        }

        private Vector3 _GetFacingDir2D()
        {
            // Flattened forward of the body. It returns zero when the body faces nearly straight
            // up or down, because the flattened vector is then shorter than kDirVecLowestLength.
            Vector3 normDir = _rb.rotation * Vector3.forward;
            normDir.y = 0;
            if (normDir.magnitude < kDirVecLowestLength) {
                return Vector3.zero;
            }

            return normDir.normalized;
        }

        private Vector3 _GetTargetDir2D(Vector3 pos)
        {
            Vector3 normDir = pos - _rb.position;
            normDir.y = 0;
            if (normDir.magnitude < kDirVecLowestLength) {
                return Vector3.zero;
            }

            return normDir.normalized;
        }

        private Vector3 _GetDir2D(Vector3 dir)
        {
            return new Vector3(dir.x, 0f, dir.z);
        }

        private float _GetVector2DLen(Vector3 v)
        {
            v.y = 0;
            return v.magnitude;
        }

        private bool _ReachDest()
        {
            // The aim-target overload is used when a target exists; otherwise the destination
            // doubles as look target. The shown result depends on the 3D distance from body to
            // destination: distThres 0.2 compares the squared distance with 0.04, so a height gap
            // alone keeps it false.
            if (_aimTarget != null) {
                return _ReachDest(_nav.destination, _aimTarget.position);
            }

            return _ReachDest(_nav.destination);
        }

        private bool _ReachDest(Vector3 dest, float distThres = 0.2f, float angleThres = 60f)
        {
            return _ReachDest(dest, dest, distThres, angleThres);
        }

        private bool _ReachDest(Vector3 dest, Vector3 lookTarget, float distThres = 0.2f, float angleThres = 60f)
        {
            Vector3 pos = _rb.position;

            if ((dest - pos).sqrMagnitude > distThres * distThres) {
                return false;
            }

            return true;
        }
    }
}
