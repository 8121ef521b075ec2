/*
 * Declares an empty component with no fields or signal handling.
 */
using UnityEngine;

namespace OBDEZA
{
	public class SR_Light : MonoBehaviour 
    {
	}
}   // namespace OBDEZA
