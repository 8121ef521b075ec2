using UnityEngine;

namespace OBDEZA {
//===========
// SOUserProfile
// 
// 玩家个人存档
//
// 外部数据结构，读存，直接使用数据
//===========
public class SOUserProfile : ScriptableObject {
	private const string DefProfName = "Unnamed";
	
	[SerializeField]
	private bool m_bValid;
	public bool valid {
		get{ return m_bValid; }
		set{ m_bValid = value; }
	}

	[SerializeField]	//Whether this profile is modified.
	private bool m_dirty;
	public bool dirty {
		get { return m_dirty; }
		set { m_dirty = value; }
	}

	[SerializeField]
	string m_profName;
	public string profName {
		get { return m_profName; }
		set { m_profName = value; }
	}

	[SerializeField]
	EDifficulty m_difficulty;
	public EDifficulty difficulty {
		get{ return m_difficulty; }
		set{ m_difficulty = value; }
	}

	/// <summary>
	/// CreateInstance runs this constructor, so a new profile starts invalid and named "Unnamed".
	/// </summary>
	public SOUserProfile () {		
		Clear();
	}
	
	/// <summary>
	/// Resets only validity and name. Dirty and difficulty keep their values.
	/// </summary>
	public void Clear (){
		m_bValid = false;
	    m_profName = DefProfName;
	}


	public enum EDifficulty {
        Easy, Normal, Hard, Lunatic 
    };

	#region Callbacks

	///<remarks>This is a callback funciton</remarks>
	///<summary> Called by ProfileMgr when the profile is enabled.
	///		 this is the place to modify something.
	///</summary>
	internal void OnEnableProfile () {
		m_bValid = true;
	}
	
	///<remarks>This is a callback funciton</remarks>
	///<summary> Called by ProfileMgr when the profile is deleted.
	///		 this is the place to modify something.
	///</summary>
	internal void OnDeleteProfile() {
		Clear();
	}
	
	///<remarks>This is a callback funciton</remarks>
	///<summary> Called by ProfileMgr after loaded from storage or created by default.
	///		 this is the place to modify something.
	///</summary>
	internal void OnLoadFromStorageOrCreated() {
	}
	#endregion
}

}
