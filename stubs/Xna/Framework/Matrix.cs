// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Matrix (headless; written from the game's calls).
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// A 4x4 matrix for row vectors (v * M), right-handed; the translation is in row 4. Fields so callers
    /// can pass them by ref.
    /// </summary>
    public struct Matrix
    {
        /// <summary>Row 1.</summary>
        public float M11, M12, M13, M14;
        /// <summary>Row 2.</summary>
        public float M21, M22, M23, M24;
        /// <summary>Row 3.</summary>
        public float M31, M32, M33, M34;
        /// <summary>Row 4 (translation in M41..M43).</summary>
        public float M41, M42, M43, M44;

        /// <summary>The identity matrix.</summary>
        public static Matrix Identity
        {
            get
            {
                Matrix m = new Matrix();
                m.M11 = m.M22 = m.M33 = m.M44 = 1f;
                return m;
            }
        }

        /// <summary>Row 4: M41, M42, M43.</summary>
        public Vector3 Translation
        {
            get { return new Vector3(M41, M42, M43); }
            set { M41 = value.X; M42 = value.Y; M43 = value.Z; }
        }

        /// <summary>Row 1.</summary>
        public Vector3 Right
        {
            get { return new Vector3(M11, M12, M13); }
            set { M11 = value.X; M12 = value.Y; M13 = value.Z; }
        }

        /// <summary>Minus row 1.</summary>
        public Vector3 Left
        {
            get { return new Vector3(-M11, -M12, -M13); }
            set { M11 = -value.X; M12 = -value.Y; M13 = -value.Z; }
        }

        /// <summary>Row 2.</summary>
        public Vector3 Up
        {
            get { return new Vector3(M21, M22, M23); }
            set { M21 = value.X; M22 = value.Y; M23 = value.Z; }
        }

        /// <summary>Minus row 3 (forward is -Z).</summary>
        public Vector3 Forward
        {
            get { return new Vector3(-M31, -M32, -M33); }
            set { M31 = -value.X; M32 = -value.Y; M33 = -value.Z; }
        }

        /// <summary>A translation by position.</summary>
        public static Matrix CreateTranslation(Vector3 position)
        {
            Matrix m = Identity;
            m.Translation = position;
            return m;
        }

        /// <summary>A uniform scale.</summary>
        public static Matrix CreateScale(float scale)
        {
            return CreateScale(scale, scale, scale);
        }

        /// <summary>A scale per axis.</summary>
        public static Matrix CreateScale(Vector3 scales)
        {
            return CreateScale(scales.X, scales.Y, scales.Z);
        }

        /// <summary>A scale per axis.</summary>
        public static Matrix CreateScale(float x, float y, float z)
        {
            Matrix m = new Matrix();
            m.M11 = x;
            m.M22 = y;
            m.M33 = z;
            m.M44 = 1f;
            return m;
        }

        /// <summary>A rotation about +Y, counter-clockwise looking down the axis (X turns towards -Z).</summary>
        public static Matrix CreateRotationY(float radians)
        {
            Matrix m;
            CreateRotationY(radians, out m);
            return m;
        }

        /// <summary>A rotation about +Y, counter-clockwise looking down the axis (X turns towards -Z).</summary>
        public static void CreateRotationY(float radians, out Matrix result)
        {
            float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
            result = Identity;
            result.M11 = c;
            result.M13 = -s;
            result.M31 = s;
            result.M33 = c;
        }

        /// <summary>A rotation about +Z (X turns towards Y).</summary>
        public static Matrix CreateRotationZ(float radians)
        {
            float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
            Matrix m = Identity;
            m.M11 = c;
            m.M12 = s;
            m.M21 = -s;
            m.M22 = c;
            return m;
        }

        /// <summary>A rotation by angle about a unit axis (right-handed).</summary>
        public static Matrix CreateFromAxisAngle(Vector3 axis, float angle)
        {
            Matrix m;
            CreateFromAxisAngle(ref axis, angle, out m);
            return m;
        }

        /// <summary>A rotation by angle about a unit axis (right-handed).</summary>
        public static void CreateFromAxisAngle(ref Vector3 axis, float angle, out Matrix result)
        {
            float x = axis.X, y = axis.Y, z = axis.Z;
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle), t = 1f - c;
            result = Identity;
            result.M11 = c + x * x * t;
            result.M12 = x * y * t + z * s;
            result.M13 = x * z * t - y * s;
            result.M21 = x * y * t - z * s;
            result.M22 = c + y * y * t;
            result.M23 = y * z * t + x * s;
            result.M31 = x * z * t + y * s;
            result.M32 = y * z * t - x * s;
            result.M33 = c + z * z * t;
        }

        /// <summary>The rotation of a unit quaternion.</summary>
        public static Matrix CreateFromQuaternion(Quaternion q)
        {
            Matrix m;
            CreateFromQuaternion(ref q, out m);
            return m;
        }

        /// <summary>The rotation of a unit quaternion.</summary>
        public static void CreateFromQuaternion(ref Quaternion q, out Matrix result)
        {
            float x = q.X, y = q.Y, z = q.Z, w = q.W;
            result = Identity;
            result.M11 = 1f - 2f * (y * y + z * z);
            result.M12 = 2f * (x * y + z * w);
            result.M13 = 2f * (x * z - y * w);
            result.M21 = 2f * (x * y - z * w);
            result.M22 = 1f - 2f * (x * x + z * z);
            result.M23 = 2f * (y * z + x * w);
            result.M31 = 2f * (x * z + y * w);
            result.M32 = 2f * (y * z - x * w);
            result.M33 = 1f - 2f * (x * x + y * y);
        }

        /// <summary>A view matrix: the camera at position looks at target; the view looks down -Z.</summary>
        public static Matrix CreateLookAt(Vector3 position, Vector3 target, Vector3 up)
        {
            Vector3 z = Vector3.Normalize(position - target);
            Vector3 x = Vector3.Normalize(Vector3.Cross(up, z));
            Vector3 y = Vector3.Cross(z, x);
            Matrix m = Identity;
            m.M11 = x.X; m.M12 = y.X; m.M13 = z.X;
            m.M21 = x.Y; m.M22 = y.Y; m.M23 = z.Y;
            m.M31 = x.Z; m.M32 = y.Z; m.M33 = z.Z;
            m.M41 = -Vector3.Dot(x, position);
            m.M42 = -Vector3.Dot(y, position);
            m.M43 = -Vector3.Dot(z, position);
            return m;
        }

        /// <summary>A perspective projection; view depth -near..-far maps to 0..1 after the w divide.</summary>
        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            Matrix m;
            CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance, out m);
            return m;
        }

        /// <summary>A perspective projection; view depth -near..-far maps to 0..1 after the w divide.</summary>
        public static void CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance, out Matrix result)
        {
            float yScale = 1f / (float)Math.Tan(fieldOfView * 0.5f);
            float depth = nearPlaneDistance - farPlaneDistance;
            result = new Matrix();
            result.M11 = yScale / aspectRatio;
            result.M22 = yScale;
            result.M33 = farPlaneDistance / depth;
            result.M34 = -1f;
            result.M43 = nearPlaneDistance * farPlaneDistance / depth;
        }

        /// <summary>An orthographic projection of the box left..right, bottom..top, depth -near..-far to 0..1.</summary>
        public static Matrix CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNearPlane, float zFarPlane)
        {
            Matrix m = Identity;
            m.M11 = 2f / (right - left);
            m.M22 = 2f / (top - bottom);
            m.M33 = 1f / (zNearPlane - zFarPlane);
            m.M41 = (left + right) / (left - right);
            m.M42 = (top + bottom) / (bottom - top);
            m.M43 = zNearPlane / (zNearPlane - zFarPlane);
            return m;
        }

        /// <summary>The transpose.</summary>
        public static Matrix Transpose(Matrix m)
        {
            Matrix t;
            t.M11 = m.M11; t.M12 = m.M21; t.M13 = m.M31; t.M14 = m.M41;
            t.M21 = m.M12; t.M22 = m.M22; t.M23 = m.M32; t.M24 = m.M42;
            t.M31 = m.M13; t.M32 = m.M23; t.M33 = m.M33; t.M34 = m.M43;
            t.M41 = m.M14; t.M42 = m.M24; t.M43 = m.M34; t.M44 = m.M44;
            return t;
        }

        /// <summary>The inverse (a singular matrix gives infinities or NaN).</summary>
        public static Matrix Invert(Matrix m)
        {
            Matrix r;
            Invert(ref m, out r);
            return r;
        }

        /// <summary>The inverse (a singular matrix gives infinities or NaN); result may alias m.</summary>
        public static void Invert(ref Matrix m, out Matrix result)
        {
            // 2x2 minors of rows 1-2 (s) and rows 3-4 (c) give every cofactor.
            Matrix a = m;
            float s0 = a.M11 * a.M22 - a.M21 * a.M12, s1 = a.M11 * a.M23 - a.M21 * a.M13;
            float s2 = a.M11 * a.M24 - a.M21 * a.M14, s3 = a.M12 * a.M23 - a.M22 * a.M13;
            float s4 = a.M12 * a.M24 - a.M22 * a.M14, s5 = a.M13 * a.M24 - a.M23 * a.M14;
            float c5 = a.M33 * a.M44 - a.M43 * a.M34, c4 = a.M32 * a.M44 - a.M42 * a.M34;
            float c3 = a.M32 * a.M43 - a.M42 * a.M33, c2 = a.M31 * a.M44 - a.M41 * a.M34;
            float c1 = a.M31 * a.M43 - a.M41 * a.M33, c0 = a.M31 * a.M42 - a.M41 * a.M32;
            float inv = 1f / (s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0);
            result.M11 = (a.M22 * c5 - a.M23 * c4 + a.M24 * c3) * inv;
            result.M12 = (-a.M12 * c5 + a.M13 * c4 - a.M14 * c3) * inv;
            result.M13 = (a.M42 * s5 - a.M43 * s4 + a.M44 * s3) * inv;
            result.M14 = (-a.M32 * s5 + a.M33 * s4 - a.M34 * s3) * inv;
            result.M21 = (-a.M21 * c5 + a.M23 * c2 - a.M24 * c1) * inv;
            result.M22 = (a.M11 * c5 - a.M13 * c2 + a.M14 * c1) * inv;
            result.M23 = (-a.M41 * s5 + a.M43 * s2 - a.M44 * s1) * inv;
            result.M24 = (a.M31 * s5 - a.M33 * s2 + a.M34 * s1) * inv;
            result.M31 = (a.M21 * c4 - a.M22 * c2 + a.M24 * c0) * inv;
            result.M32 = (-a.M11 * c4 + a.M12 * c2 - a.M14 * c0) * inv;
            result.M33 = (a.M41 * s4 - a.M42 * s2 + a.M44 * s0) * inv;
            result.M34 = (-a.M31 * s4 + a.M32 * s2 - a.M34 * s0) * inv;
            result.M41 = (-a.M21 * c3 + a.M22 * c1 - a.M23 * c0) * inv;
            result.M42 = (a.M11 * c3 - a.M12 * c1 + a.M13 * c0) * inv;
            result.M43 = (-a.M41 * s3 + a.M42 * s1 - a.M43 * s0) * inv;
            result.M44 = (a.M31 * s3 - a.M32 * s1 + a.M33 * s0) * inv;
        }

        /// <summary>The product a * b (a applied first).</summary>
        public static Matrix Multiply(Matrix a, Matrix b)
        {
            Matrix r;
            Multiply(ref a, ref b, out r);
            return r;
        }

        /// <summary>Every element times s.</summary>
        public static Matrix Multiply(Matrix m, float s)
        {
            m.M11 *= s; m.M12 *= s; m.M13 *= s; m.M14 *= s;
            m.M21 *= s; m.M22 *= s; m.M23 *= s; m.M24 *= s;
            m.M31 *= s; m.M32 *= s; m.M33 *= s; m.M34 *= s;
            m.M41 *= s; m.M42 *= s; m.M43 *= s; m.M44 *= s;
            return m;
        }

        /// <summary>The product a * b (a applied first); result may alias an input.</summary>
        public static void Multiply(ref Matrix a, ref Matrix b, out Matrix result)
        {
            Matrix x = a, y = b;
            result.M11 = x.M11 * y.M11 + x.M12 * y.M21 + x.M13 * y.M31 + x.M14 * y.M41;
            result.M12 = x.M11 * y.M12 + x.M12 * y.M22 + x.M13 * y.M32 + x.M14 * y.M42;
            result.M13 = x.M11 * y.M13 + x.M12 * y.M23 + x.M13 * y.M33 + x.M14 * y.M43;
            result.M14 = x.M11 * y.M14 + x.M12 * y.M24 + x.M13 * y.M34 + x.M14 * y.M44;
            result.M21 = x.M21 * y.M11 + x.M22 * y.M21 + x.M23 * y.M31 + x.M24 * y.M41;
            result.M22 = x.M21 * y.M12 + x.M22 * y.M22 + x.M23 * y.M32 + x.M24 * y.M42;
            result.M23 = x.M21 * y.M13 + x.M22 * y.M23 + x.M23 * y.M33 + x.M24 * y.M43;
            result.M24 = x.M21 * y.M14 + x.M22 * y.M24 + x.M23 * y.M34 + x.M24 * y.M44;
            result.M31 = x.M31 * y.M11 + x.M32 * y.M21 + x.M33 * y.M31 + x.M34 * y.M41;
            result.M32 = x.M31 * y.M12 + x.M32 * y.M22 + x.M33 * y.M32 + x.M34 * y.M42;
            result.M33 = x.M31 * y.M13 + x.M32 * y.M23 + x.M33 * y.M33 + x.M34 * y.M43;
            result.M34 = x.M31 * y.M14 + x.M32 * y.M24 + x.M33 * y.M34 + x.M34 * y.M44;
            result.M41 = x.M41 * y.M11 + x.M42 * y.M21 + x.M43 * y.M31 + x.M44 * y.M41;
            result.M42 = x.M41 * y.M12 + x.M42 * y.M22 + x.M43 * y.M32 + x.M44 * y.M42;
            result.M43 = x.M41 * y.M13 + x.M42 * y.M23 + x.M43 * y.M33 + x.M44 * y.M43;
            result.M44 = x.M41 * y.M14 + x.M42 * y.M24 + x.M43 * y.M34 + x.M44 * y.M44;
        }

        /// <summary>The product a * b (a applied first).</summary>
        public static Matrix operator *(Matrix a, Matrix b)
        {
            Matrix r;
            Multiply(ref a, ref b, out r);
            return r;
        }

        /// <summary>Every element times s.</summary>
        public static Matrix operator *(Matrix m, float s)
        {
            return Multiply(m, s);
        }

        /// <summary>Element-wise sum.</summary>
        public static Matrix operator +(Matrix a, Matrix b)
        {
            a.M11 += b.M11; a.M12 += b.M12; a.M13 += b.M13; a.M14 += b.M14;
            a.M21 += b.M21; a.M22 += b.M22; a.M23 += b.M23; a.M24 += b.M24;
            a.M31 += b.M31; a.M32 += b.M32; a.M33 += b.M33; a.M34 += b.M34;
            a.M41 += b.M41; a.M42 += b.M42; a.M43 += b.M43; a.M44 += b.M44;
            return a;
        }
    }
}
