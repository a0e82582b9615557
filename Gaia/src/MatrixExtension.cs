/*
 * Extension methods that split a translation-rotation-scale matrix. Translation comes from the
 * last column, per-axis scale from the column lengths, and rotation from the scale-normalised 3x3
 * block. Decompose just calls the three and always returns true.
 */
using UnityEngine;

public static class MatrixExtension
{
    public static bool Decompose(this Matrix4x4 matrix, out Vector3 translation, out Quaternion rotation, out Vector3 scale)
    {
        translation = GetPosition(matrix);
        rotation =  GetRotation(matrix);
        scale = GetScale(matrix);
        return true;
    }

    public static Vector3 GetPosition(this Matrix4x4 m)
    {
        var x = m[0, 3];
        var y = m[1, 3];
        var z = m[2, 3];
        return new Vector3(x, y, z);
    }

    public static Vector3 GetScale(this Matrix4x4 m)
    {
        var x = m.GetColumn(0).magnitude;
        var y = m.GetColumn(1).magnitude;
        var z = m.GetColumn(2).magnitude;
        return new Vector3(x, y, z);
    }

    public static Quaternion GetRotation(this Matrix4x4 m)
    {
        var scale = m.GetScale();

        // Dividing each column by its length leaves a pure rotation matrix.
        var m00 = m[0, 0] / scale.x;
        var m01 = m[0, 1] / scale.y;
        var m02 = m[0, 2] / scale.z;

        var m10 = m[1, 0] / scale.x;
        var m11 = m[1, 1] / scale.y;
        var m12 = m[1, 2] / scale.z;

        var m20 = m[2, 0] / scale.x;
        var m21 = m[2, 1] / scale.y;
        var m22 = m[2, 2] / scale.z;

        Quaternion q = new Quaternion();
        // Component magnitudes come from diagonal sums and signs from off-diagonal differences.
        // Example: the identity matrix gives w = 1 and x = y = z = 0.
        q.w = Mathf.Sqrt(Mathf.Max(0, 1 + m00 + m11 + m22)) / 2;
        q.x = Mathf.Sqrt(Mathf.Max(0, 1 + m00 - m11 - m22)) / 2;
        q.y = Mathf.Sqrt(Mathf.Max(0, 1 - m00 + m11 - m22)) / 2;
        q.z = Mathf.Sqrt(Mathf.Max(0, 1 - m00 - m11 + m22)) / 2;
        q.x *= Mathf.Sign(q.x * (m21 - m12));
        q.y *= Mathf.Sign(q.y * (m02 - m20));
        q.z *= Mathf.Sign(q.z * (m10 - m01));

        // Normalising removes the drift left by clamping and rounding.
        var norm = Mathf.Sqrt(q.w * q.w + q.x * q.x + q.y * q.y + q.z * q.z);
        q.w /= norm;
        q.x /= norm;
        q.y /= norm;
        q.z /= norm;

        return q;
    }
}
