/*
 * Marks an enum field so that a custom property drawer can handle it.
 */
using UnityEngine;

namespace OBDEZA
{
	public class EnumMaskAttribute : PropertyAttribute
	{
	}
}
