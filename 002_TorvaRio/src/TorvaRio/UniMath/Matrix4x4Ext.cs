/*
 * Extracts a quaternion from the upper-left 3x3 entries of a matrix, reading them as a pure
 * rotation.
 */
using TorvaRio.Math;

namespace TorvaRio.UniMath
{
	public static class Matrix4x4Ext
	{

		public static Quaternion GCGetRotation(this Matrix4x4 m)
		{
			var tr = m.m00 + m.m11 + m.m22;
			float w, x, y, z;
			// Branches on the largest of the trace and the diagonal entries so S stays well above
			// zero; the identity matrix gives tr 3, S 4, w 1, x = y = z = 0.
			if (tr > 0)
			{
				var S = Mathf.Sqrt(tr + 1f) * 2.0f;
				w = 0.25f * S;
				x = (m.m21 - m.m12) / S;
				y = (m.m02 - m.m20) / S;
				z = (m.m10 - m.m01) / S;
			}
			else if (m.m00 > m.m11 && m.m00 > m.m22)
			{
				var S = Mathf.Sqrt(1f + m.m00 - m.m11 - m.m22) * 2f;
				w = (m.m21 - m.m12) / S;
				x = 0.25f * S;
				y = (m.m01 + m.m10) / S;
				z = (m.m02 + m.m20) / S;
			}
			else if (m.m11 > m.m22)
			{
				var S = Mathf.Sqrt(1f + m.m11 - m.m00 - m.m22) * 2f;
				w = (m.m02 - m.m20) / S;
				x = (m.m01 + m.m10) / S;
				y = 0.25f * S;
				z = (m.m12 + m.m21) / S;
			}
			else
			{
				var S = Mathf.Sqrt(1f + m.m22 - m.m00 - m.m11) * 2f;
				w = (m.m10 - m.m01) / S;
				x = (m.m02 + m.m20) / S;
				y = (m.m12 + m.m21) / S;
				z = 0.25f * S;
			}

			return new Quaternion(x, y, z, w);
		}

	}

}
