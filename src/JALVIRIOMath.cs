using UnityEngine;

// Small maths helpers: cached copies of the common vectors (no property call each use) and the point/segment distance the
// editor's picking and the voxel line tests use.
public static class JALVIRIOMath
{
	public static readonly Vector3 Vector3Zero = new Vector3(0f, 0f, 0f);
	public static readonly Vector3 Vector3One = new Vector3(1f, 1f, 1f);
	public static readonly Vector3 Vector3Up = new Vector3(0f, 1f, 0f);
	public static readonly Vector3 Vector3Down = new Vector3(0f, -1f, 0f);
	public static readonly Quaternion QuaternionIdentity = new Quaternion(0f, 0f, 0f, 1f);

	// Squared distance from the point (px, py, pz) to its projection on the line through a and b (abLenSqr is |b - a|^2,
	// given by the caller, who usually has it already). True when the projection falls within the segment a-b.
	public static bool DistancePointLineSqr(float px, float py, float pz, Vector3 a, Vector3 b, float abLenSqr, out float distSqr)
	{
		float apx = px - a.x;
		float apy = py - a.y;
		float apz = pz - a.z;

		if (abLenSqr <= 0f)
		{
			// The segment is a point: the distance is to that point.
			distSqr = (apx * apx) + (apy * apy) + (apz * apz);
			return true;
		}

		float abx = b.x - a.x;
		float aby = b.y - a.y;
		float abz = b.z - a.z;

		float t = ((apx * abx) + (apy * aby) + (apz * abz)) / abLenSqr;

		float dx = apx - abx * t;
		float dy = apy - aby * t;
		float dz = apz - abz * t;
		distSqr = (dx * dx) + (dy * dy) + (dz * dz);

		return t >= 0f && t <= 1f;
	}

	// "#RRGGBB" for rich text colour tags.
	public static string ColorToRGBHex(Color colour)
	{
		int r = Mathf.RoundToInt(Mathf.Clamp01(colour.r) * 255f);
		int g = Mathf.RoundToInt(Mathf.Clamp01(colour.g) * 255f);
		int b = Mathf.RoundToInt(Mathf.Clamp01(colour.b) * 255f);
		return "#" + r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
	}
}
