/*
 * Declares four 3D anchor points that an implementer must supply.
 */
using Microsoft.Xna.Framework;

public interface IAnchorProvider
{
	Vector3 GetAnchorPoint1();
	Vector3 GetAnchorPoint2();
	Vector3 GetAnchorPoint3();
	Vector3 GetAnchorPoint4();
}
