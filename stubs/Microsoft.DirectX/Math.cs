// Stand-in for Managed DirectX 9 (Microsoft.DirectX): the vector and matrix math that the game
// calls, handed on to System.Numerics.
using N = System.Numerics;

namespace Microsoft.DirectX
{
    public struct Vector2
    {
        public float X, Y;

        public Vector2(float x, float y) { X = x; Y = y; }
    }

    public struct Vector4
    {
        public float X, Y, Z, W;

        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
    }

    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        internal N.Vector3 Num { get { return new N.Vector3(X, Y, Z); } }

        static Vector3 From(N.Vector3 v) { return new Vector3(v.X, v.Y, v.Z); }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return From(a.Num + b.Num); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return From(a.Num - b.Num); }
        public static Vector3 operator *(Vector3 v, float f) { return From(v.Num * f); }
        public static Vector3 operator *(float f, Vector3 v) { return From(f * v.Num); }
        public static bool operator ==(Vector3 a, Vector3 b) { return a.Num == b.Num; }
        public static bool operator !=(Vector3 a, Vector3 b) { return a.Num != b.Num; }
        public override bool Equals(object o) { return o is Vector3 && (Vector3)o == this; }
        public override int GetHashCode() { return Num.GetHashCode(); }

        public float Length() { return Num.Length(); }

        /// <summary>Makes the vector unit length in place; the zero vector stays zero.</summary>
        public void Normalize()
        {
            float length = Length();
            if (length != 0) this = From(Num / length);
        }

        /// <summary>Transforms the point in place by m, with the perspective divide.</summary>
        public void TransformCoordinate(Matrix m)
        {
            N.Vector4 v = N.Vector4.Transform(new N.Vector4(Num, 1), m.m);
            this = new Vector3(v.X / v.W, v.Y / v.W, v.Z / v.W);
        }
    }

    /// <summary>Row-vector matrices: a * b applies a first, then b.</summary>
    public struct Matrix
    {
        internal N.Matrix4x4 m;

        Matrix(N.Matrix4x4 m) { this.m = m; }

        public static Matrix Identity { get { return new Matrix(N.Matrix4x4.Identity); } }

        public static Matrix RotationX(float angle) { return new Matrix(N.Matrix4x4.CreateRotationX(angle)); }
        public static Matrix RotationY(float angle) { return new Matrix(N.Matrix4x4.CreateRotationY(angle)); }
        public static Matrix RotationZ(float angle) { return new Matrix(N.Matrix4x4.CreateRotationZ(angle)); }

        public static Matrix Translation(Vector3 v) { return new Matrix(N.Matrix4x4.CreateTranslation(v.X, v.Y, v.Z)); }

        public static Matrix LookAtRH(Vector3 eye, Vector3 at, Vector3 up)
        {
            return new Matrix(N.Matrix4x4.CreateLookAt(eye.Num, at.Num, up.Num));
        }

        public static Matrix PerspectiveFovRH(float fov, float aspect, float znear, float zfar)
        {
            return new Matrix(N.Matrix4x4.CreatePerspectiveFieldOfView(fov, aspect, znear, zfar));
        }

        public static Matrix operator *(Matrix a, Matrix b) { return new Matrix(a.m * b.m); }
    }
}
