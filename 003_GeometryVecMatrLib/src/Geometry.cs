/*
 * Represents 3D transforms as 4x4 matrices. The first three rows are the local axes in global
 * coordinates and the fourth row is the origin shift, so a local point p maps to vT + p.X·vX +
 * p.Y·vY + p.Z·vZ. Matrices are built from axes, a single Z direction, an axis and angle, or a
 * quaternion. The * operator composes them so that m1 * m2 applies m1 first, and InverseMatrix and
 * GetLocal* convert back from global to local. TQuaternion converts to and from the 3x3 rotation
 * part, trying several extraction formulas and keeping the one whose rebuilt matrix is closest;
 * T3DMatrix.SLerp relies on it. The remaining structs decode rotation-convention flags from a byte
 * and hold a position with four rotation values, compared within a tolerance.
 */
using System;
using static GeneralUtils.STDefLib.STDef;
using STTypes;

namespace Geometry.VecMatrLib;


/// <summary>
/// Rows in order are vX with A, vY with B, vZ with C, and vT with D, and the indexer numbers them 1
/// to 4. The transforms built here have A, B and C equal to 0 and D equal to 1.
/// </summary>
public struct T3DMatrix {
  public T3DPoint vX;
  public double A;
  public T3DPoint vY;
  public double B;
  public T3DPoint vZ;
  public double C;
  public T3DPoint vT;
  public double D;

  /// <summary>
  /// Prints only the four row points; A, B, C and D are left out.
  /// </summary>
  public override string ToString() =>  $"T3DMatrix(vX({vX.X}; {vX.Y}; {vX.Z}); vY({vY.X}; {vY.Y}; {vY.Z}); vZ({vZ.X}; {vZ.Y}; {vZ.Z}); vT({vT.X}; {vT.Y}; {vT.Z}))";


  /// <summary>
  /// Indexes are 1-based, and column 4 is the scalar of the row, so this[4,2] is vT.Y and this[2,4]
  /// is B. Any row or column outside 1..4 yields 0 instead of throwing.
  /// </summary>
  public double this[int row, int col] {
    get {
      switch (row) {
        case 1:
          switch (col) {
            case 1: return vX.X;
            case 2: return vX.Y;
            case 3: return vX.Z;
            case 4: return A;
            default: return 0;
          }
        case 2:
          switch (col) {
            case 1: return vY.X;
            case 2: return vY.Y;
            case 3: return vY.Z;
            case 4: return B;
            default: return 0;
          }
        case 3:
          switch (col) {
            case 1: return vZ.X;
            case 2: return vZ.Y;
            case 3: return vZ.Z;
            case 4: return C;
            default: return 0;
          }
        case 4:
          switch (col) {
            case 1: return vT.X;
            case 2: return vT.Y;
            case 3: return vT.Z;
            case 4: return D;
            default: return 0;
          }
        default: return 0;
      }  // switch row
    }  // get
  }



  /// <summary>
  /// Uses the same 1-based row numbering; any other index gives T3DPoint.Zero.
  /// </summary>
  public T3DPoint GetOrt(int index) {
    switch (index) {
      case 1: return this.vX;
      case 2: return this.vY;
      case 3: return this.vZ;
      case 4: return this.vT;
      default: return T3DPoint.Zero;
    }
  }


  /// <summary>
  /// Parameters come shift first and then the three axes, unlike the field order, so positional
  /// callers must keep this order.
  /// </summary>
  public T3DMatrix(
    T3DPoint  vT,
    T3DPoint  vX,
    T3DPoint  vY,
    T3DPoint  vZ,
    double    A,
    double    B,
    double    C,
    double    D
  ) {
    this.vX = vX;
    this.vY = vY;
    this.vZ = vZ;
    this.vT = vT;
    this.A  = A;
    this.B  = B;
    this.C  = C;
    this.D  = D;
  }

  public T3DMatrix(
    T3DPoint  vT,
    T3DPoint  vX,
    T3DPoint  vY,
    T3DPoint  vZ
  ) {
    this.vX = vX;
    this.vY = vY;
    this.vZ = vZ;
    this.vT = vT;
    this.A  = 0;
    this.B  = 0;
    this.C  = 0;
    this.D  = 1;
  }

  /// <summary>
  /// Note the order: vZ comes before vX. vY is derived as VxV(vZ, vX), while vX and vZ are stored
  /// as given, so they must already be perpendicular if an orthonormal frame is wanted.
  /// </summary>
  public T3DMatrix(
    T3DPoint  vT,
    T3DPoint  vZ,
    T3DPoint  vX
  ) {
    this.vX = vX;
    this.vY = T3DPoint.VxV(vZ, vX);
    this.vZ = vZ;
    this.vT = vT;
    this.A  = 0;
    this.B  = 0;
    this.C  = 0;
    this.D  = 1;
  }

  public T3DMatrix(T3DPoint vT, T3DPoint vZ) {
    int a, b;

    // GetStdProjectionPlane gives three component indexes: c as the result and a and b as outputs.
    // d is the length of the part of vZ in the a and b components.
    int c = T3DPoint.GetStdProjectionPlane(vZ, out a, out b);
    double d = Sqrt(Sqr(vZ[a]) + Sqr(vZ[b]));

    if (!IsZeroD(d, 1e-12)) {
      // If the six-argument point constructor places each value at the matching index, vX is
      // perpendicular to vZ. Example with a=1, b=2, c=3 and vZ=(0.6, 0, 0.8): d=0.6 and vX=(0.8,
      // 0, -0.6), whose dot product with vZ is 0.48 - 0.48 = 0. Its length equals the length of
      // vZ, so a unit vZ gives a unit vX.
      this.vX = new T3DPoint(
        a,
        b,
        c,
        vZ[a] / d * Abs(vZ[c]),
        vZ[b] / d * Abs(vZ[c]),
        -d * Sgn(vZ[c])
      );
      this.vY = T3DPoint.VxV(vZ, this.vX);
    }
    else {
      // With d near zero, vZ has no a or b part, so the unit axes for a and b are used. Indexes
      // outside 1..3 fall back to UnitX and UnitY.
      switch (a) {
        case 1: this.vX = T3DPoint.UnitX; break;
        case 2: this.vX = T3DPoint.UnitY; break;
        case 3: this.vX = T3DPoint.UnitZ; break;
        default: this.vX = T3DPoint.UnitX; break;
      } // switch a
      switch (b) {
        case 1: this.vY = T3DPoint.UnitX; break;
        case 2: this.vY = T3DPoint.UnitY; break;
        case 3: this.vY = T3DPoint.UnitZ; break;
        default: this.vY = T3DPoint.UnitY; break;
      } // switch b
    }
    this.vZ = vZ;
    this.vT = vT;
    this.A = 0;
    this.B = 0;
    this.C = 0;
    this.D = 1;
  }

  /// <summary>
  /// Copies the current value of the static Unit field, then replaces only the shift.
  /// </summary>
  public T3DMatrix(T3DPoint vT) {
    this = Unit;
    this.vT = vT;
  }


  /// <summary>
  /// Creates a transformation matrix from a shift and a rotation around an axis.
  /// - [vT] is a shift vector;
  /// - [Axis] is a rotation axis;
  /// - [Angle] is a rotation angle in radians (counterclockwise if
  ///   the axis is directed toward you).
  /// </summary>
  public T3DMatrix(T3DPoint vT, T3DPoint Axis, double Angle) {
    // Here a is the sine and b the cosine, the reverse of MakeRotMatrix. The rows rotate the X, Y
    // and Z unit vectors and form a rotation only for a unit Axis, which is not normalized here.
    // Example: Axis (0,0,1) and Angle π/2 give vX=(0,1,0), vY=(-1,0,0) and vZ=(0,0,1).
    double a = Math.Sin(Angle);
    double b = Math.Cos(Angle);

    this.A = 0;
    this.B = 0;
    this.C = 0;
    this.D = 1;
    this.vT = vT;
    this.vX = new T3DPoint(
      (1 - b) * Axis.X * Axis.X + b,
      (1 - b) * Axis.X * Axis.Y + a * Axis.Z,
      (1 - b) * Axis.X * Axis.Z - a * Axis.Y
    );
    this.vY = new T3DPoint(
      (1 - b) * Axis.X * Axis.Y - a * Axis.Z,
      (1 - b) * Axis.Y * Axis.Y + b,
      (1 - b) * Axis.Y * Axis.Z + a * Axis.X
    );
    this.vZ = new T3DPoint(
      (1 - b) * Axis.X * Axis.Z + a * Axis.Y,
      (1 - b) * Axis.Y * Axis.Z - a * Axis.X,
      (1 - b) * Axis.Z * Axis.Z + b
    );
  }


  /// <summary>
  /// Rotation around axis of 1, 2 or 3 dimension.
  /// </summary>
  public static T3DMatrix MakeRotMatrix(double ang, int axis, T3DPoint center) {
    // center is stored as vT unchanged, so a point p maps to center plus the rotated p rather than
    // rotating about center. The overload below does rotate about center. For axis 3 and ang π/2,
    // i=(0,1,0), which matches the axis-angle constructor.
    double a = Math.Cos(ang), b = Math.Sin(ang);
    T3DPoint i, j, k;

    switch (axis) {
      case 1:
        i = new T3DPoint(1, 0, 0);
        j = new T3DPoint(0, a, b);
        k = new T3DPoint(0, -b, a);
        break;
      case 2:
        i = new T3DPoint(a, 0, -b);
        j = new T3DPoint(0, 1, 0);
        k = new T3DPoint(b, 0, a);
        break;
      case 3:
        i = new T3DPoint(a, b, 0);
        j = new T3DPoint(-b, a, 0);
        k = new T3DPoint(0, 0, 1);
        break;
      default:
        // Any axis other than 1, 2 or 3 throws.
        throw new EVecMatrLibError("Ivalid procedure call!");
    } // switch axis
    return new T3DMatrix(center, i, j, k);
  }


  /// <summary>
  /// Rotation around arbitrary direction.
  /// </summary>
  public static T3DMatrix MakeRotMatrix(
    double   ang,
    T3DPoint normal,
    T3DPoint center
  ) {
    T3DPoint n = T3DPoint.Norm(normal);
    // v permutes the components of n. For n = (1,1,1)/√3, v equals n, and if VxV(n, v) then has
    // near-zero length, UnitX is used instead.
    T3DPoint v = new(n.Z, n.X, n.Y);
    T3DPoint k = T3DPoint.VxV(n, v);
    if (IsZeroD(k.Length, 1e-12))
      k = T3DPoint.VxV(n, T3DPoint.UnitX);

    k = T3DPoint.Norm(k);
    T3DPoint i = T3DPoint.VxV(n, k);

    i = T3DPoint.Norm(i);
    // k, i and n become vX, vY and vZ, with center as the shift.
    T3DMatrix M = new(center, k, i, n);

    T3DMatrix N = M.InverseMatrix();
    // N takes a point into the frame of M relative to center, the Z rotation turns it about n, and
    // M maps it back. Because * applies left to right, the result rotates about the line through
    // center along normal. This holds only while InverseMatrix truly inverts M, which needs
    // orthonormal axes.
    return N * MakeRotMatrix(ang, 3, T3DPoint.Zero) * M;
  }


  /// <summary>
  /// Pure translation: the identity axes with the given shift.
  /// </summary>
  public static T3DMatrix MakeShiftMatrix(T3DPoint shift) => new(
      vT: shift,
      vX: T3DPoint.UnitX,
      vY: T3DPoint.UnitY,
      vZ: T3DPoint.UnitZ
    );


  /// <summary>
  /// Spherical linear interpolation between two transformation matrices.
  /// </summary>
  public static T3DMatrix SLerp(T3DMatrix a, T3DMatrix b, double t) {
    // Only the 3x3 rotation parts go through quaternions. The shift is interpolated separately,
    // and the result has A=B=C=0 and D=1 whatever a and b held.
    TQuaternion u = new(a),
      v = new(b);
    return TQuaternion.SLerp(u, v, t).ToMatrix(T3DPoint.Lerp(a.vT, b.vT, t));
  }


  /// <summary>
  /// Transformation of the global point to the local coordinate system.
  /// </summary>
  /// <param name="p"> Point in the global space </param>
  public T3DPoint GetLocalPoint(T3DPoint p) {
    // Projects the offset from vT onto each axis, which applies the transpose of the rotation
    // part. This gives true local coordinates only for orthonormal axes, and then it undoes
    // TransformPoint. Example: vT=(1,0,0) with identity axes maps p=(3,2,0) to (2,2,0).
    T3DPoint v = p - this.vT;
    return new() {
      X = v.X * this.vX.X + v.Y * this.vX.Y + v.Z * this.vX.Z,
      Y = v.X * this.vY.X + v.Y * this.vY.Y + v.Z * this.vY.Z,
      Z = v.X * this.vZ.X + v.Y * this.vZ.Y + v.Z * this.vZ.Z
    };
  }


  /// <summary>
  /// Transformation of the global vector to the local coordinate system.
  /// </summary>
  /// <param name="v">
  /// Vector defined in the global coordinate space.
  /// </param>
  public T3DPoint GetLocalVector(T3DPoint v) => new() {
      X = v.X * this.vX.X + v.Y * this.vX.Y + v.Z * this.vX.Z,
      Y = v.X * this.vY.X + v.Y * this.vY.Y + v.Z * this.vY.Z,
      Z = v.X * this.vZ.X + v.Y * this.vZ.Y + v.Z * this.vZ.Z
    };


  /// <summary>
  /// Transformation of the argument matrix to the local coordinate system.
  /// </summary>
  /// <param name="M"> Transformation matrix defined in global space </param>
  public T3DMatrix GetLocalMatrix(T3DMatrix M) =>
    Refine(new(
      this.GetLocalPoint(M.vT),
      this.GetLocalVector(M.vX),
      this.GetLocalVector(M.vY),
      this.GetLocalVector(M.vZ)
    ));


  /// <summary>
  /// Computes the 4x4 product M × this: each row of M weights the four rows of this. When M.D is 1
  /// and M's A, B, C are 0, R.vT equals this.TransformPoint(M.vT) and each axis of R is
  /// TransformVector of M's axis. So R applies M first, then this.
  /// </summary>
  public T3DMatrix TransformMatrix(T3DMatrix M) {
    T3DMatrix R;

    R.vX = new(
      M[1, 1] * this[1, 1] + M[1, 2] * this[2, 1] + M[1, 3] * this[3, 1] + M[1, 4] * this[4, 1],
      M[1, 1] * this[1, 2] + M[1, 2] * this[2, 2] + M[1, 3] * this[3, 2] + M[1, 4] * this[4, 2],
      M[1, 1] * this[1, 3] + M[1, 2] * this[2, 3] + M[1, 3] * this[3, 3] + M[1, 4] * this[4, 3]
    );
    R.A = M[1, 1] * this[1, 4] + M[1, 2] * this[2, 4] + M[1, 3] * this[3, 4] + M[1, 4] * this[4, 4];
    R.vY = new(
      M[2, 1] * this[1, 1] + M[2, 2] * this[2, 1] + M[2, 3] * this[3, 1] + M[2, 4] * this[4, 1],
      M[2, 1] * this[1, 2] + M[2, 2] * this[2, 2] + M[2, 3] * this[3, 2] + M[2, 4] * this[4, 2],
      M[2, 1] * this[1, 3] + M[2, 2] * this[2, 3] + M[2, 3] * this[3, 3] + M[2, 4] * this[4, 3]
    );
    R.B = M[2, 1] * this[1, 4] + M[2, 2] * this[2, 4] + M[2, 3] * this[3, 4] + M[2, 4] * this[4, 4];
    R.vZ = new(
      M[3, 1] * this[1, 1] + M[3, 2] * this[2, 1] + M[3, 3] * this[3, 1] + M[3, 4] * this[4, 1],
      M[3, 1] * this[1, 2] + M[3, 2] * this[2, 2] + M[3, 3] * this[3, 2] + M[3, 4] * this[4, 2],
      M[3, 1] * this[1, 3] + M[3, 2] * this[2, 3] + M[3, 3] * this[3, 3] + M[3, 4] * this[4, 3]
    );
    R.C = M[3, 1] * this[1, 4] + M[3, 2] * this[2, 4] + M[3, 3] * this[3, 4] + M[3, 4] * this[4, 4];
    R.vT = new(
      M[4, 1] * this[1, 1] + M[4, 2] * this[2, 1] + M[4, 3] * this[3, 1] + M[4, 4] * this[4, 1],
      M[4, 1] * this[1, 2] + M[4, 2] * this[2, 2] + M[4, 3] * this[3, 2] + M[4, 4] * this[4, 2],
      M[4, 1] * this[1, 3] + M[4, 2] * this[2, 3] + M[4, 3] * this[3, 3] + M[4, 4] * this[4, 3]
    );
    R.D = M[4, 1] * this[1, 4] + M[4, 2] * this[2, 4] + M[4, 3] * this[3, 4] + M[4, 4] * this[4, 4];
    return R;
  }


  /// <summary>
  /// Transform point from the coordinate system of [this] matrix to global.
  /// </summary>
  /// <param name="p">
  /// A point given in the coordinate space of this matrix.
  /// </param>
  public T3DPoint TransformPoint(T3DPoint p) => this.vT + p.X * this.vX + p.Y * this.vY + p.Z * this.vZ;


  /// <summary>
  /// Transform vector from the coordinate system of [this] matrix to global.
  /// </summary>
  /// <param name="v">
  /// Vector given in the coordinate space of this matrix.
  /// </param>
  public T3DPoint TransformVector(T3DPoint v) => v.X * this.vX + v.Y * this.vY + v.Z * this.vZ;


  // Calculates the inverse matrix for the transformation matrix.
  public T3DMatrix InverseMatrix() {
    // Transposes the 3x3 part, which is the inverse only for orthonormal axes. Each shift
    // component is the negated VmV of vT with one original axis, and the input A to D are not
    // read.
    T3DMatrix result;

    result.vX = new(
      this.vX.X,
      this.vY.X,
      this.vZ.X
    );
    result.A = 0;
    result.vY = new(
      this.vX.Y,
      this.vY.Y,
      this.vZ.Y
    );
    result.B = 0;
    result.vZ = new(
      this.vX.Z,
      this.vY.Z,
      this.vZ.Z
    );
    result.C = 0;
    result.vT = new(
      -T3DPoint.VmV(this.vT, this.vX),
      -T3DPoint.VmV(this.vT, this.vY),
      -T3DPoint.VmV(this.vT, this.vZ)
    );
    result.D = 1;
    // Refine rebuilds the matrix through the four-point constructor, passing each row through
    // T3DPoint.Refine with 1e-12 and resetting A, B, C, D to 0, 0, 0, 1.
    result = Refine(result);
    return result;
  }


  /// <summary>
  /// Refines the argument matrix. Numeric errors are eliminated.
  /// </summary>
  public static T3DMatrix Refine(T3DMatrix M, double tolerance) =>
    new(
      T3DPoint.Refine(M.vT, tolerance),
      T3DPoint.Refine(M.vX, tolerance),
      T3DPoint.Refine(M.vY, tolerance),
      T3DPoint.Refine(M.vZ, tolerance)
    );
  /// <summary>
  /// Default tolerance is 1e-12. Both overloads rebuild through the four-point constructor, so any
  /// A, B, C, D in M are replaced by 0, 0, 0, 1.
  /// </summary>
  public static T3DMatrix Refine(T3DMatrix M) => Refine(M, 1E-12);


  /// <summary>
  /// A mutable static field, not readonly. The single-point constructor copies it, so assigning it
  /// elsewhere changes that constructor's result.
  /// </summary>
  public static T3DMatrix Unit = new(
    vT: (0, 0, 0),
    vX: (1, 0, 0),
    vY: (0, 1, 0),
    vZ: (0, 0, 1)
  );
  /// <summary>
  /// Built by the four-point constructor, so Zero still has D = 1; only the rows are zero.
  /// </summary>
  public static T3DMatrix Zero = new(
    vT: (0, 0, 0),
    vX: (0, 0, 0),
    vY: (0, 0, 0),
    vZ: (0, 0, 0)
  );


  /// <summary>
  /// m1 * m2 is the plain product m1 × m2, so under TransformPoint the result applies m1 first and
  /// then m2. Example: a shift by t times a rotation R maps p to R applied to p + t.
  /// </summary>
  public static T3DMatrix operator*(T3DMatrix m1, T3DMatrix m2) => m2.TransformMatrix(m1);


  /// <summary>
  /// Copies all sixteen numbers field by field. The reverse conversion below does the same, so a
  /// round trip keeps every value.
  /// </summary>
  public static implicit operator TST3DMatrix(T3DMatrix value) => new() {
    vX = new() {
      X = value.vX.X,
      Y = value.vX.Y,
      Z = value.vX.Z,
    },
    A = value.A,
    vY = new() {
      X = value.vY.X,
      Y = value.vY.Y,
      Z = value.vY.Z,
    },
    B = value.B,
    vZ = new() {
      X = value.vZ.X,
      Y = value.vZ.Y,
      Z = value.vZ.Z,
    },
    C = value.C,
    vT = new() {
      X = value.vT.X,
      Y = value.vT.Y,
      Z = value.vT.Z,
    },
    D = value.D
    };


  public static implicit operator T3DMatrix(TST3DMatrix value) => new() {
    vX = new() {
      X = value.vX.X,
      Y = value.vX.Y,
      Z = value.vX.Z,
    },
    A = value.A,
    vY = new() {
      X = value.vY.X,
      Y = value.vY.Y,
      Z = value.vY.Z,
    },
    B = value.B,
    vZ = new() {
      X = value.vZ.X,
      Y = value.vZ.Y,
      Z = value.vZ.Z,
    },
    C = value.C,
    vT = new() {
      X = value.vT.X,
      Y = value.vT.Y,
      Z = value.vT.Z,
    },
    D = value.D
    };


  /// <summary>
  /// The direction of axis_x_angle is the axis and its length is the angle in radians; the
  /// constructor receives the axis scaled to unit length. Example: (0,0,π/2) gives a quarter turn
  /// about Z. A length under 1e-12 gives a pure shift.
  /// </summary>
  public static T3DMatrix FromAxisAngle(
    T3DPoint vT,
    T3DPoint axis_x_angle
  ) {
    double a = axis_x_angle.Length;

    if (IsZeroD(a, 1E-12))
      return MakeShiftMatrix(vT);

    return new T3DMatrix(
      vT,
      (1 / a) * axis_x_angle,
      a
    );
  }


  /// <summary>
  /// Returns 1, 2 or 3 for the largest value, and ties go to the later index. Three equal values
  /// return 3, and d1 == d2 &gt; d3 returns 2.
  /// </summary>
  private static int IndexOfMaxD(double d1, double d2, double d3) {
    if (d1 > d2) {
      if (d1 > d3)
        return 1;
      else
        return 3;
    }  // d1 > d2
    else {
      if (d2 > d3)
        return 2;
      else
        return 3;
    }  // else -> d2 <= d1
  }


  /// <summary>
  /// Calculates angle of rotation around axis.
  /// [Angle] can be equal to 0, then [Axis] = [vZ]
  /// </summary>
  public void ToAxisAngle(out T3DPoint vT, out T3DPoint Axis, out double Angle) {
    vT = this.vT;
    // For a rotation, cos θ = (trace − 1)/2. Clamp keeps rounding such as 1.0000000001 from
    // turning Acos into NaN, and Acos gives 0..π. Example: 90° about Z has diagonal 0, 0, 1, so
    // the trace is 1 and θ = π/2.
    Angle = Math.Abs(Math.Acos(Math.Clamp(0.5 * (this[1, 1] + this[2, 2] + this[3, 3] - 1), -1.0, 1.0)));

    // With no rotation any axis fits, so vZ is returned as is, without normalization.
    if (IsZeroD(Angle, 1E-12)) {
      Axis = this.vZ;
      return;
    }

    // At π the differences used below vanish, so the axis comes from a column of this + I, which
    // for a half turn is 2·n·nᵀ. The column with the largest diagonal holds the largest axis
    // component, so it is furthest from zero before normalizing.
    if (IsEqD(Angle, Math.PI, 1E-12)) {
      switch (IndexOfMaxD(this[1, 1], this[2, 2], this[3, 3])) {
        case 1: Axis = VML.p3d(this[1, 1] + 1, this[2, 1], this[3, 1]); break;
        case 2: Axis = VML.p3d(this[1, 2], this[2, 2] + 1, this[3, 2]); break;
        default: Axis = VML.p3d(this[1, 3], this[2, 3], this[3, 3] + 1); break;
      } // switch

      Axis = T3DPoint.Norm(Axis);
      return;
    }

    // The off-diagonal differences are 2·sin θ times the axis. Example: 90° about Z has
    // this[1,2]=1 and this[2,1]=-1, giving (0,0,2) and then (0,0,1).
    Axis = VML.p3d(
      this[2, 3] - this[3, 2],
      this[3, 1] - this[1, 3],
      this[1, 2] - this[2, 1]
    );
    Axis = T3DPoint.Norm(Axis);
  }


  public readonly bool Equals(T3DMatrix m) => Equals(this, m);

  public static bool Equals(T3DMatrix m1, T3DMatrix m2) => Equals(m1, m2, 1e-12);

  /// <summary>
  /// Compares all four rows and the scalars A to D, so two matrices differing only in D are not
  /// equal.
  /// </summary>
  public static bool Equals(
    T3DMatrix m1,
    T3DMatrix m2,
    double tolerance
  ) =>
    T3DPoint.Equals(m1.vT, m2.vT, tolerance) &&
    T3DPoint.Equals(m1.vX, m2.vX, tolerance) &&
    T3DPoint.Equals(m1.vY, m2.vY, tolerance) &&
    T3DPoint.Equals(m1.vZ, m2.vZ, tolerance) &&
    IsEqD(m1.A, m2.A, tolerance) &&
    IsEqD(m1.B, m2.B, tolerance) &&
    IsEqD(m1.C, m2.C, tolerance) &&
    IsEqD(m1.D, m2.D, tolerance);

} // T3DMatrix


/// <summary>
/// X, Y and Z are the vector part and W the scalar part. Rotations need unit quaternions, and since
/// ToMatrix uses only products of pairs, q and −q give the same matrix.
/// </summary>
public readonly struct TQuaternion {
  public double X { get; init; }
  public double Y { get; init; }
  public double Z { get; init; }
  public double W { get; init; }

  public override string ToString() =>  $"TQuaternion(X{X}; Y{Y}; Z{Z}; W{W})";


  public TQuaternion(double X, double Y, double Z, double W) {
    this.X = X;
    this.Y = Y;
    this.Z = Z;
    this.W = W;
  }


  /// <summary>
  /// Initialization of a quaternion from an axis and an angle of rotation
  /// </summary>
  /// <param name="Axis"> Axis of rotation  </param>
  /// <param name="Angle"> Angle of rotation (radians) </param>
  public TQuaternion(T3DPoint Axis, double Angle) {
    // Uses the half angle. The axis must be unit for a unit result because it is not normalized
    // here. Example: Axis (0,0,1) and Angle π give W≈0 and Z=1.
    double w = 0.5 * Angle;
    double w1 = Math.Sin(w);

    this.W = Math.Cos(w);
    this.X = w1 * Axis.X;
    this.Y = w1 * Axis.Y;
    this.Z = w1 * Axis.Z;
  }


  ///
  /// The algorithm is taken from http://www.geometrictools.com
  ///
  public TQuaternion(double roll, double pitch, double yaw) {
    // Abbreviations for the various angular functions
    double r = roll * 0.5,
      s = pitch * 0.5,
      v = yaw * 0.5;

    // r, s and v are the half angles of roll, pitch and yaw; their sines and cosines combine
    // below.
    double cr = Math.Cos(r),
      sr = Math.Sin(r),
      cp = Math.Cos(s),
      sp = Math.Sin(s),
      cy = Math.Cos(v),
      sy = Math.Sin(v);

    double cpcy = cp * cy,
      spcy = sp * cy,
      cpsy = cp * sy,
      spsy = sp * sy;

    X = sr * cpcy - cr * spsy;
    Y = cr * spcy + sr * cpsy;
    Z = cr * cpsy - sr * spcy;
    W = cr * cpcy + sr * spsy;

    // Normalizes in place, which removes rounding drift from the products.
    TryNorm(ref this);
  }


  private static double CalcError(
    T3DPoint vX,
    T3DPoint vY,
    T3DPoint vZ,
    TQuaternion q
  ) {
    // Rebuilds a matrix from the candidate and averages the distances of its three rows from the
    // given axes.
    T3DMatrix m = q.ToMatrix();
    double result = (
        T3DPoint.Distance(m.vX, vX)
        + T3DPoint.Distance(m.vY, vY)
        + T3DPoint.Distance(m.vZ, vZ)
      ) / 3;

    // A NaN error would fail both the > 1e-3 checks and the < comparisons in the axis constructor,
    // so the candidate would be kept unchecked. MaxValue makes it lose instead.
    if (double.IsNaN(result))
      result = double.MaxValue;
    return result;
  }


  private static TQuaternion PaulBernerPhDFormulas(
    T3DPoint vX,
    T3DPoint vY,
    T3DPoint vZ,
    double Zro = 0
  ) {
    // 0 stands for the default 1e-12, so an exact zero threshold cannot be requested.
    if (Zro == 0)
      Zro = 1E-12;

    double x, y, z;
    // w starts as (1 + trace)/4, the squared scalar part. Above Zro the scalar is taken and the
    // vector part comes from the off-diagonal differences divided by 4w.
    double w = 0.25 * (1 + vX.X + vY.Y + vZ.Z);

    if (w > Zro) {
      w = Sqrt(w);
      x = 0.25 / w * (vY.Z - vZ.Y);
      y = 0.25 / w * (vZ.X - vX.Z);
      z = 0.25 / w * (vX.Y - vY.X);
    }
    else {
      // A scalar this small means a half turn, where vY.Y + vZ.Z = −2·x² for a unit axis. So x
      // comes from that sum, and y and z come from vY.X and vZ.X divided by 2x.
      w = 0;
      x = -0.5 * (vY.Y + vZ.Z);
      if (x > Zro) {
        x = Sqrt(x);
        y = 0.5 * vY.X / x;
        z = 0.5 * vZ.X / x;
      }
      else {
        // When x is also zero, y² = (1 − vZ.Z)/2 and z comes from vZ.Y; if y is zero too, the axis
        // is Z.
        x = 0;
        y = 0.5 * (1 - vZ.Z);
        if (y > Zro) {
          y = Sqrt(y);
          z = 0.5 * vZ.Y / y;
        }
        else {
          y = 0;
          z = 1;
        }
      }
    }
    // Unlike SrcFormulas, this result is not normalized.
    return new(x, y, z, w);
  }


  /// <summary>
  /// https://stackoverflow.com/a/52551984
  /// </summary>
  private static TQuaternion SrcFormulas(
    T3DPoint vX,
    T3DPoint vY,
    T3DPoint vZ,
    double Zro = 0
  ) {
    double x, y, z, w;

    if (Zro == 0)
      Zro = 1E-12;

    // trace here is 1 plus the diagonal sum, which equals 4·w². Above Zro the scalar branch runs
    // with S = 4w.
    double trace = vX.X + vY.Y + vZ.Z + 1;

    if (trace > Zro) {
      double S = Sqrt(trace) * 2;
      x = (vY.Z - vZ.Y) / S;
      y = (vZ.X - vX.Z) / S;
      z = (vX.Y - vY.X) / S;
      w = 0.25 * S;
    }
    else if ((vX.X > vY.Y) && (vX.X > vZ.Z)) {
      double S = Sqrt(1 + vX.X - vY.Y - vZ.Z) * 2;
      x = 0.25 * S;
      y = (vY.X + vX.Y) / S;
      z = (vX.Z + vZ.X) / S;
      w = (vY.Z - vZ.Y) / S;
    }
    else if (vY.Y > vZ.Z) {
      double S = Sqrt(1 + vY.Y - vX.X - vZ.Z) * 2;
      x = (vX.Y + vY.X) / S;
      y = 0.25 * S;
      z = (vZ.Y + vY.Z) / S;
      w = (vZ.X - vX.Z) / S;
    }
    else {
      double S = Sqrt(1 + vZ.Z - vX.X - vY.Y) * 2;
      x = (vZ.X + vX.Z) / S;
      y = (vZ.Y + vY.Z) / S;
      z = 0.25 * S;
      w = (vX.Y - vY.X) / S;
    }

    TQuaternion result = new(x, y, z, w);

    TryNorm(ref result);  // this is important part!
    return result;
  }


  /// <summary>
  /// Initialization of a quaternion based on axis.
  /// </summary>
  public TQuaternion(T3DPoint vX, T3DPoint vY, T3DPoint vZ) {
    // The first candidate uses the default threshold, and an error at or below 1e-3 is accepted as
    // is.
    TQuaternion q1 = SrcFormulas(vX, vY, vZ);
    double err1 = CalcError(vX, vY, vZ, q1);

    if (err1 > 1e-3) {
      // 1 + trace can never exceed 1.1 times its own absolute value, so this retry always skips
      // the trace branch. It replaces q1 only if its error is lower.
      TQuaternion q2 = SrcFormulas(vX, vY, vZ, 1.1 * Abs(vX.X + vY.Y + vZ.Z + 1));
      double err2 = CalcError(vX, vY, vZ, q2);
      if (err2 < err1) {
        q1 = q2;
        err1 = err2;
      }  // if
    }

    if (err1 > 1e-3) {
      // Still over 1e-3, so the same two attempts run with PaulBernerPhDFormulas. There the raised
      // threshold likewise forces the w = 0 path.
      TQuaternion q3 = PaulBernerPhDFormulas(vX, vY, vZ);
      double err3 = CalcError(vX, vY, vZ, q3);

      if (err3 > 1e-3) {
        TQuaternion q4 = PaulBernerPhDFormulas(vX, vY, vZ, 1.1 * Abs(vX.X + vY.Y + vZ.Z + 1));
        double err4 = CalcError(vX, vY, vZ, q4);

        if (err4 < err3) {
          q3 = q4;
          err3 = err4;
        }
      } // if

      // The best of both families wins, and q1 is kept on ties. If no candidate gets under 1e-3,
      // the lowest error is kept anyway.
      if (err3 < err1)
        q1 = q3;
    } // if
    this = q1;
  }


  /// <summary>
  /// Initialization of a quaternion based on a transformation matrix.
  /// (3x3 matrix)
  /// </summary>
  public TQuaternion(T3DMatrix m) : this(m.vX, m.vY, m.vZ) {
  }


  /// <summary>
  /// Converting a quaternion to a transformation matrix.
  /// </summary>
  public T3DMatrix ToMatrix(T3DPoint position) {
    // Rows are the images of the unit axes, the same layout as the axis-angle matrix constructor.
    // The 1 − 2(...) diagonals assume a unit quaternion. Example: (0, 0, sin 45°, cos 45°) gives
    // vX=(0,1,0).
    double xx = this.X * this.X;
    double yy = this.Y * this.Y;
    double zz = this.Z * this.Z;

    return new T3DMatrix {
      vX = new T3DPoint {
        X = 1.0 - 2 * (yy + zz),
        Y = 2 * (this.X * this.Y + this.Z * this.W),
        Z = 2 * (this.X * this.Z - this.Y * this.W)
      },
      A = 0,
      vY = new T3DPoint {
        X = 2 * (this.X * this.Y - this.Z * this.W),
        Y = 1.0 - 2 * (xx + zz),
        Z = 2 * (this.Z * this.Y + this.X * this.W)
      },
      B = 0,
      vZ = new T3DPoint {
        X = 2 * (this.X * this.Z + this.Y * this.W),
        Y = 2 * (this.Z * this.Y - this.X * this.W),
        Z = 1.0 - 2 * (xx + yy)
      },
      C = 0,
      vT = position,  // shift
      D = 1
    };
  }


  /// <summary>
  /// Same rotation with a zero shift.
  /// </summary>
  public T3DMatrix ToMatrix() => ToMatrix(T3DPoint.Zero);


  /// <summary>
  /// Transforming a unit vector (0,0,1)
  /// </summary>
  public T3DPoint ToVector() => new() {
    X = 2 * (X * Z + Y * W),
    Y = 2 * (Z * Y - X * W),
    Z = 1 - 2 * (X * X + Y * Y)
  };


  /// <summary>
  /// Quaternion normalization.
  /// </summary>
  /// <param name="Tol">
  /// If the norm value is lower than this quaternion will not be normalized.
  /// </param>
  public static bool TryNorm(ref TQuaternion q, double Tol = 0) {
    if (Tol == 0)
      Tol = 1E-12;

    // norm is the squared length, so Tol bounds the squared length, not the length.
    double norm = q.X * q.X + q.Y * q.Y + q.Z * q.Z + q.W * q.W;
    bool result = !IsZeroD(norm, Tol);

    // A near-zero quaternion is left unchanged and false is returned; an exact unit one skips the
    // division.
    if (result && (norm != 1))
      q = 1 / Sqrt(norm) * q;
    return result;
  }
  public static TQuaternion Norm(TQuaternion q) {
    // Throws instead of returning an unnormalized zero.
    if (!TryNorm(ref q))
      throw new EVecMatrLibError("Zero quaternion normalization");
    return q;
  }


  /// <summary>
  /// Four-component dot product; SLerp uses it as the cosine of the angle between quaternions.
  /// </summary>
  public static double q_mul_q(TQuaternion q1, TQuaternion q2) => q1.X * q2.X + q1.Y * q2.Y + q1.Z * q2.Z + q1.W * q2.W;


  /// <summary>
  /// Hamilton product with q2 on the left, q2·q1. Example: q1=i and q2=j give −k.
  /// </summary>
  public static TQuaternion q_x_q(TQuaternion q1, TQuaternion q2) => new() {
    X = q2.W * q1.X + q2.X * q1.W + q2.Y * q1.Z - q2.Z * q1.Y,
    Y = q2.W * q1.Y - q2.X * q1.Z + q2.Y * q1.W + q2.Z * q1.X,
    Z = q2.W * q1.Z + q2.X * q1.Y - q2.Y * q1.X + q2.Z * q1.W,
    W = q2.W * q1.W - q2.X * q1.X - q2.Y * q1.Y - q2.Z * q1.Z
    };


  public static TQuaternion operator*(double s, TQuaternion q) => new(
      s * q.X,
      s * q.Y,
      s * q.Z,
      s * q.W
    );

  public static TQuaternion operator+(TQuaternion q1, TQuaternion q2) => new(
      q1.X + q2.X,
      q1.Y + q2.Y,
      q1.Z + q2.Z,
      q1.W + q2.W
    );

  public static TQuaternion operator-(TQuaternion q1, TQuaternion q2) => new(
      q1.X - q2.X,
      q1.Y - q2.Y,
      q1.Z - q2.Z,
      q1.W - q2.W
    );


  /// <summary>
  /// Lerp - linear interpolation between two quaternions.
  /// </summary>
  /// <param name="t"> Weight 0...1 </param>
  public static TQuaternion Lerp(TQuaternion a, TQuaternion b, double t) {
    // Normalizes afterwards. If a and b cancel, as b = −a at t = 0.5 does, the sum is zero and
    // stays zero because TryNorm skips it.
    TQuaternion result = (1 - t) * a + t * b;
    TryNorm(ref result);
    return result;
  }


  /// <summary>
  /// Spherical linear interpolation between two quaternions.
  /// </summary>
  /// <param name="t"> Weight 0...1 </param>
  public static TQuaternion SLerp(TQuaternion a, TQuaternion b, double t) {
    TQuaternion result;
    double dot = q_mul_q(a, b);

    // q and −q are the same rotation, so flipping a makes the interpolation take the shorter way.
    if (dot < 0) {
      a = -1 * a;
      dot = -dot;
    }

    // Near-parallel inputs use Lerp because sin θ approaches 0. The slerp branch is not
    // renormalized. Example: dot 0 gives θ = π/2, and t = 0.5 gives sa = sb ≈ 0.707.
    if (dot <= 0.9995) {
      double theta = Math.Acos(dot);
      double s = 1 / Math.Sin(theta);
      double sa = Math.Sin(theta * (1 - t)) * s;
      double sb = Math.Sin(theta * t) * s;

      result = (sa * a) + (sb * b);
    }
    else
      result = Lerp(a, b, t);

    return result;
  }


  /// <summary>
  /// Unit is the identity rotation. Both are mutable static fields.
  /// </summary>
  public static TQuaternion Unit = new(0, 0, 0, 1);
  public static TQuaternion Zero = new(0, 0, 0, 0);

} // TQuaternion


public struct TComplexRotationConvention {
  public TRotationConvention Convention;
  public bool AnglesInDegrees;
  public bool MovableAxes;


  public TComplexRotationConvention(
    TRotationConvention Convention,
    bool                AnglesInDegrees,
    bool                MovableAxes
  ) {
    this.Convention = Convention;
    this.AnglesInDegrees = AnglesInDegrees;
    this.MovableAxes = MovableAxes;
  }


  /// <summary>
  /// Two byte layouts are chosen by the high bit. In both layouts a set flag bit makes its boolean
  /// false.
  /// </summary>
  public TComplexRotationConvention(byte EncodingByte) {
    int convention;

    // EncodingByte for v.1 bytes.
    if ((EncodingByte & 0x80) == 0) {
      // High bit clear: bit 0x20 clears AnglesInDegrees, bit 0x10 clears MovableAxes, and the low
      // four bits give the convention. Example: 0x23 gives AnglesInDegrees false, MovableAxes true
      // and convention 3.
      this.AnglesInDegrees = ((EncodingByte & 0x20) == 0);
      this.MovableAxes = ((EncodingByte & 0x10) == 0);
      convention = EncodingByte & 0x0F;
      this.Convention = (TRotationConvention)convention;
    }
    else {
      // High bit set: the flags move up one bit and the convention takes five bits, with values
      // over 17 falling back to XYZ. Example: 0x85 gives both flags true and convention 5.
      this.AnglesInDegrees = ((EncodingByte & 0x40) == 0);
      this.MovableAxes = ((EncodingByte & 0x20) == 0);
      convention = EncodingByte & 0x1F;
      if (convention > 17)
        this.Convention = TRotationConvention.XYZ;
      else
        this.Convention = (TRotationConvention)convention;
    }

  }


  /// <summary>
  /// True for numeric values up to 11 and from 13 to 16; 12 and 17 are not.
  /// </summary>
  public readonly bool IsAngular => (((int)this.Convention) <= 11) || ((((int)this.Convention) >= 13) && (((int)this.Convention) <= 16));

} // TComplexRotationConvention


/// <summary>
/// Holds four rotation values; nothing here interprets or normalizes them.
/// </summary>
public readonly struct TRotation {
  public double A { get; init; }
  public double B { get; init; }
  public double C { get; init; }
  public double D { get; init; }

  public override string ToString() =>  $"TRotation({A}; {B}; {C}; {D})";

  public TRotation(double A, double B, double C, double D) {
    this.A = A;
    this.B = B;
    this.C = C;
    this.D = D;
  }

} // TRotation


/// <summary>
/// Pairs a position with a TRotation.
/// </summary>
public readonly struct TLocation {
  public T3DPoint P { get; init; }
  public TRotation N { get; init; }

  public override string ToString() =>  $"TLocation(P({P.X}; {P.Y}; {P.Z}); N({N.A}; {N.B}; {N.C}; {N.D}))";


  public TLocation(double X, double Y, double Z, double A, double B, double C, double D) {
    this.P = new T3DPoint(X, Y, Z);
    this.N = new TRotation(A, B, C, D);
  }


  /// <summary>
  /// For the conventions with three values (angles, rotation vector, normal); D, which only the
  /// quaternion's W uses, is 0.
  /// </summary>
  public TLocation(double X, double Y, double Z, double A, double B, double C) : this(X, Y, Z, A, B, C, 0) {
  }


  public TLocation(T3DPoint P, TRotation N) {
    this.P = P;
    this.N = N;
  }


  public bool Equals(TLocation m) => Equals(this, m);


  public static bool Equals(TLocation m1, TLocation m2) =>  Equals(m1, m2, 1e-12);


  /// <summary>
  /// Compares the seven raw numbers one by one, so two encodings of the same orientation with
  /// different values are not equal.
  /// </summary>
  public static bool Equals(TLocation m1, TLocation m2, double tolerance) => 
    IsEqD(m1.P.X, m2.P.X, tolerance) &&
    IsEqD(m1.P.Y, m2.P.Y, tolerance) &&
    IsEqD(m1.P.Z, m2.P.Z, tolerance) &&
    IsEqD(m1.N.A, m2.N.A, tolerance) &&
    IsEqD(m1.N.B, m2.N.B, tolerance) &&
    IsEqD(m1.N.C, m2.N.C, tolerance) &&
    IsEqD(m1.N.D, m2.N.D, tolerance);

} // TLocation
