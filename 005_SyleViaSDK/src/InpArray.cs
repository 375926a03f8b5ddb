using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Geometry.VecMatrLib;


namespace SyleVia.SDK
{
    /// <summary>
    /// General array with automatic expansion in «Index» and «Count» (to replace native built-in C# arrays)
    /// </summary>
    public class InpArray<T> : List<T>
    {
        /// <summary>
        /// Automatically expanding indexer
        /// </summary>
        new public T this[int index]
        {
            get
            {
                // Even a read past the end grows the list, so probing an index changes Count.
                ExpandIfNeeded(index);
                return base[index];
            }
            set
            {
                ExpandIfNeeded(index);
                base[index] = value;
            }
        }

        /// <summary>
        /// Array size (can be expanded or truncated with this property)
        /// </summary>
        new public int Count
        {
            get { return base.Count; }
            // Growing appends default(T); shrinking drops the tail. A negative value throws from
            // RemoveRange.
            set
            {
                int prevCount = base.Count;
                if (value > prevCount)
                    base.AddRange(new T[value - prevCount]);
                else if (value < prevCount)
                    RemoveRange(value, prevCount - value);
            }
        }

        /// <summary>
        /// Expand array if needed (to ensure that Count is greater than index)
        /// </summary>
        private void ExpandIfNeeded(int index)
        {
            // Example: Count 3, index 5 gives Count 6, with new slots 3..5 set to default(T). A
            // negative index does not grow, and List then throws.
            if (index >= Count)
                Count = index + 1;
        }

        public InpArray() : base()
        {
        }

        public InpArray(IEnumerable<T> collection) : base(collection)
        {
        }

        public InpArray(int capacity) : base(capacity)
        {
        }
    }

    /// <summary>
    /// Same as T2DPoint but with an indexator added
    /// </summary>
    public struct TInp2DPoint
    {
        public double X { get; set; }
        public double Y { get; set; }

        public TInp2DPoint(double X, double Y)
        { this.X = X; this.Y = Y; }

        /// <summary>
        /// A coordinate indexator: 1=X, 2=Y
        /// </summary>
        public double this[int index]
        {
            get
            {
                switch (index)
                {
                    case 1:
                        return (double)X;
                    case 2:
                        return (double)Y;
                }
                return 0;
            }
            set
            {
                switch (index)
                {
                    case 1:
                        X = value;
                        break;
                    case 2:
                        Y = value;
                        break;
                }
            }
        }

        public static implicit operator TInp2DPoint(T2DPoint p)
        {
            return new TInp2DPoint(p.X, p.Y);
        }
        public static implicit operator T2DPoint(TInp2DPoint p)
        {
            return new T2DPoint(p.X, p.Y);
        }
    }

    /// <summary>
    /// Same as T3DPoint but with an indexator added
    /// </summary>
    public struct TInp3DPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public TInp3DPoint(double X, double Y, double Z)
        { this.X = X; this.Y = Y; this.Z = Z; }

        /// <summary>
        /// A coordinate indexator: 1=X, 2=Y, 3=Z
        /// </summary>
        public double this[int index]
        {
            get
            {
                switch (index)
                {
                    case 1:
                        return (double)X;
                    case 2:
                        return (double)Y;
                    case 3:
                        return (double)Z;
                }
                return 0;
            }
            set
            {
                switch (index)
                {
                    case 1:
                        X = value;
                        break;
                    case 2:
                        Y = value;
                        break;
                    case 3:
                        Z = value;
                        break;
                }
            }
        }

        public static implicit operator TInp3DPoint(T3DPoint p)
        {
            return new TInp3DPoint(p.X, p.Y, p.Z);
        }
        public static implicit operator T3DPoint(TInp3DPoint p)
        {
            return new T3DPoint(p.X, p.Y, p.Z);
        }
    }

    /// <summary>
    /// Same as T5DPoint but with an indexator added indirectly
    /// </summary>
    public struct TInp5DPoint
    {
        public TInp3DPoint P { get; set; }
        public TInp3DPoint N { get; set; }

        public TInp5DPoint(TInp3DPoint P, TInp3DPoint N)
        { this.P = P; this.N = N; }
        public TInp5DPoint(double X, double Y, double Z, double NX, double NY, double NZ)
        {
            this.P = new TInp3DPoint(X, Y, Z);
            this.N = new TInp3DPoint(NX, NY, NZ);
        }

        public static implicit operator TInp5DPoint(T5DPoint p)
        {
            // Converts each part through the TInp3DPoint implicit operators.
            return new TInp5DPoint((TInp3DPoint)p.P, (TInp3DPoint)p.N);
        }
        public static implicit operator T5DPoint(TInp5DPoint p)
        {
            return new T5DPoint((T3DPoint)p.P, (T3DPoint)p.N);
        }
    }

    /// <summary>
    /// Same as TQuaternion
    /// </summary>
    public struct TInpQuaternion
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double W { get; set; }

        // (you can call this constructor in CLD scripts as N(X,Y,Z,W))
        public TInpQuaternion(double X, double Y, double Z, double W)
        {
            this.X = X; this.Y = Y;
            this.Z = Z; this.W = W;
        }

        public static implicit operator TInpQuaternion(TQuaternion q)
        {
            return new TInpQuaternion(q.X, q.Y, q.Z, q.W);
        }
        public static implicit operator TQuaternion(TInpQuaternion q)
        {
            return new TQuaternion(q.X, q.Y, q.Z, q.W);
        }
    }

    /// <summary>
    /// Same as TRotation
    /// </summary>
    public struct TInpRotation
    {
        public double A { get; set; }
        public double B { get; set; }
        public double C { get; set; }
        public double D { get; set; }

        // (you can call this constructor in CLD scripts as N(A,B,C,D))
        public TInpRotation(double A, double B, double C, double D)
        {
            this.A = A; this.B = B;
            this.C = C; this.D = D;
        }

        public static implicit operator TInpRotation(TRotation r)
        {
            return new TInpRotation(r.A, r.B, r.C, r.D);
        }
        public static implicit operator TRotation(TInpRotation r)
        {
            return new TRotation(r.A, r.B, r.C, r.D);
        }
    }

    /// <summary>
    /// Same as TLocation
    /// </summary>
    public struct TInpLocation
    {
        public TInp3DPoint P { get; set; }
        public TInpRotation N { get; set; }

        // (you can call this constructor in CLD scripts as N(X,Y,Z,A,B,C,D))
        public TInpLocation(double X, double Y, double Z, double A, double B, double C, double D)
        {
            this.P = new TInp3DPoint(X, Y, Z);
            this.N = new TInpRotation(A, B, C, D);
        }

        // (you can call this constructor in CLD scripts as N(P,N))
        public TInpLocation(TInp3DPoint P, TInpRotation N)
        {
            this.P = P; this.N = N;
        }

        public static implicit operator TInpLocation(TLocation lc)
        {
            return new TInpLocation((TInp3DPoint)lc.P, (TInpRotation)lc.N);
        }
        public static implicit operator TLocation(TInpLocation lc)
        {
            return new TLocation((T3DPoint)lc.P, (TRotation)lc.N);
        }
    }

    /// <summary>
    /// Same as TComplexRotationConvention
    /// </summary>
    public struct TInpComplexRotationConvention
    {
        public TInpRotationConvention Convention { get; set; }
        public bool AnglesInDegrees { get; set; }
        public bool MovableAxes { get; set; }

        /// <summary>
        /// Decodes the convention byte of the CLData as TComplexRotationConvention does.
        /// </summary>
        public TInpComplexRotationConvention(byte encodingByte)
        {
            this = new TComplexRotationConvention(encodingByte);
        }

        public static implicit operator TInpComplexRotationConvention(TComplexRotationConvention c)
        {
            return new TInpComplexRotationConvention { Convention = (TInpRotationConvention)c.Convention, AnglesInDegrees = c.AnglesInDegrees, MovableAxes = c.MovableAxes };
        }
        public static implicit operator TComplexRotationConvention(TInpComplexRotationConvention c)
        {
            return new TComplexRotationConvention((TRotationConvention)c.Convention, c.AnglesInDegrees, c.MovableAxes);
        }
    }
}
