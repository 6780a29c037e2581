// Stand-in for Sylano.Math3D, the maker's maths library that the host hands the module. Real maths,
// with only the members the module calls: column vectors, so A * B applies B first; translation in
// the 4th column; angles in radians.
using System;

namespace Sylano.Math3D
{
    public struct Vector2
    {
        public float X { get; set; }
        public float Y { get; set; }

        public Vector2(float x, float y) { X = x; Y = y; }

        public static Vector2 Zero => new Vector2(0, 0);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
    }

    public struct Vector3
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 Zero => new Vector3(0, 0, 0);
        public static Vector3 One => new Vector3(1, 1, 1);
        public static Vector3 XAxis => new Vector3(1, 0, 0);
        public static Vector3 YAxis => new Vector3(0, 1, 0);
        public static Vector3 ZAxis => new Vector3(0, 0, 1);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.X * f, a.Y * f, a.Z * f);
        public static Vector3 operator *(float f, Vector3 a) => a * f;
        public static Vector3 operator /(Vector3 a, float f) => new Vector3(a.X / f, a.Y / f, a.Z / f);

        internal float Dot(Vector3 b) => X * b.X + Y * b.Y + Z * b.Z;
        internal Vector3 Cross(Vector3 b) => new Vector3(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);
        internal float Length => (float)Math.Sqrt(Dot(this));
        internal Vector3 Normalized => this / Length;

        /// <summary>Angle between the two vectors, in radians.</summary>
        public float Angle(Vector3 other)
        {
            double cos = Dot(other) / (Length * other.Length);
            return (float)Math.Acos(Math.Max(-1, Math.Min(1, cos)));
        }

        public override string ToString() => $"({X:0.###}, {Y:0.###}, {Z:0.###})";
    }

    public struct Vector4
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public float W { get; set; }

        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
    }

    public class Matrix4
    {
        /// <summary>Row, column.</summary>
        internal readonly float[,] M = new float[4, 4];

        public static Matrix4 Identity
        {
            get
            {
                var result = new Matrix4();
                for (int i = 0; i < 4; i++)
                    result.M[i, i] = 1;
                return result;
            }
        }

        internal Vector3 Column(int c) => new Vector3(M[0, c], M[1, c], M[2, c]);

        public static Matrix4 InitTranslation(Vector3 t)
        {
            var result = Identity;
            result.M[0, 3] = t.X;
            result.M[1, 3] = t.Y;
            result.M[2, 3] = t.Z;
            return result;
        }

        /// <summary>Rotation of the unit quaternion (x, y, z, w).</summary>
        public static Matrix4 InitQuaternion(Vector4 q)
        {
            float x = q.X, y = q.Y, z = q.Z, w = q.W;
            return FromRows(1 - 2 * (y * y + z * z), 2 * (x * y - z * w), 2 * (x * z + y * w), 0,
                            2 * (x * y + z * w), 1 - 2 * (x * x + z * z), 2 * (y * z - x * w), 0,
                            2 * (x * z - y * w), 2 * (y * z + x * w), 1 - 2 * (x * x + y * y), 0,
                            0, 0, 0, 1);
        }

        public static Matrix4 InitRotationX(float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            return FromRows(1, 0, 0, 0, 0, c, -s, 0, 0, s, c, 0, 0, 0, 0, 1);
        }

        public static Matrix4 InitRotationY(float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            return FromRows(c, 0, s, 0, 0, 1, 0, 0, -s, 0, c, 0, 0, 0, 0, 1);
        }

        /// <summary>The projection of glOrtho.</summary>
        public static Matrix4 InitOpenGLOrthographicProjection(float left, float right, float bottom, float top, float near, float far)
        {
            return FromRows(2 / (right - left), 0, 0, -(right + left) / (right - left),
                            0, 2 / (top - bottom), 0, -(top + bottom) / (top - bottom),
                            0, 0, -2 / (far - near), -(far + near) / (far - near),
                            0, 0, 0, 1);
        }

        public static Matrix4 operator *(Matrix4 a, Matrix4 b)
        {
            var result = new Matrix4();
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    for (int k = 0; k < 4; k++)
                        result.M[r, c] += a.M[r, k] * b.M[k, c];
            return result;
        }

        public Matrix4 WithoutTranslation
        {
            get
            {
                var result = Copy();
                for (int r = 0; r < 3; r++)
                    result.M[r, 3] = 0;
                return result;
            }
        }

        /// <summary>Gauss-Jordan inverse with partial pivoting.</summary>
        public Matrix4 Inversed
        {
            get
            {
                var a = Copy();
                var result = Identity;
                for (int c = 0; c < 4; c++)
                {
                    int pivot = c;
                    for (int r = c + 1; r < 4; r++)
                        if (Math.Abs(a.M[r, c]) > Math.Abs(a.M[pivot, c]))
                            pivot = r;
                    a.SwapRows(c, pivot);
                    result.SwapRows(c, pivot);
                    float p = a.M[c, c];
                    for (int k = 0; k < 4; k++)
                    {
                        a.M[c, k] /= p;
                        result.M[c, k] /= p;
                    }
                    for (int r = 0; r < 4; r++)
                    {
                        if (r == c)
                            continue;
                        float f = a.M[r, c];
                        for (int k = 0; k < 4; k++)
                        {
                            a.M[r, k] -= f * a.M[c, k];
                            result.M[r, k] -= f * result.M[c, k];
                        }
                    }
                }
                return result;
            }
        }

        private void SwapRows(int a, int b)
        {
            for (int k = 0; k < 4; k++)
            {
                float t = M[a, k];
                M[a, k] = M[b, k];
                M[b, k] = t;
            }
        }

        private Matrix4 Copy()
        {
            var result = new Matrix4();
            Array.Copy(M, result.M, 16);
            return result;
        }

        private static Matrix4 FromRows(params float[] values)
        {
            var result = new Matrix4();
            for (int i = 0; i < 16; i++)
                result.M[i / 4, i % 4] = values[i];
            return result;
        }
    }

    public class Basis3
    {
        public Vector3 U { get; set; }
        public Vector3 V { get; set; }
        public Vector3 W { get; set; }
        public Vector3 O { get; set; }

        public Basis3(Vector3 u, Vector3 v, Vector3 w, Vector3 o) { U = u; V = v; W = w; O = o; }

        /// <summary>The first three columns are U, V and W, the fourth is O.</summary>
        public Basis3(Matrix4 m) : this(m.Column(0), m.Column(1), m.Column(2), m.Column(3)) { }

        public static Basis3 World => new Basis3(Vector3.XAxis, Vector3.YAxis, Vector3.ZAxis, Vector3.Zero);
    }

    public class Plane
    {
        private readonly Vector3 _normal;
        private readonly Vector3 _point;

        public Plane(Vector3 normal, Vector3 point)
        {
            _normal = normal.Normalized;
            _point = point;
        }

        /// <summary>Signed distance along the unit normal.</summary>
        public float DistanceTo(Vector3 p) => _normal.Dot(p - _point);
    }

    public static class MathHelper
    {
        public static float RadianToDegree(float radian) => (float)(radian * 180 / Math.PI);
    }
}

namespace Sylano.Math3D.Stereo
{
    /// <summary>
    /// A wall in the shuttle: U along its width, V along its height, W = U x V towards the viewer,
    /// O at its bottom-left corner.
    /// </summary>
    public class WindowInShuttle
    {
        public Basis3 Basis { get; private set; } = Basis3.World;

        public void Init(Vector3 bottomLeftCorner, Vector3 widthVector, Vector3 heightVector)
        {
            Vector3 u = widthVector.Normalized, v = heightVector.Normalized;
            Basis = new Basis3(u, v, u.Cross(v), bottomLeftCorner);
        }
    }
}
