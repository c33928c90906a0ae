using UnityEngine;

/// <summary>
/// Static class of hard-coded global constants and math helper functions
/// </summary>
public static class BlockMath
{

	public static Vector3 Vec3Right = new Vector3(1.0f, 0.0f, 0.0f);
	public static Vector3 Vec3Left = new Vector3(-1.0f, 0.0f, 0.0f);
	public static Vector3 Vec3Up = new Vector3(0.0f, 1.0f, 0.0f);
	public static Vector3 Vec3Down = new Vector3(0.0f, -1.0f, 0.0f);
	public static Vector3 Vec3Forward = new Vector3(0.0f, 0.0f, 1.0f);
	public static Vector3 Vec3Back = new Vector3(0.0f, 0.0f, -1.0f);
	public static Vector3 Vec3Zero = new Vector3(0.0f, 0.0f, 0.0f);
	public static Vector3 Vec3One = new Vector3(1.0f, 1.0f, 1.0f);

	public static Vector4 Vec4Zero = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);

	/// <summary>
	/// This is the smallest positive denormal float, not a comparison tolerance. Any nonzero
	/// difference between ordinary values exceeds it.
	/// </summary>
	public const float Epsilon = 1e-45f;

	public const float ByteRangeToFloat = 255.0f;
	public const float FloatToByteRange = 1.0f / ByteRangeToFloat;

	public const int AndToZoneSpaceXZ = 255 * 256;
	public const int AndToZoneSpaceY = 256 * 256 - 64;


	private const float RGBAToFloatZConst = 1.0f / (ByteRangeToFloat * ByteRangeToFloat);
	private const float RGBAToFloatWConst = 1.0f / 160581375.0f;

	/// <summary>Returns the terminal velocity of an object given it's mass and shape.</summary>
	/// <param name="objectMass">The mass of the object in kilograms.</param>
	/// <param name="dragCoefficient">The K Factor of the object.</param>
	/// <param name="projectedArea">The projected area of the cross-sectional shape of the object in square meters.</param>
	/// <returns>The <b>terminal velocity</b> in meters/second.</returns>
	public static float CalculateTerminalVelocity(float objectMass, float dragCoefficient, float projectedArea)
	{
		// Uses sqrt(2mg / (rho A Cd)) with g = 9.81 and air density 1.18. For m = 1, A = 1 and Cd
		// = 1 this gives sqrt(19.62 / 1.18), about 4.08 m/s. A zero area or coefficient divides by
		// zero.
		var uv = 2 * objectMass * 9.81f / (1.18f * projectedArea * dragCoefficient);
		return Mathf.Sqrt(uv);
	}

	public static Vector4 FaceTangentForward = new Vector4(-1f, 0f, 0f, -1f);
	public static Vector4 FaceTangentBack = new Vector4(1f, 0f, 0f, -1f);
	public static Vector4 FaceTangentUp = new Vector4(-1f, 0f, 0f, -1f);
	public static Vector4 FaceTangentDown = new Vector4(-1f, 0f, 0f, -1f);
	public static Vector4 FaceTangentRight = new Vector4(0f, 0f, 1f, -1f);
	public static Vector4 FaceTangentLeft = new Vector4(0f, 0f, -1f, -1f);

	/// <summary>
	/// Packs v into four fractions, each the fractional part of v times a growing scale. v is
	/// expected in [0, 1), since 1 encodes the same as 0.
	/// </summary>
	public static Vector4 FloatToRGBA(float v)
	{
		Vector4 enc = new Vector4(1.0f, ByteRangeToFloat, ByteRangeToFloat * ByteRangeToFloat, 160581375.0f);
		enc *= v;
		enc.x = enc.x - Mathf.Floor(enc.x);
		enc.y = enc.y - Mathf.Floor(enc.y);
		enc.z = enc.z - Mathf.Floor(enc.z);
		enc.w = enc.w - Mathf.Floor(enc.w);
		// Removes from each channel the share the next channel carries, so decoding does not count
		// it twice.
		enc.x -= enc.y * FloatToByteRange;
		enc.y -= enc.z * FloatToByteRange;
		enc.z -= enc.w * FloatToByteRange;
		enc.w -= enc.w * FloatToByteRange;
		return enc;
	}

	public static float RGBAToFloat(Vector4 enc)
	{
		Vector4 dec = new Vector4(1.0f, FloatToByteRange, RGBAToFloatZConst, RGBAToFloatWConst);
		// The Vector3 casts drop w, so only x, y and z are summed.
		return Vector3.Dot((Vector3)enc, (Vector3)dec);
	}

	/// <summary>
	/// Floors toward negative infinity, so -0.5 becomes -1.
	/// </summary>
	public static Vector3 FloorVector3(Vector3 vec)
	{
		vec.x = Mathf.Floor(vec.x);
		vec.y = Mathf.Floor(vec.y);
		vec.z = Mathf.Floor(vec.z);
		return vec;
	}
}
