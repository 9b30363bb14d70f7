// Stand-in for Unity.Mathematics (com.unity.mathematics): the quaternion value type, its identity and its conversion to UnityEngine.Quaternion.
using System;

#pragma warning disable CS8981 // lower-case type names, as the package spells them
namespace Unity.Mathematics
{
    /// <summary>
    /// Only fields and constructor here; the package's float4 also has operators and swizzles.
    /// </summary>
    [Serializable]
    public struct float4
    {
        public float x, y, z, w;
        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    [Serializable]
    public struct quaternion
    {
        public float4 value;
        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }

        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

        public static implicit operator UnityEngine.Quaternion(quaternion q) => new UnityEngine.Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);
    }
}
