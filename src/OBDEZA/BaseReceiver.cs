/*
 * Defines a receiver component whose typed OnSignal overloads take a payload and the sending
 * BaseSignaler; each base version only logs a warning with the sender's name.
 */
using UnityEngine;

namespace OBDEZA
{
	public class BaseReceiver : MonoBehaviour
	{	
		public BaseReceiver()
		{

		}

		/// <summary>
		/// Overridden by subclasses to handle a signal; this base version only warns that the
		/// signal was not handled.
		/// </summary>
		public virtual void OnSignal(BaseSignaler s)
		{
			Dbg.LogWarn("BaseReceiver.OnSignal: from {0}", s.name);
		}

		public virtual void OnSignal(bool v, BaseSignaler s)
		{
			Dbg.LogWarn("BaseReceiver.OnSignal: bool: {0}, from {1}", v, s.name);
		}
		
		public virtual void OnSignal(int v, BaseSignaler s)
		{
			Dbg.LogWarn("BaseReceiver.OnSignal: int: {0}, from {1}", v, s.name);
		}

		public virtual void OnSignal(float v, BaseSignaler s)
		{
			Dbg.LogWarn("BaseReceiver.OnSignal: float: {0}, from {1}", v, s.name);
		}

		public virtual void OnSignal(string v, BaseSignaler s)
		{
			Dbg.LogWarn("BaseReceiver.OnSignal: string: {0}, from {1}", v, s.name);
		}

		public virtual void OnSignal(object v, BaseSignaler s)
		{
			Dbg.LogWarn("BaseReceiver.OnSignal: object: {0}, from {1}", v, s.name);
		}
	}
}
