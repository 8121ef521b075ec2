using UnityEngine;
using System.Collections.Generic;

namespace OBDEZA {
/// <summary>
/// Snapshots every transform under a root, keyed by its path from that root, and reapplies them.
/// </summary>
public class TrDataBak {
	private Dictionary< string, XformData > m_trs = new Dictionary< string, XformData >();

	public void Clear () {
		m_trs.Clear();
	}

	public void Backup( Transform rootTr ) {
		ExtMethods.TransformExt.TrRecurEnumerator iter = ExtMethods.TransformExt.GetRecurEnumerator( rootTr );
		
		while( iter.MoveNext() ) {
			Transform curTr = iter.Current;
			string curTrPathName = Misc.GetTransformPath( rootTr, curTr );
			
			XformData data = new XformData();
			data.CopyFrom( curTr );
			// Siblings of one name share a path; only the one Find returns on Recover is kept.
			// Add throws on a path already stored, so Clear before backing up again.
			if( rootTr.Find( curTrPathName ) == curTr )
				m_trs.Add( curTrPathName, data );
		}
	}

	public void Recover( Transform rootTr ) {
		Dictionary<string, XformData>.Enumerator dictIter = m_trs.GetEnumerator();
		while( dictIter.MoveNext() ) {
			string trPath = dictIter.Current.Key;
			XformData data = dictIter.Current.Value;
			
			// Transforms are found again by path, so renamed or moved children are not matched.
			Transform tr = rootTr.Find( trPath );
			data.Apply( tr );
		}
	}

}
}
