using UnityEngine;

namespace LanlaLin
{
    public static class UnityExtensions
    {
        // "Disc(Clone)" becomes "Disc".
        public static void RemoveCloneFromName(this GameObject gameObject)
        {
            gameObject.name = gameObject.name.Replace("(Clone)", string.Empty);
        }

        public static Vector3 GetPosition(this Matrix4x4 matrix)
        {
            return new Vector3(matrix.m03, matrix.m13, matrix.m23);
        }

        // The rotation of a TRS matrix, from its forward and up axes (scale does not matter).
        public static Quaternion GetRotation(this Matrix4x4 matrix)
        {
            return Quaternion.LookRotation(matrix.GetColumn(2), matrix.GetColumn(1));
        }
    }
}
