using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace OBDEZA {
/// <summary>
/// Keeps S_MAXDATACNT profile slots in PlayerPrefs, each stored as Base64 of UTF-8 JSON under
/// "slot"+index, plus the selected slot index and a first-run flag.
/// </summary>
public class ProfileMgr : NonBehaviourSingleton<ProfileMgr> {
	public const int S_MAXDATACNT = 3;
	public const string NOTFIRSTTIME = "NotFirstTime";
	//record the user index of the last played since FirstTime
	public const string DefaultData = "DefaultData";
	public const string ProfileFormatVer = "ProfileFormatVer";

	private List<SOUserProfile> m_Profiles;
	private int m_CurProfileIdx = -1;
	/// <summary>
	/// Mark if this is takes effect since FirstTime
	/// </summary>
	private bool m_bFirstTime = true;
	private int m_ProfileFormatVer;
	
	public override void Init() {
		if (Application.isPlaying) {
			// Outside play mode the format version stays 0.
			m_ProfileFormatVer = Constants.Save.PROFILE_FMT;
		}
		LoadData();
	}

	/// <summary>
	/// Initialize a profile
	/// </summary>
	public void EnableProfile (int idx){
		// Resets an existing slot through DeleteProfile, then enables it and writes it back.
		Dbg.Assert( 0 <= idx && idx < S_MAXDATACNT, "ProfileMgr.EnableProfile: out-of-bound" );
		if( GetData(idx) != null ) {
			//We have this profile
			DeleteProfile(idx);
		}
		
		m_Profiles[idx].OnEnableProfile();
		SaveData(idx);
	}
	
	public void DeleteProfile(int idx){
		Dbg.Assert( 0 <= idx && idx < S_MAXDATACNT, "ProfileMgr.DeleteProfile: out-of-bound: {0}", idx );
		m_Profiles[idx].OnDeleteProfile();
		SaveData(idx);
	}
	
	#region Data Save/Load/Select
	/// <summary>
	/// Go through all the save
	/// With those not save in the system, generate defaults
	/// </summary>
	public void LoadData(){
		// Must run before the slots are read, because it may wipe every PlayerPrefs key.
		_CheckProfileVersion();
		m_Profiles = new List<SOUserProfile>();
		for( int i=0; i<S_MAXDATACNT; ++i ) {
			string key = GenKey(i);
			SOUserProfile prof = null;
			// A slot without a key gets a blank profile: valid false, name "Unnamed".
			if ( PlayerPrefs.HasKey( key ) ) {
				//Get Encoded string
				string encodedString = PlayerPrefs.GetString(key);
				prof = _Str2Prof( encodedString );
			}else{
				//Create a new profile
				prof = ScriptableObject.CreateInstance(typeof(SOUserProfile)) as SOUserProfile;
				Dbg.Assert( prof!=null, "ProfileMgr.LoadData: new failed" );
			}
			m_Profiles.Add( prof );
			prof.OnLoadFromStorageOrCreated();
		}
		
		//Some stuff about FirstTime
		_UpdateFirstTimeRecord();
		
		//Some stuff about DefaultData
		_SelectDefaultUserData();
	}
	
	public void SaveData(int idx){
		Dbg.Assert( 0 <= idx && idx < S_MAXDATACNT, "ProfileMgr.SaveData: idx out-of-bound: {0}", idx );
        SOUserProfile prof = GetData(idx);
        // The dirty mark is cleared before encoding, so it is already false when the profile is
        // written.
        prof.dirty = false;
		
		//Encode the prof to Base64
		string encodedString = _Prof2Str( prof );
		
		//Save it to storage
		string key = GenKey(idx);
		// PlayerPrefs writes reach disk on PlayerPrefs.Save or on quit, not here.
		PlayerPrefs.SetString( key, encodedString );
	}
	
	public void SaveData(){
		// Uses the selected slot. LoadData always selects one.
		SaveData( m_CurProfileIdx );
	}
	
	public SOUserProfile GetData(int idx){
		Dbg.Assert( 0 <= idx && idx < m_Profiles.Count, "ProfileMgr.GetData: out-of-bound: "+idx);
		return m_Profiles[idx];
	}
	
	public void SelectData(int idx){
		Dbg.Assert( 0 <= idx && idx < m_Profiles.Count, "ProfileMgr.SelectData: out-of-bound: "+idx);
		m_CurProfileIdx = idx;
		_SetDefaultUserData(idx);
	}
	#endregion
	
	#region Properties
	public SOUserProfile CurrentData {
		get{ 
			Dbg.Assert( m_CurProfileIdx >= 0, "ProfileMgr.CurrentData: the current data idx less than 0" );
			return GetData(m_CurProfileIdx); 
		}
	}
	
	public int CurrentDataIdx {
		get{ return m_CurProfileIdx; }
	}
	
	public bool FirstTime {
		get{ return m_bFirstTime; }
	}
	#endregion
	
	#region Private_Func
	private void _SelectDefaultUserData() {
		int idx = -1;
		if ( !PlayerPrefs.HasKey( DefaultData ) ) {
			// With no stored choice yet, default to slot 0.
			PlayerPrefs.SetInt( DefaultData, 0 );
		}
		
		// Only the assert in SelectData checks the stored index.
		idx = PlayerPrefs.GetInt( DefaultData );
		SelectData( idx );
	}
	
	private void _UpdateFirstTimeRecord() {
		if( PlayerPrefs.HasKey( NOTFIRSTTIME ) ) {
			m_bFirstTime = false;
		}else{
			// The flag is written on the first load, so every later load reports FirstTime false
			// until prefs are wiped.
			PlayerPrefs.SetInt( NOTFIRSTTIME, 1 );	//First time, clear the entries
			m_bFirstTime = true;
		}
	}
	
	private void _SetDefaultUserData(int idx) {
		PlayerPrefs.SetInt( DefaultData, idx );	//Save it to storage
	}
	#endregion
	

	
	#region Utils
	/// <summary>
	/// For example, 2 gives "slot2". This is the same prefix as Constants.Save.SLOT.
	/// </summary>
	static public string GenKey(int idx) { return "slot"+idx; }
	
	/// <summary>
	/// JSON, then UTF-8 bytes, then Base64. _Str2Prof undoes these steps in reverse order, so
	/// change both together.
	/// </summary>
	private string _Prof2Str( SOUserProfile prof ) {
		// Encode the prof to json string
		string jstr = Json.ToStr( prof );
		
		// Convert the string to byte array
		byte[] bytes = Encoding.UTF8.GetBytes( jstr );
		
		// Encode the byte array to Base64 string
		return Misc.ToBase64(bytes);
	}
	
	private SOUserProfile _Str2Prof( string es ) {
		// Convert the Base64 string to byte array
		byte[] bytes = Misc.FromBase64( es );
		
		// Convert the byte array to json string
		string jsonString = Encoding.UTF8.GetString( bytes );
		
		// Deserialize the json string to Profile
		SOUserProfile prof = Json.ToObj<SOUserProfile>(jsonString);
		Dbg.Assert( prof != null, "ProfileMgr._Str2Prof: failed to convert encoded string to profile: {0}", es );
		
		return prof;
	}
	
	private void _CheckProfileVersion() {
		bool bNeedsDirtyCheck = true;
		
		// A missing version key, or a stored version lower than this one, clears all prefs. An
		// equal or higher stored version keeps them.
		if( !PlayerPrefs.HasKey( ProfileFormatVer ) ) {
			bNeedsDirtyCheck = false;	//Clear directly due to no entry yet
		} else {
			int profileFormatVer = PlayerPrefs.GetInt( ProfileFormatVer );
			if( profileFormatVer < m_ProfileFormatVer ) {
				bNeedsDirtyCheck = false;	//Clear, since some new format is introduced
			}
		}
		
		if( !bNeedsDirtyCheck ) {
			//It's dirty, just clear all and  update the format version.
			PlayerPrefs.DeleteAll();
			// Rewritten after the wipe so the next load does not clear again.
			PlayerPrefs.SetInt( ProfileFormatVer, m_ProfileFormatVer );
		}
	}
	#endregion
}

}
