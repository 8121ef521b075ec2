/*
 * Drives the single player character. Each Update checks HP, ticks a Panda behaviour tree, and
 * runs the per-state logic; the tree's WaitInput tasks turn input into queued commands.
 * FixedUpdate drains that queue and applies forces and rotations to the rigidbody, so physics
 * changes happen only in the physics step. SwitchState runs leave and enter actions around a state
 * change, and the Param classes keep the timers that gate attack cooldown, evade length and
 * bounce-back. Picked-up numbers go to the Calc component, paired with the current shape symbol.
 */
using UnityEngine;
using System.Collections.Generic;
using OBDEZA;
using DarkTonic.MasterAudio;
using Panda;

namespace OBDEZA.MathKnight
{
	[ScriptOrder(-10)]
	public class PlayerCtrl : MonoBehaviour
	{
		// consts
		public const string BTN_Evade = "Evade";
		/// <summary>
		/// These names serve as input button names, sound names and the state strings that
		/// IsState(string) accepts.
		/// </summary>
		public const string BTN_Attack = "Attack";
		public const string BTN_Transform = "Transform";

		// attributes
		[Tooltip("the camera rig, used to calculate movement direction")]
		public CameraRig _camRig;
		
		[Tooltip("the player main animator")]
		public Animator _playerAnim;

		/// <summary>
		/// Its integer value also indexes _shapeRders and is cycled modulo 4.
		/// </summary>
		[Tooltip("current symbol shape")]
		public ESymbol _curSymbol;

		/// <summary>
		/// _DoSetShape shows only the renderer whose index equals the current symbol's value.
		/// </summary>
		[Tooltip("the +-*/ SMRs")]
		public List<Renderer> _shapeRders = new List<Renderer>();

		public ParamAttack _paramAttack;
		
		public ParamEvade _paramEvade;

		public ParamBounceBack _paramBounceBack;


		// static
		static PlayerCtrl sm_instance;	

		// state infos
		BasicData _bdata;
		Rigidbody _rb;
		Transform _tr;
		Calc _calc;
		Panda.PandaBehaviour _script;
		
		// state
		EPlayerState _playerState = EPlayerState.Normal;
		/// <summary>
		/// Filled during Update by the input tasks and emptied in FixedUpdate.
		/// </summary>
		List<BaseCmd> _cmds = new List<BaseCmd>();
		
		// animator hash
		static readonly int PSpeed = Animator.StringToHash("Speed");
		static readonly int PRotAngle = Animator.StringToHash("RotAngle");
		static readonly int PAttack = Animator.StringToHash("Attack");
		static readonly int PEvade = Animator.StringToHash("Evade");

		// properties
		public BasicData basicData
		{
			get { return _bdata; }
		}

		public EPlayerState curState
		{
			get { return _playerState; }
		}

		public Calc calc
		{
			get { return _calc; }
		}

		/// <summary>
		/// Set in OnEnable, so the assert fires if this is read before a PlayerCtrl is enabled; if
		/// several are enabled, the last one wins.
		/// </summary>
		public static PlayerCtrl instance
		{
			get 
			{ 
				Dbg.Assert(sm_instance != null, "PlayerCtrl.instance: sm_instance is null!");
				return sm_instance; 
			}
		}

		public Transform Tr
		{
			get { return _tr; }
		}

		// lifetime
		void OnEnable()
		{
			sm_instance = this;

			_bdata = this.AssertGetComponent<BasicData>();
			_rb = this.AssertGetComponent<Rigidbody>();
			_tr = this.AssertGetComponent<Transform>();
			_calc = this.AssertGetComponent<Calc>();

			Misc.LockCursor(true);
		}

		void Start()
		{
			Dbg.Assert(_shapeRders.Count == 4, "PlayerCtrl.Start: expected 4 renderers: got : {0}",
				_shapeRders.Count);
			
			Dbg.Assert(_camRig != null, "PlayerCtrl.Start: camRig not set");
			Dbg.Assert(_playerAnim != null, "PlayerCtrl.Start: _playerAnim not set");

			_script = this.AssertGetComponent<PandaBehaviour>();

			_DoSetShape();
		}

		/// <summary>
		/// FixedUpdate may run zero or several times per frame; commands left from a frame with no
		/// step wait for the next one, and after one step the queue is empty.
		/// </summary>
		void FixedUpdate()
		{
			_ExecuteCommandQueue();
		}

		void Update()
		{
			// per tick checks
			if (_bdata.HP <= 0.0f)
			{
				// Runs every frame while HP is at or below 0; SwitchState ignores a repeat, so
				// death effects play once.
				SwitchState(EPlayerState.Dead);
			}

			// check pause
			if (Input.GetButtonDown("Cancel"))
			{
				Pause();
			}

			// tick
			_script.Tick();

			// update state
			switch (_playerState)
			{
				case EPlayerState.Normal: UpdateNormal(); break;
				case EPlayerState.Attack: UpdateAttack(); break;
				case EPlayerState.Evade: UpdateEvade(); break;
				case EPlayerState.BeHit: break;
				case EPlayerState.Dead: UpdateDead(); break;
				default:
					Dbg.LogErr("PlayerCtrl.Update: unexpected playerState: {0}", _playerState);
					break;
			}
		}

		/// <summary>
		/// A time scale of 0 stops physics steps and Time.time, so the attack, evade and bounce
		/// timers freeze too; UnPause restores scale 1.
		/// </summary>
		public void Pause()
		{
			GlobalEventSet.Instance.FireEvent(EvtPause.Acquire());
			Time.timeScale = 0.0f;
			Misc.LockCursor(false);
		}

		public void UnPause()
		{
			GlobalEventSet.Instance.FireEvent(EvtUnpause.Acquire());
			Time.timeScale = 1.0f;
			Misc.LockCursor(true);
		}

		// checks
		void UpdateNormal()
		{
			// set animator's speed
			_playerAnim.SetFloat(PSpeed, _rb.velocity.magnitude);
			// Only horizontal directions count; the previous RotAngle stays when either vector is
			// zero.
			Vector3 fwd = _tr.forward; fwd.y = 0;
			Vector3 vel = _rb.velocity; vel.y = 0;
			if ( fwd != Vector3.zero && vel != Vector3.zero )
			{
				float angle = Misc.ToAngleAxis(fwd, vel, Vector3.up);
				_playerAnim.SetFloat(PRotAngle, angle);
			}
		}

		/// <summary>
		/// An attack lasts at least minAtkDuration, then ends once speed drops below minAtkSpeed.
		/// With the defaults, a rush that is still at 8 units/s after 1 s continues until it slows
		/// below 6.
		/// </summary>
		void UpdateAttack()
		{
			if(_paramAttack.AtkDuration() > _paramAttack.minAtkDuration)
			{	
				if(_rb.velocity.magnitude < _paramAttack.minAtkSpeed)
				{
					// end atk
					SwitchState(EPlayerState.Normal);
				}
			}
		}

		/// <summary>
		/// Once maxDuration has passed, the player returns to Normal; until then, the body turns at
		/// AngSpeed degrees per second to face away from its horizontal velocity.
		/// </summary>
		void UpdateEvade()
		{
			// check duration
			if ( _paramEvade.Duration > _paramEvade.maxDuration )
			{
				SwitchState(EPlayerState.Normal);
			}
			else
			{
				// rotate to against velocity
				Vector3 antiDir = -Vector3.ProjectOnPlane(_rb.velocity, Vector3.up);
				_rb.MoveRotation(
					Quaternion.RotateTowards(
						_rb.rotation, 
						Quaternion.LookRotation(antiDir), 
						Time.deltaTime * _bdata.AngSpeed
					)
				);
			}
		}

		void UpdateDead() 
		{
		}

		// query
		public bool IsState(EPlayerState st)
		{
			return _playerState == st;
		}

		/// <summary>
		/// Exposed to the behaviour tree; the Evade and Attack states match the button-name
		/// strings.
		/// </summary>
		[Panda.Task]
		public bool IsState(string st)
		{
			switch (_playerState)
			{
				case EPlayerState.Normal: return st == "Normal";
				case EPlayerState.Evade: return st == BTN_Evade;
				case EPlayerState.Attack: return st == BTN_Attack;
				case EPlayerState.BeHit: return st == "BeHit";
				case EPlayerState.Dead: return st == "Dead";
			}

			Dbg.LogErr("PlayerCtrl.IsState: unexpected state: {0}", st);
			return false;
		}

		// player input 
		[Panda.Task]
		public bool WaitInputNormal()
		{
			// Queues at most one command per call, with this priority: evade, attack, transform,
			// move.
			var delta = Vector2.zero;
			delta.x = Input.GetAxis("Horizontal");
			delta.y = Input.GetAxis("Vertical");

			// Keeps diagonal input from being stronger than straight input; (1,1) becomes about
			// (0.71,0.71).
			delta = Vector2.ClampMagnitude(delta, 1.0f);

			var attackPressed = Input.GetButtonDown(BTN_Attack);
			var evadePressed = Input.GetButtonDown(BTN_Evade);
			var transPressed = Input.GetButtonDown(BTN_Transform);

			// handle button press
			if (evadePressed)
			{
				if (delta == Vector2.zero)
				{
					// An evade with no direction defaults to backward, and an attack with none
					// defaults to forward (below).
					delta = new Vector2(0, -1);
				}
				AddCmd(CmdEvade.Create(delta));
			}
			else if (attackPressed)
			{
				if (delta == Vector2.zero)
				{
					delta = new Vector2(0, 1);
				}
				AddCmd(CmdAttack.Create(delta));
			}
			else if (transPressed)
			{
				AddCmd(CmdTransform.Create());
			}
			else if (delta != Vector2.zero)
			{
				AddCmd(CmdMove.Create(delta));
			}
	
			// for Panda
			return true;
		}

		[Panda.Task]
		public bool WaitInputEvade()
		{
			return true;
		}

		/// <summary>
		/// While attacking, only evade and steering are read; a new attack waits for the return to
		/// Normal.
		/// </summary>
		[Panda.Task]
		public bool WaitInputAttack()
		{
			// "extra" input:
			// chain attack (press attackbutton again)
			// evade		(press evade button)

			var delta = Vector2.zero;
			delta.x = Input.GetAxis("Horizontal");
			delta.y = Input.GetAxis("Vertical");

			delta = Vector2.ClampMagnitude(delta, 1.0f);

			// chain attack is implemented by transcendent to the normal state
			var evadePressed = Input.GetButtonDown(BTN_Evade);

			// handle button press
			if (evadePressed)
			{
				if (delta == Vector2.zero)
				{
					delta = new Vector2(0, -1);
				}
				
				AddCmd(CmdEvade.Create(delta));
			}
			else if (delta != Vector2.zero && _paramAttack.AtkDuration() < _paramAttack.maxAllowExtraForceDuration)
			{
				// Steering is allowed only during the first maxAllowExtraForceDuration seconds
				// after the attack starts.
				AddCmd(CmdExtraForce.Create(delta));
			}

			// for Panda
			return true;
		}

		[Panda.Task]
		public bool WaitInputBeHit()
		{
			// currently just wait
			return true;
		}

		/// <summary>
		/// A void Panda task, so success is reported through Task.current instead of a return
		/// value.
		/// </summary>
		[Panda.Task]
		public void TaskGameOver()
		{
			GameOver();
			Panda.Task.current.Succeed();
		}

		// API's
		public void SetShape(ESymbol newSym)
		{
			// Skips the renderer update when the shape is unchanged.
			if(newSym == _curSymbol)
			{
				return;
			}

			_curSymbol = newSym;
			_DoSetShape();
		}

		public void AddCmd(BaseCmd cmd)
		{
			_cmds.Add(cmd);
		}

		/// <summary>
		/// Does nothing for the current state; otherwise it runs the old state's leave actions,
		/// sets the field, then runs the new state's enter actions.
		/// </summary>
		public void SwitchState(EPlayerState st)
		{
			if(_playerState == st)
			{
				// same state, do nothing
				return;
			}

			var prevState = _playerState;
			
			// leave state
			switch(_playerState)
			{
				// Leaving Attack stamps the end time, which starts the attack cooldown.
				case EPlayerState.Attack:
					_playerAnim.SetBool(PAttack, false);
					_paramAttack.End();
					break;
				case EPlayerState.Evade:
					_playerAnim.SetBool(PEvade, false);
					_paramEvade.End();
					break;
			}

			// set new state
			_playerState = st;

			// enter state
			switch( st )
				{				
					case EPlayerState.Attack:
						_playerAnim.SetBool(PAttack, true);
						_paramAttack.Start();
						break;
					case EPlayerState.Evade:
						_playerAnim.SetBool(PEvade, true);
						_paramEvade.Start();
						break;
					// Death hides every child renderer and stops the camera rig; nothing here
					// reverses it.
					case EPlayerState.Dead:
						MasterAudio.PlaySound("Death");
						PrefabPool.SpawnPrefab(ConfigData.DieFx, SpawnData.Create(_tr.position));
						PrefabPool.SpawnPrefab(ConfigData.TombStone, SpawnData.Create(_tr.position + Vector3.up * 1.0f));

						{
							var renders = gameObject.GetComponentsInChildren<Renderer>();
							foreach(var r in renders)
							{
								r.enabled = false;
							}
						}
						
						_camRig.enabled = false;

						break;
				}
		}
		
		// handlers
		public void OnBeHit(Collision c, BaseAgent agt)
		{
			// HP going to 0 or below is handled by the next Update, which switches to Dead.
			_bdata.HP -= agt.basicData.AtkPwr;
			PrefabPool.SpawnPrefab(ConfigData.BeHitFx, SpawnData.Create(c.contacts[0].point));
			MasterAudio.PlaySound("BeHit");
		}

		/// <summary>
		/// Hitting an enemy ends the attack at once, which also starts the cooldown.
		/// </summary>
		public void OnHit(Collision c, BaseAgent agt)
		{
			GlobalEventSet.Instance.FireEvent(EvtHitEnemy.Acquire(agt));
			PrefabPool.SpawnPrefab(ConfigData.HitFx, SpawnData.Create(c.contacts[0].point));
			MasterAudio.PlaySound("Hit");

			SwitchState(EPlayerState.Normal);
		}

		/// <summary>
		/// The sound plays even when Calc is full and drops the value.
		/// </summary>
		public void OnLootNumber(LootNum lootNum)
		{
			var val = lootNum.Val;
			_calc.AddOpAndSymbol(val, _curSymbol);
			MasterAudio.PlaySound("Collect");

		}

		// other APIs
		public void Die()
		{
			// die
			_bdata.HP = 0;
		}

		/// <summary>
		/// Reached from the behaviour tree through TaskGameOver.
		/// </summary>
		public void GameOver()
		{
			Singleton<LevelMaster>.Instance.LoadLevel("GameOver");
		}

		// Evade effect
		public void BounceBack(Vector3 relVel, float mul = 1.0f)
		{	
			// Bounces are at least bounceCooldown seconds apart.
			if(!_paramBounceBack.CanBounce())
			{
				return;
			}

			_paramBounceBack.prevBounceTime = Time.time;

			// Adding -curFwd as a velocity change cancels the horizontal velocity before the
			// bounce is applied.
			Vector3 curFwd = Vector3.ProjectOnPlane(_rb.velocity, Vector3.up);
			// For example, relVel (3,0,4) normalizes to (0.6,0,0.8); with the defaults and mul 1,
			// this gives (6,0,8) + (0,5,0) = (6,5,8).
			Vector3 bounceVec = relVel.normalized * _paramBounceBack.bounceForce * mul
				+ Vector3.up * _paramBounceBack.upwardForce;

			// stop current, and bounce back
			_rb.AddForce( -curFwd + bounceVec, ForceMode.VelocityChange );
			Dbg.Log("BounceBack: -pv:{0}, bv:{1}", (-curFwd).ToString("F2"), bounceVec.ToString("F2"));
		}
		
		/************************** internal impls **********************************/
		void _ExecuteCommandQueue()
		{
			// execute all commands for this frame
			for(int i = 0; i < _cmds.Count; i++)
			{
				// Invalid commands are skipped, but they are still released below.
				var cmd =  _cmds[i];
				if (!cmd.isValid)
				{
					Dbg.LogWarn("Stale cmd: Frame: {0}, type: {1}", Time.frameCount, cmd.cmdType);
					continue;
				}
				// a held direction queues a move or extra force each frame; only the last of each
				// runs in a physics step, as each would add its full change again
				if ((cmd.cmdType == ECmd.Move || cmd.cmdType == ECmd.ExtraForce) && _cmds.FindLastIndex(x => x.cmdType == cmd.cmdType) != i)
					continue;

				_ExecuteCmd(cmd);
			}

			// Every queued command is released, skipped or not, before the list is cleared.
			_cmds.ForEach(x => x.Release());
			_cmds.Clear();
		}

		void _ExecuteCmd(BaseCmd cmd)
		{
			switch (cmd.cmdType)
			{
				case ECmd.Move:			_ExecMove((CmdMove)cmd); break;
				case ECmd.Evade:		_ExecEvade((CmdEvade)cmd); break;
				case ECmd.Attack:		_ExecAttack((CmdAttack)cmd); break;
				case ECmd.ExtraForce:	_ExecExtraForce((CmdExtraForce)cmd); break;
				case ECmd.Transform:	_ExecTransform((CmdTransform)cmd); break;
				default:
					Dbg.LogErr("PlayerCtrl._ExecuteCmd: unexpected cmd type: {0}", cmd.cmdType);
					break;
			}
		}

		/// <summary>
		/// Cycles through the four symbol values; for example, 3 wraps to 0.
		/// </summary>
		void _ExecTransform(CmdTransform cmd)
		{
			SetShape( (ESymbol)(((int)_curSymbol + 1) % 4));
			MasterAudio.PlaySound(BTN_Transform);
		}

		void _ExecExtraForce(CmdExtraForce cmd)
		{
			if(cmd.delta == Vector2.zero)
			{
				return;
			}

			// calculate relative dir
			var relDir = CalcRelativeDir(_camRig.PlaneForward2D, cmd.delta);

			// then based on current orientation
			var relDir3 = V3Ext.ToDir3D(relDir);
			// This is the current horizontal heading; projecting the input onto the plane normal
			// to it removes the forward part, so the extra force turns the path without adding
			// speed.
			var curFwd = Vector3.ProjectOnPlane(_rb.velocity, Vector3.up).normalized;

			// make sure relDir is parallel to plane
			relDir3 = Vector3.ProjectOnPlane(relDir3, curFwd);
			
			// add extra force
			_rb.AddForce(_paramAttack.extraForce * relDir3, ForceMode.Acceleration);

			// also, change dir
			if(curFwd != Vector3.zero)
			{	
				// Faces the body along its current horizontal travel.
				_rb.MoveRotation(Quaternion.LookRotation(curFwd));
			}
		}

		void _ExecMove(CmdMove cmd)
		{
			if(cmd.delta == Vector2.zero)
			{
				return;
			}

			// calculate relative dir
			var relDir = CalcRelativeDir(_camRig.PlaneForward2D, cmd.delta);
			var relDir3 = V3Ext.ToDir3D(relDir);
			
			// move, calc required velocity
			var expD2 = relDir * _bdata.FwdSpeed;	
			var curD2 = V3Ext.ToDir2D(_rb.velocity);
			var reqD2 = expD2 - curD2;
			// Caps the change per step. With Acceleration 20 and a step of 0.02 s, each step adds
			// at most 0.4, so reaching a speed of 5 from rest takes about 13 steps.
			reqD2 = Vector2.ClampMagnitude(reqD2, _bdata.Acceleration * Time.fixedDeltaTime);

			var reqD3 = V3Ext.ToDir3D(reqD2);
			_rb.AddForce(reqD3, ForceMode.VelocityChange);

			// rotate
			_rb.MoveRotation(
				Quaternion.RotateTowards(
					_rb.rotation, 
					Quaternion.LookRotation(relDir3), 
					_bdata.AngSpeed * Time.fixedDeltaTime
				)
			);
		}

		void _ExecEvade(CmdEvade cmd)
		{
			if(cmd.dir == Vector2.zero)
			{
				return;
			}
			// Evade can interrupt an attack; switching to Evade then runs the attack's leave
			// actions.
			if (!IsState(EPlayerState.Normal) 
				&& !IsState(EPlayerState.Attack))
			{
				return;
			}

			// calculate relative dir
			var relDir = CalcRelativeDir(_camRig.PlaneForward2D, cmd.dir);
			var relDir3 = V3Ext.ToDir3D(relDir);

			// stop current velocity, then do add force evade
			var curFwd = Vector3.ProjectOnPlane(_rb.velocity, Vector3.up);
			// Removes 70% of the horizontal velocity before the evade impulse is applied.
			_rb.AddForce(-curFwd * 0.7f, ForceMode.VelocityChange);
		
			// then move 
			_rb.AddForce(_paramEvade.evadeForce * relDir3, ForceMode.Impulse);

			// play sound
			MasterAudio.PlaySound(BTN_Evade);

			SwitchState(EPlayerState.Evade);
		}

		void _ExecAttack(CmdAttack cmd)
		{
			Dbg.Assert(cmd.dir != Vector2.zero, "PlayerCtrl._ExecAttack: dir is zero");

			// An attack starts only from Normal and only after the cooldown has passed since the
			// last attack ended.
			if (!IsState(EPlayerState.Normal))
			{
				// not in normal state
				return;
			}

			if(!_paramAttack.CanStart())
			{
				// cooldown not up
				return;
			}

			// calc relative dir
			var relDir = CalcRelativeDir(_camRig.PlaneForward2D, cmd.dir);
			var relDir3 = V3Ext.ToDir3D(relDir);

			// attack
			_rb.AddForce(_paramAttack.rushForce * relDir3, ForceMode.Impulse);

			// look at push direction
			_rb.MoveRotation(Quaternion.LookRotation(relDir3));

			// play sound
			MasterAudio.PlaySound(BTN_Attack);

			// now in attack state
			SwitchState(EPlayerState.Attack);
		}

		/// <summary>
		/// Assumes the renderer order matches the symbol values; any value outside 0..3 hides all
		/// four renderers.
		/// </summary>
		void _DoSetShape()
		{
			var val = (int)_curSymbol;

			for(int i = 0; i < _shapeRders.Count; i++)
			{
				_shapeRders[i].enabled = ( i == val );
			}
		}

		/**************************  static methods ***********************************/
		public static Vector2 CalcRelativeDir(Vector2 _baseDir, Vector2 _relDir)
		{
			// Both inputs must be nonzero; the callers return early on zero input.
			Dbg.Assert(_baseDir != Vector2.zero, 
				"PlayerCtrl.CalcRelativeDir: _baseDir zero");
			
			Dbg.Assert(_relDir != Vector2.zero, 
				"PlayerCtrl.CalcRelativeDir: _relDir zero");

			var bd3 = V3Ext.ToDir3D(_baseDir).normalized;
			var rd3 = V3Ext.ToDir3D(_relDir).normalized;

			// q1 is the identity rotation, so deltaRot is just the rotation that turns world
			// forward onto the input direction.
			var q1 = Quaternion.LookRotation(Vector3.forward);
			var q2 = Quaternion.LookRotation(rd3);
			
			// Applying it to the base direction turns the camera's planar forward by the input's
			// yaw, so input is read relative to the camera.
			var deltaRot = q2 * Quaternion.Inverse(q1);

			var rotRes = deltaRot * bd3;

			return V3Ext.ToDir2D(rotRes);
		}

		/**************************  inner types ***********************************/
		[System.Serializable]
		public class ParamAttack
		{
			public float rushForce 		= 15.0f;
			public float minAtkDuration = 1.0f;
			public float minAtkSpeed 	= 6.0f;
			public float cooldown 		= 2.0f;
			public float extraForce		= 15.0f;
			public float maxAllowExtraForceDuration = 1.0f;

			/// <summary>
			/// Start values far in the past make CanStart true at launch.
			/// </summary>
			float _atkStartTime = -1000.0f;
			float _atkEndTime = -1000.0f;

			public void Start()
			{
				_atkStartTime = Time.time;
			}

			public bool CanStart()
			{
				// The cooldown counts from the attack's end; an attack ending at t=10 with
				// cooldown 2 allows the next one after t=12.
				return (Time.time - _atkEndTime) > cooldown;
			}

			public void End()
			{
				_atkEndTime = Time.time;
			}

			public float AtkDuration()
			{
				return Time.time - _atkStartTime;
			}
		}

		[System.Serializable]
		public class ParamEvade
		{
			public float evadeForce 	= 6.0f;
			public float maxDuration 	= 0.5f;

			float _startTime = -1000.0f;
			float _endTime = -1000.0f;

			public float Duration
			{
				get
				{
					// Measured from the last Start; it is read only while in Evade.
					return Time.time - _startTime;
				}
			}

			public void Start()
			{
				_startTime = Time.time;
			}

			public void End()
			{
				_endTime = Time.time;
			}
		}

		[System.Serializable]
		public class ParamBounceBack
		{
			public float bounceForce 	= 10.0f;
			public float upwardForce	= 5.0f;
			public float bounceCooldown = 0.2f;

			/// <summary>
			/// Public because BounceBack writes it directly when a bounce happens.
			/// </summary>
			public float prevBounceTime = -100.0f;

			public bool CanBounce()
			{
				return Time.time - prevBounceTime > bounceCooldown;
			}
		}

		static System.Action<BaseCmd> bt;
		
	}
}
