// Stand-in for the community BitMask property attribute: marks an enum field to be edited as a set of flags in the
// inspector; it only keeps the enum type.
using System;
using UnityEngine;

public class BitMaskAttribute : PropertyAttribute
{
	public Type propType;

	public BitMaskAttribute(Type aType)
	{
		propType = aType;
	}
}
