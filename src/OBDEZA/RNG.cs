/*
 * Gives one shared CoreRNG, plus a lazily made MaterialPropertyBlock that is cleared on every
 * read.
 */
using UnityEngine;

namespace OBDEZA {
public class CoreRNG : RNG {
	public static CoreRNG Instance = new CoreRNG();
}

public class MPB_Base {
	static MaterialPropertyBlock s_block;
	
	static public MaterialPropertyBlock propBlock {
		get {
			if( s_block == null ) {
				s_block = new MaterialPropertyBlock ();
			}
			s_block.Clear ();
			return s_block;
		}
	}
}
}
