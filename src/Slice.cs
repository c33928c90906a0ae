// The six planes bounding a weapon's swing volume (indices into the swing plane arrays).
public enum Slice
{
	back,
	front,
	right,
	left,
	up,
	down
}
