/*
 * Each LateUpdate, after movement for the frame is done, turns the object to share the camera's
 * up. It faces along the camera's forward in BACK mode, or against it in FACING mode.
 */
using UnityEngine;

namespace OBDEZA {
public class FacingCamera : MonoBehaviour {
	Transform m_Tr;
	public OpMode m_Mode = OpMode.BACK;

	public enum OpMode {
		FACING, BACK
	};

	// Use this for initialization
	void Start () {
		m_Tr = transform;
	}

	void LateUpdate() {
		Transform camTrans = Singleton<CamCtrl>.Instance.camTr;
		Vector3 faceDirection = m_Mode == OpMode.BACK ? camTrans.forward : -camTrans.forward;
		Vector3 up = camTrans.up;
		m_Tr.rotation=Quaternion.LookRotation( faceDirection, up );
	}
}
}
