  /*
   * Takes a snapshot of the parts of a Rigidbody chosen by the flags and writes it back on Revert.
   * Position, rotation, velocity and angular velocity can each be kept or skipped.
   */
  using UnityEngine;

namespace OBDEZA {
public class RigidbodyData {
	private Rigidbody m_rb;

	public RigidbodyData(Rigidbody rb, SaveFlag sf = SaveFlag.ALL){
		m_rb = rb;
		m_saveFlag = sf;
	}

	public enum SaveFlag {
		/// <summary>
		/// Each value is its own bit, so flags combine with |. For example, Position | Velocity =
		/// 5.
		/// </summary>
		None = 0, Position = 1, Rotation = 2, Velocity = 4, AngleVelocity = 8, 
		ALL = Position | Rotation | Velocity | AngleVelocity
	};

	private SaveFlag m_saveFlag;

	public SaveFlag saveFlag {
		get{ return m_saveFlag; }
		set{ m_saveFlag = value; }
	}

	private Vector3 m_position;
	private Quaternion m_rotation;
	private Vector3 m_velocity;
	private Vector3 m_angularVelocity;

	/// <summary>
	/// Fields whose flags are off keep their old values, which are zero before the first Save.
	/// </summary>
	public void Save() {
		if ((m_saveFlag & SaveFlag.Position) != 0) m_position = m_rb.position;
		if ((m_saveFlag & SaveFlag.Rotation) != 0) m_rotation = m_rb.rotation;
		if ((m_saveFlag & SaveFlag.Velocity) != 0) m_velocity = m_rb.velocity;
		if ((m_saveFlag & SaveFlag.AngleVelocity) != 0) m_angularVelocity = m_rb.angularVelocity;
	}

	/// <summary>
	/// If a flag is turned on after the last Save, Revert writes that field's old or zero value.
	/// </summary>
	public void Revert() {
		if ((m_saveFlag & SaveFlag.Position) != 0) m_rb.position = m_position;
		if ((m_saveFlag & SaveFlag.Rotation) != 0) m_rb.rotation = m_rotation;
		if ((m_saveFlag & SaveFlag.Velocity) != 0) m_rb.velocity = m_velocity;
		if ((m_saveFlag & SaveFlag.AngleVelocity) != 0) m_rb.angularVelocity = m_angularVelocity;
	}
}
}
