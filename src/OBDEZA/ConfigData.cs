/*
 * Keeps four effect prefabs that are assigned in the inspector on one scene instance. Static
 * getters read them through Instance, so callers need no reference to the component.
 */
using UnityEngine;

namespace OBDEZA {
public class ConfigData : Singleton<ConfigData> {
	[SerializeField]
	GameObject _dieFx;
	[SerializeField]
	GameObject _tombStone;
	[SerializeField]
	GameObject _hitFx;
	[SerializeField]
	GameObject _beHitFx;

	// Use this for initialization
	void Start () {
		// The check runs only at Start, so a getter called before then still returns the field as
		// it is.
		Dbg.Assert (_dieFx != null && _tombStone != null && _hitFx != null && _beHitFx != null, "ConfigData: not completely set");
	}

	public static GameObject DieFx
	{
	get {
			return Instance._dieFx;
		}
	}

	public static GameObject TombStone
	{
	get {
			return Instance._tombStone;
		}
	}

	public static GameObject HitFx
	{
	get {
			return Instance._hitFx;
		}
	}

	public static GameObject BeHitFx
	{
	get {
			return Instance._beHitFx;
		}
	}
}
}
