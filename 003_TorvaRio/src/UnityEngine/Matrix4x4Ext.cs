/*
 * Extracts a rotation quaternion from the upper-left 3x3 of a matrix and expects that block to
 * hold pure rotation with no scale. The branch picks the largest of the trace and the diagonal
 * terms, so the divisor S stays well away from zero.
 */
namespace UnityEngine
{
public static class Matrix4x4Ext
{
	
	// Source: http://answers.unity3d.com/questions/402280/how-to-decompose-a-trs-matrix.html
	public static Quaternion GCGetRotation(this Matrix4x4 m)
	{
		float tr;
		float S;
		float qw;
		float qx;
		float qy;
		float qz;

		// Identity example: tr = 3, S = 4, qw = 1, qx = qy = qz = 0.
		tr = m.m00 + m.m11 + m.m22;

		// If the trace of the matrix is greater than zero, then
		// perform an "instant" calculation.
		if (tr > 0) 
		{
			S = Mathf.Sqrt(tr + 1.0f) * 2; // S=4*qw 
			qw = 0.25f * S;
			qx = (m.m21 - m.m12) / S;
			qy = (m.m02 - m.m20) / S; 
			qz = (m.m10 - m.m01) / S; 
		} 
		else if ((m.m00 > m.m11) && (m.m00 > m.m22))
		{
			S = Mathf.Sqrt(1.0f + m.m00 - m.m11 - m.m22) * 2; // S=4*qx 
			qw = (m.m21 - m.m12) / S;
			qx = 0.25f * S;
			qy = (m.m01 + m.m10) / S; 
			qz = (m.m02 + m.m20) / S; 
		} 
		else if (m.m11 > m.m22)
		{ 
			S = Mathf.Sqrt(1.0f + m.m11 - m.m00 - m.m22) * 2; // S=4*qy
			qw = (m.m02 - m.m20) / S;
			qx = (m.m01 + m.m10) / S; 
			qy = 0.25f * S;
			qz = (m.m12 + m.m21) / S; 
		} 
		else 
		{ 
			S = Mathf.Sqrt(1.0f + m.m22 - m.m00 - m.m11) * 2; // S=4*qz
			qw = (m.m10 - m.m01) / S;
			qx = (m.m02 + m.m20) / S;
			qy = (m.m12 + m.m21) / S;
			qz = 0.25f * S;
		}

		return new Quaternion( qx, qy, qz, qw );
	}

}
}
