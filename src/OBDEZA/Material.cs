/*
 * MaterialComp tests a material against one held material, by reference, by exact name, or by name
 * allowing Unity's instance postfix. MaterialSwitcher records a renderer's shared materials in
 * SetTarget, swaps in one of its new materials in Switch, and restores the record in SwitchBack.
 * The order must be SetTarget, then Switch, then SwitchBack before the next SetTarget.
 */
using UnityEngine;
using System.Collections.Generic;

namespace OBDEZA {
public class MaterialComp {
	private const string POSTFIX = " (Instance)";	//instance 材质的后缀

	//The length of the postfix
	private static readonly int POSTFIX_LEN = POSTFIX.Length;

	//This is the result of the Material#material
	private Material m_ThisMat;
	public Material Mat {
		get {
			return m_ThisMat;
		}
		set {
			m_ThisMat = value;
		}
	}

	public enum Comp {
		//Direct comparison by reference
		Ref,	
		//Compare by material name, without considering instance and postfix
		Name_IgnoreInstance,
		//Strict comparison by material name
		Name
	}

	Comp m_CompCond;
	public Comp CompareCondition {
		get {
			return m_CompCond;
		}
		set {
			m_CompCond = value;
		}
	}

	public bool IsEqual( Material rhs ) {
		switch ( m_CompCond ) {
		case Comp.Ref:
			return m_ThisMat == rhs;
		case Comp.Name:
			return m_ThisMat.name == rhs.name;
		case Comp.Name_IgnoreInstance:
			string selfName = m_ThisMat.name;
			string compareeName = rhs.name;

			// For example, "Wood" (4) against "Wood (Instance)" (15): 4 + 11 = 15, so it matches.
			// Only rhs may carry the postfix. Names of equal length must match exactly, and any
			// other length fails.
			int len = selfName.Length;
			int compareeLen = compareeName.Length;
			if( len == compareeLen )
				return selfName == compareeName;
			else if( len + POSTFIX_LEN == compareeLen ) 
				return compareeName == selfName + POSTFIX;
			else
				return false;
		default:
			Dbg.LogErr( "MaterialComp.IsEqual: unexpected comp condition: {0}", m_CompCond );
			return false;
		}
	}
}

[System.Serializable]
public class MaterialSwitcher {
	public const int IDX_ORIGINAL = -1;
	public Material[] m_NewMaterials;
	Renderer m_CurRder;

	List<Material> m_OriMaterials = new List<Material>();	//Original material
	Material[] m_OriMaterialsArr;
	int m_curIdx = IDX_ORIGINAL;

	public int NewMatCnt {
		get {
			return m_NewMaterials.Length;
		}
	}

	public void SetTarget( Renderer rder ) {
		Dbg.Assert( m_OriMaterials.Count == 0, "MaterialSwitcher.SetTarget: non switch-back materials exist");

		m_CurRder = rder;
		m_OriMaterials.Clear ();
		// The original materials are taken from sharedMaterials, so recording them does not create
		// material instances.
		m_OriMaterials.AddRange( m_CurRder.sharedMaterials );
		m_OriMaterialsArr = m_OriMaterials.ToArray ();
	}
	
	public void Switch( int idx = 0 ) {
		// m_curIdx starts at -1 and goes back to -1 in SwitchBack, so the first Switch after
		// either always applies.
		if ( idx == m_curIdx )	//Already change to this
			return;

		Dbg.Assert( m_CurRder != null, "MaterialSwitcher.Switch: not set renderer yet");
		Dbg.Assert( m_NewMaterials.Length > 0, "MaterialSwitcher.Switch: new Materials not set");

		// Assigning Renderer.material replaces only the first material slot.
		m_CurRder.material = m_NewMaterials[idx];
		m_curIdx = idx;
	}
	
	
	public void SwitchBack( ) {
		Dbg.Assert( m_CurRder != null, "MaterialSwitcher.SwitchBack: not set renderer yet");
		Dbg.Assert( m_OriMaterials.Count != 0, "MaterialSwitcher.SwitchBack: not switched yet");
		
		// The record is emptied after restoring, so the next SwitchBack needs a new SetTarget
		// first, and the SetTarget assert expects it to be empty.
		m_CurRder.materials = m_OriMaterialsArr;
		m_OriMaterials.Clear ();
		m_OriMaterialsArr = null;
		m_curIdx = IDX_ORIGINAL;
	}

	public Material[] OriginalMatsArr {
		get {
			return m_OriMaterialsArr;
		}
	}
}
}
