/*
 * Keeps an int only as offset copies: each instance picks random slots in two ten-element arrays,
 * three random offsets and one of two store-and-read method pairs, and GetValue undoes the offsets
 * of its slot. Both setters write both selected slots, so either reader recovers the value. The
 * valueF fields are written but never read by GetValue.
 */
#region Using Statements
using UnityEngine;
using System;
#endregion

public struct SecureInt {
	private int offset1 ;
	private int[] value1;

	private int valueF1;
	private int valueF2;

	int offset2;
	int valueF3;
	int[] value2;
	int offset3;
	
	int value1Index;
	int value2Index;
	
	SetValueDelegate setValueCallback;
	GetValueDelegate getValueCallback;
	
	const int ValueArraySize = 10;
	
	public SecureInt(int value) {
		value1Index = UnityEngine.Random.Range(0, ValueArraySize);
		value2Index = UnityEngine.Random.Range(0, ValueArraySize);
		
		offset1 = UnityEngine.Random.Range(-1000,1000);
		offset2 = UnityEngine.Random.Range(-1000,1000);
		offset3 = UnityEngine.Random.Range(-1000,1000);
		
		valueF1 = value;
		valueF2 = value;
		valueF3 = value;
		
		value1 = new int[ValueArraySize];
		value2 = new int[ValueArraySize];

		if (UnityEngine.Random.value < 0.5f) {
			setValueCallback = SetValueStyle1;
			getValueCallback = GetValueStyle1;
		} else {
			setValueCallback = SetValueStyle2;
			getValueCallback = GetValueStyle2;
		}
		
		// Every field is assigned first, since a struct constructor may pass ref this only once
		// fully assigned.
		setValueCallback(ref this, value);
	}
	
	public void SetValue(int value) {
		valueF1 = value;
		valueF2 = value;

		// Copies share the same arrays, so SetValue through one copy changes what GetValue returns
		// from all of them; a default SecureInt has null arrays and delegates and cannot be used.
		setValueCallback(ref this,value);
		
		valueF3 = value;
	}
	
	public int GetValue() {
		return getValueCallback(this);
	}

	public override string ToString() {
		return GetValue().ToString();
	}
	
	[Beebyte.Obfuscator.SkipRename]
	static void SetValueStyle1(ref SecureInt secureInt,int value) {	
		for (int i=0;i<ValueArraySize;i++) {
			secureInt.value1[i] = value + secureInt.offset1 + i;
		}
		
		secureInt.value1[secureInt.value1Index] = value + secureInt.offset1 ;
		secureInt.value2[secureInt.value2Index] = value + secureInt.offset2 - secureInt.offset3;
	}

	[Beebyte.Obfuscator.SkipRename]
	static int GetValueStyle1(SecureInt secureInt) {
		// Example: value 5, offset1 200 and index 3 store 205 in value1[3], and this returns 205 -
		// 200 = 5; in an unchecked context wrapping cancels out, so int.MaxValue round-trips too.
		return secureInt.value1[secureInt.value1Index] - secureInt.offset1;
	}
	
	[Beebyte.Obfuscator.SkipRename]
	static void SetValueStyle2(ref SecureInt secureInt,int value) {	
		for (int i=0;i<ValueArraySize;i++) {
			secureInt.value1[i] = value + secureInt.offset2 - secureInt.offset3 + i;
		}
		
		secureInt.value1[secureInt.value1Index] = value + secureInt.offset1 ;
		secureInt.value2[secureInt.value2Index] = value + secureInt.offset2 - secureInt.offset3;
	}
	
	[Beebyte.Obfuscator.SkipRename]
	static int GetValueStyle2(SecureInt secureInt) {
		return secureInt.value2[secureInt.value2Index] - secureInt.offset2 + secureInt.offset3;
	}
	
    public static SecureInt operator + (SecureInt f1, SecureInt f2) {
        return new SecureInt(f1.GetValue() + f2.GetValue());
    }

	private delegate int GetValueDelegate(SecureInt secureInt);
	private delegate void SetValueDelegate(ref SecureInt secureInt,int value);
}
