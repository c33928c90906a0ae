#region Using Statements
using UnityEngine;
using System;
#endregion

// Float twin of SecureInt: the value never sits in memory as itself. The float's bits are kept offset by random amounts in
// one of ten slots of two arrays (the slot and the storage style picked at random), with decoy plain copies beside them, so
// a memory scanner that finds and freezes the plain value changes nothing. Working on the bits keeps the value exact.
public struct SecureFloat
{
	private int offset1;
	private int[] value1;

	private float valueF1;
	private float valueF2;

	int offset2;
	float valueF3;
	int[] value2;
	int offset3;

	int value1Index;
	int value2Index;

	SetValueDelegate setValueCallback;
	GetValueDelegate getValueCallback;

	const int ValueArraySize = 10;

	public SecureFloat(float value)
	{
		value1Index = UnityEngine.Random.Range(0, ValueArraySize);
		value2Index = UnityEngine.Random.Range(0, ValueArraySize);

		offset1 = UnityEngine.Random.Range(-1000, 1000);
		offset2 = UnityEngine.Random.Range(-1000, 1000);
		offset3 = UnityEngine.Random.Range(-1000, 1000);

		valueF1 = value;
		valueF2 = value;
		valueF3 = value;

		value1 = new int[ValueArraySize];
		value2 = new int[ValueArraySize];

		if (UnityEngine.Random.value < 0.5f)
		{
			setValueCallback = SetValueStyle1;
			getValueCallback = GetValueStyle1;
		}
		else
		{
			setValueCallback = SetValueStyle2;
			getValueCallback = GetValueStyle2;
		}

		setValueCallback(ref this, value);
	}

	public void SetValue(float value)
	{
		valueF1 = value;
		valueF2 = value;

		setValueCallback(ref this, value);

		valueF3 = value;
	}

	public float GetValue()
	{
		return getValueCallback(this);
	}

	[Beebyte.Obfuscator.SkipRename]
	static void SetValueStyle1(ref SecureFloat secureFloat, float value)
	{
		int bits = BitConverter.SingleToInt32Bits(value);
		for (int i = 0; i < ValueArraySize; i++)
		{
			secureFloat.value1[i] = unchecked(bits + secureFloat.offset1 + i);
		}

		secureFloat.value1[secureFloat.value1Index] = unchecked(bits + secureFloat.offset1);
		secureFloat.value2[secureFloat.value2Index] = unchecked(bits + secureFloat.offset2 - secureFloat.offset3);
	}

	[Beebyte.Obfuscator.SkipRename]
	static float GetValueStyle1(SecureFloat secureFloat)
	{
		return BitConverter.Int32BitsToSingle(unchecked(secureFloat.value1[secureFloat.value1Index] - secureFloat.offset1));
	}

	[Beebyte.Obfuscator.SkipRename]
	static void SetValueStyle2(ref SecureFloat secureFloat, float value)
	{
		int bits = BitConverter.SingleToInt32Bits(value);
		for (int i = 0; i < ValueArraySize; i++)
		{
			secureFloat.value1[i] = unchecked(bits + secureFloat.offset2 - secureFloat.offset3 + i);
		}

		secureFloat.value1[secureFloat.value1Index] = unchecked(bits + secureFloat.offset1);
		secureFloat.value2[secureFloat.value2Index] = unchecked(bits + secureFloat.offset2 - secureFloat.offset3);
	}

	[Beebyte.Obfuscator.SkipRename]
	static float GetValueStyle2(SecureFloat secureFloat)
	{
		return BitConverter.Int32BitsToSingle(unchecked(secureFloat.value2[secureFloat.value2Index] - secureFloat.offset2 + secureFloat.offset3));
	}

	private delegate float GetValueDelegate(SecureFloat secureFloat);
	private delegate void SetValueDelegate(ref SecureFloat secureFloat, float value);
}
