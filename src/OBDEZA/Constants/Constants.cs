/*
 * Groups the string names the game passes to Unity for scenes, inputs, Animator parameters and
 * states, save keys, layers and sounds. Layers also caches the layer numbers it looks up. The
 * strings must match the names set up in the Unity project exactly, because a lookup by a wrong
 * name finds nothing.
 */
using UnityEngine;

namespace OBDEZA.Constants {

	public class Level {
		public const string StartLevel = "Title";
		public const string GameOver = "GameOver";
	}

	public class Ipt {
		public const string Attack = "Attack";
		public const string Evade = "Evade";
		public const string Transform = "Transform";
	}

	//Animator key word
	public class AParam {
		/// <summary>
		/// These must equal, with the same case, the parameter names in the Animator controller
		/// that receives them.
		/// </summary>
		public const string PSpeed = "Speed";
		public const string PRotAngle = "RotAngle";
		public const string PAttack = "Attack";
		public const string PEvade = "Evade";
		public const string PEscapeFail = "EscapeFail";
	}

	public class AState {
		public const string StEscapeFail = "EscapeFail";
		/// <summary>
		/// Hashed once when the class is first used, so state checks compare ints instead of
		/// hashing the name each time.
		/// </summary>
		public static readonly int HASH_EscapeFail = Animator.StringToHash( AState.StEscapeFail );
	}

	public class Save {
		/// <summary>
		/// ProfileMgr clears all PlayerPrefs when the stored format number is lower than this one.
		/// Raise it whenever the saved profile layout changes.
		/// </summary>
		public const int PROFILE_FMT = 1;	//The profile format version
		public const string SLOT = "slot";
		public const string K_PROGRESS = "Progress";
	}
	
	public class LvName {
		public const string Loading = "Loading";
	}
	
	public class Layers {
		public const string Default			= "Default";
		public const string Player			= "Player";
		public const string Friend 			= "Friend"; 
		public const string TransparentFX	= "TransparentFX";
		public const string Water			= "Water";
		/// <summary>
		/// The space is part of Unity's built-in layer name.
		/// </summary>
		public const string IgnoreRaycast	= "Ignore Raycast";
		public const string Obj				= "Obj";
		public const string Shield			= "Shield";
		public const string Weapon			= "Weapon";
		
		//计算这些layer的 value
		static int m_layer_Player = -1;
		static int m_layer_Obj =	-1;
		static int m_layer_Shield = -1;
		static int m_layer_Weapon = -1;

		public static int layer_Player {
			get {
				if( m_layer_Player == -1 ) {
					m_layer_Player = LayerMask.NameToLayer( Player );
				}
				return m_layer_Player;
			}
		}
		
		public static int layer_Obj {
			get {
				if( m_layer_Obj == -1 ) {
					m_layer_Obj = LayerMask.NameToLayer( Obj );
				}
				return m_layer_Obj;
			}
		}

		public static int layer_Shield {
			get {
				if( m_layer_Shield == -1 ) {
					m_layer_Shield = LayerMask.NameToLayer( Shield );
				}
				return m_layer_Shield;
			}
		}

		public static int layer_Weapon {
			get {
			if( m_layer_Weapon == -1 ) {
					m_layer_Weapon = LayerMask.NameToLayer( Weapon );
				}
				return m_layer_Weapon;
			}
		}
		
	}

	public class Sound {
		public const string Hit = "Hit";
		public const string BeHit = "BeHit";
		public const string Explode = "Explode";
		public const string Collect = "Collect";
		public const string Door = "Door";
		public const string Teleport = "Teleport";
		public const string Bounce = "Bounce";
		public const string GameStart = "GameStart";
		public const string Attack = "Attack";
		public const string Death = "Death";
		public const string Transform = "Transform";

		public const string LIST_Title = "Title";
		public const string LIST_Game = "Game";
	}
}
