using System;
using GeneralUtils.STDefLib;

namespace Geometry.VecMatrLib
{
  // =====================================
  // ENUMERATIONS
  // =====================================
  public enum TRotationConvention
  {
    XYZ,
    XZY,
    YXZ,
    YZX,
    ZXY,
    ZYX,
    XYX,
    XZX,
    YXY,
    YZY,
    ZXZ,
    ZYZ,
    AxisAngle,
    AB,
    AC,
    BA,
    BC,
    QuaternionXYZW,
    NormalVector
  }  

  // =====================================
  // STRUCTS
  // =====================================
  public struct T3DCut
  {
    public T3DPoint P1;
    public T3DPoint P2;                                                          

    public T3DCut(
      T3DPoint startP,
      T3DPoint endP
    )
    {
      P1 = startP;
      P2 = endP;
    }

    /// <summary>
    /// Straight-line distance from P1 to P2; zero when both ends coincide.
    /// </summary>
    public double Length
    {
      get { return T3DPoint.Distance(P1, P2); }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static double GetLength(T3DPoint p1, T3DPoint p2)
    {
      return T3DPoint.Distance(p1, p2);
    }

    public T3DPoint Tangent
    {
      // Not normalized: its length equals Length, so it is the zero vector for a degenerate cut.
      get { return P2 - P1; }
    }

    public T3DPoint GetUnitTangent()
    {
      return T3DPoint.Norm(Tangent);
    }

    /// <summary>
    /// Linear interpolation: t = 0 gives P1, t = 1 gives P2, and t outside [0, 1] extrapolates
    /// along the line, e.g. t = 2 gives P2 + (P2 - P1).
    /// </summary>
    public T3DPoint GetPoint(double t)
    {
      T3DPoint res = new T3DPoint(
        (1.0 - t) * P1.X + t * P2.X,
        (1.0 - t) * P1.Y + t * P2.Y,
        (1.0 - t) * P1.Z + t * P2.Z);

      return res;
    }

    public static T3DPoint GetPoint(T3DPoint p1, T3DPoint p2, double t)
    {
      T3DPoint res = new T3DPoint(
        (1.0 - t) * p1.X + t * p2.X,
        (1.0 - t) * p1.Y + t * p2.Y,
        (1.0 - t) * p1.Z + t * p2.Z);

      return res;
    }

  }  // T3DCut

  /// <summary>
  /// Represents a circular arc in three-dimensional space. Can be treated as a local version of a helix with the help of some methods
  /// </summary>
  public struct T3DArc
  {
    /// <summary>
    /// Arc origin
    /// </summary>
    public T3DPoint P1;
    /// <summary>
    /// Arc end
    /// </summary>
    public T3DPoint P2;
    /// <summary>
    /// Arc center
    /// </summary>
    public T3DPoint Pc;
    /// <summary>
    /// Normal to the arc plane
    /// </summary>
    public T3DPoint Nc;
    /// <summary>
    /// Signed arc radius. To check that the arc is positively oriented, use condition <c>arc.Rc &gt;= 0d</c>
    /// </summary>
    public double Rc;
    /// <summary>
    /// <c>true</c> if this object is a closed curve which is a circle
    /// </summary>
    public bool IsCircle;

    /// <summary>
    /// Constructs an arc object by the start point, end point, arc radius, the arc center and arc plane normal
    /// </summary>
    public T3DArc(
      T3DPoint startP,
      T3DPoint endP,
      double radius,
      T3DPoint centerP,
      T3DPoint planeNormal
    )
    {
      P1 = startP;
      P2 = endP;
      Pc = centerP;
      Nc = planeNormal;
      Rc = radius;
      IsCircle = false;
    }

    /// <summary>
    /// Constructs a closed arc which is a circle
    /// </summary>
    /// <param name="startP">Circle start point</param>
    /// <param name="radius">Circle radius (can be negative, signum indicates the circle orientation)</param>
    /// <param name="centerP">Circle center</param>
    /// <param name="planeNormal">Normal vector to the circle plane</param>
    /// <returns>Circle arc instance</returns>
    public static T3DArc CreateCircle(
      T3DPoint startP,
      double radius,
      T3DPoint centerP,
      T3DPoint planeNormal
    )
    {
      T3DArc res;
      res.P1 = startP;
      res.P2 = startP;
      res.Pc = centerP;
      res.Nc = planeNormal;
      res.Rc = radius;
      res.IsCircle = true;
      return res;
    }

    /// <summary>
    /// Creates an arc object as a circle arc that passes three points given
    /// </summary>
    /// <param name="startP">Circle start point</param>
    /// <param name="middleP">One of the middle points</param>
    /// <param name="endP">Circle end point</param>
    /// <param name="tolerance">Numeric tolerance</param>
    /// <returns>Circle arc instance</returns>
    public static T3DArc Create(
      T3DPoint startP,
      T3DPoint middleP,
      T3DPoint endP,
      double tolerance)
    {
      // Fallback result for collinear or coincident points: Rc = 0 marks a straight segment from
      // startP to endP, which GetPoint and CalcArcLength handle as a line.
      T3DArc res;
      res.P1 = startP;
      res.P2 = endP;
      res.Pc = startP;
      res.Nc = T3DPoint.UnitZ;
      res.Rc = 0;
      res.IsCircle = false;

      // Compared against cross-product lengths, which scale with length squared, so the tolerance
      // is squared; e.g. 1e-3 becomes 1e-6.
      if (tolerance != 0.0)
        tolerance = STDef.Sqr(tolerance);
      else
        tolerance = 1e-12;

      T3DPoint U1 = middleP - startP;
      T3DPoint U2 = endP - middleP;
      T3DPoint U3 = startP - endP;
        
      // Geometric part
      res.Nc = T3DPoint.VxV(U1, U2);
      double Lx = res.Nc.Length;
      if (Lx < tolerance)
        return res;
      int maxi = 1;
      T3DPoint tmp = T3DPoint.VxV(U2, U3);
      double Lr = tmp.Length;
      if (Lr < tolerance)
        return res;
      if (Lr > Lx)
      {
        res.Nc = tmp;
        Lx = Lr;
        maxi = 2;
      }
      tmp = T3DPoint.VxV(U3, U1);
      Lr = tmp.Length;
      if (Lr < tolerance)
        return res;
      if (Lr > Lx)
      {
        res.Nc = tmp;
        Lx = Lr;
        maxi = 3;
      }
      // Lx is still the length of the chosen normal here, so this makes Nc a unit vector.
      res.Nc = 1.0 / Lx * res.Nc;
      
      // Only the two chords not used for the normal are turned into perpendicular bisectors:
      // midpoint A and in-plane direction U = chord x Nc. The centre lies where these two
      // bisectors cross.
      T3DPoint A1 = T3DPoint.Zero;
      if (maxi != 2)
      {
        A1 = startP + 0.5 * U1;
        U1 = T3DPoint.VxV(U1, res.Nc);
        U1 = T3DPoint.Norm(U1);
      }
      T3DPoint A2 = T3DPoint.Zero;
      if (maxi != 3)
      {
        A2 = middleP + 0.5 * U2;
        U2 = T3DPoint.VxV(U2, res.Nc);
        U2 = T3DPoint.Norm(U2);
      }
      T3DPoint A3 = T3DPoint.Zero;
      if (maxi != 1)
      {
        A3 = endP + 0.5 * U3;
        U3 = T3DPoint.VxV(U3, res.Nc);
        U3 = T3DPoint.Norm(U3);
      }

      if (maxi == 1)
      {  // line |A2,U2| cross line |A3,-U3|
        // The distance from A1 to bisector 2, divided by the sine of the angle between the unit
        // directions, gives how far to move along U1. The sign is lost, so both A1 + Lr*U1 and A1
        // - Lr*U1 are tried and the one closer to bisector 2 is kept.
        Lr = VML.PointRayDist(A1, A2, U2);
        Lr /= T3DPoint.VxV(U1, U2).Length;
        res.Pc = A1 + Lr * U1;
        // check other point
        Lx = VML.PointRayDist(res.Pc, A2, U2);
        tmp = A1 - Lr * U1;
        Lr = VML.PointRayDist(tmp, A2, U2);
        if (Lr < Lx)
          res.Pc = tmp;
      }
      else if (maxi == 2)
      {  // line |A3,U3| cross line |A1,U1|
        Lr = VML.PointRayDist(A2, A3, U3);
        Lr /= T3DPoint.VxV(U2, U3).Length;
        res.Pc = A2 + Lr * U2;
        // check other point
        Lx = VML.PointRayDist(res.Pc, A3, U3);
        tmp = A2 - Lr * U2;
        Lr = VML.PointRayDist(tmp, A3, U3);
        if (Lr < Lx)
          res.Pc = tmp;
      }
      else
      {  // line |A1,U1| cross line |A2,U2|
        Lr = VML.PointRayDist(A3, A1, U1);
        Lr /= T3DPoint.VxV(U3, U1).Length;
        res.Pc = A3 + Lr * U3;
        // check other point
        Lx = VML.PointRayDist(res.Pc, A1, U1);
        tmp = A3 - Lr * U3;
        Lr = VML.PointRayDist(tmp, A1, U1);
        if (Lr < Lx)
          res.Pc = tmp;
      }

      // average radius
      res.Rc = (T3DPoint.Distance(res.Pc, startP) + T3DPoint.Distance(res.Pc, middleP) + T3DPoint.Distance(res.Pc, endP)) / 3.0;
      // check arc direction
      U1 = startP - res.Pc;
      U2 = middleP - res.Pc;
      U3 = endP - res.Pc;
      // Flips Nc so that start to end turns counterclockwise about it; after this step the sign of
      // Rc alone gives the direction.
      Lr = T3DPoint.VmV(T3DPoint.VxV(U1, U3), res.Nc);
      if (Lr < 0.0)
        res.Nc = -res.Nc;
      // calc final signum
      if ((T3DPoint.VmV(T3DPoint.VxV(U1, U2), res.Nc) < 0.0) || (T3DPoint.VmV(T3DPoint.VxV(U2, U3), res.Nc) < 0.0))
        res.Rc = -res.Rc;

      return res;
    }

    /// <summary>
    /// Constructs an inverted arc copy with swapped the start and end
    /// </summary>
    /// <returns>Arc instance</returns>
    public T3DArc GetInvertedArc()
    {
      // Start and end are swapped and the radius sign flipped, so the same path is traced
      // backwards; Nc is kept.
      T3DArc res = this;
      T3DPoint P = res.P1;
      res.P1 = res.P2;
      res.P2 = P;
      res.Rc = -res.Rc;
      return res;
    }

    /// <summary>
    /// Performs the arc length calculation
    /// </summary>
    /// <returns>Arc length. If the curve is closed ( <c>IsCircle == true</c> ) then the corresponding closed curve length is returned</returns>
    public double GetLength()
    {
      return VML.CalcArcLength(
        P1,
        P2,
        Pc,
        Nc,
        Rc,
        IsCircle);
    }

    /// <summary>
    /// Calculates the internal arc point relative by its parameter value starting from the arc start point
    /// </summary>
    /// <param name="t">Parameter value from [0.0..1.0] interval to indicate a point on the arc</param>
    /// <returns>The 3D-point on the arc</returns>
    public T3DPoint GetPoint(double t)
    {
      // if this object is a straight segment
      if (Rc == 0)
        return T3DCut.GetPoint(P1, P2, t);

      // Helix model: h is the rise along Nc between the ends, and a and b are the end radii
      // projected onto the arc plane, measured from Pc.
      T3DPoint dP = P2 - P1;
      double h = T3DPoint.VmV(dP, Nc);
      T3DPoint a = VML.ProjectPointPlane(P1, Pc, Nc) - Pc;
      T3DPoint b = VML.ProjectPointPlane(P2, Pc, Nc) - Pc;
      double h0 = VML.PointPlaneDist(P1, Pc, Nc);

      dP = T3DPoint.VxV(a, b);
      double sinp = dP.Length;
      // |a x b| / Rc^2 is the sine of the swept angle, signed by turning direction and by the
      // orientation in Rc. Both sine and cosine are clamped because projected radii can differ
      // slightly from |Rc|.
      if (!STDef.IsZeroD(sinp, 1e-12))
        sinp = sinp / STDef.Sqr(Rc) * STDef.Sgn(T3DPoint.VmV(dP, Nc)) * STDef.Sgn(Rc);
      if (sinp > 1.0)
        sinp = 1.0;
      else if (sinp < -1)
        sinp = -1.0;

      double cosp = T3DPoint.VmV(a, b);
      cosp /= STDef.Sqr(Rc);
      if (cosp > 1.0)
        cosp = 1.0;
      else if (cosp < -1)
        cosp = -1.0;

      double phi = STDef.ArcTan2(sinp, cosp);
      // Maps the angle into [0, 2*Pi). A closed circle has start equal to end, so it gives phi =
      // 0, which is replaced by a full turn.
      if (phi <= -1E-12)
      {
        phi += 2 * Math.PI;
      }
      else if (STDef.IsZeroD(phi, 1E-6) && IsCircle)
        phi = 2 * Math.PI;  // special case for circle: 0 -> 2*Pi

      double sinapt0 = Math.Sin(phi * t);
      double cosapt0 = Math.Cos(phi * t);
      // b is a with a quarter turn in the direction of travel, so cos*a + sin*b rotates the start
      // radius by phi*t, while the height rises linearly from h0 to h0 + h.
      b = STDef.Sgn(Rc) * T3DPoint.VxV(Nc, a);

      return Pc + cosapt0 * a + sinapt0 * b + (h0 + t * h) * Nc;
    }

    /// <summary>
    /// Calculates the tangent vector unit at the arc point given by its parameter value
    /// </summary>
    /// <param name="t">Parameter value from [0.0..1.0] interval to indicate a point on the arc</param>
    /// <returns>3D point (unit)</returns>
    public T3DPoint GetUnitTangent(double t)
    {
      return GetUnitTangent(GetPoint(t));
    }
    /// <summary>
    /// Calculates the tangent vector unit using specified point
    /// </summary>
    /// <param name="p">3D point to use for tangent direction</param>
    /// <returns>3D point (unit)</returns>
    /// <remarks>To obtain an accrurate tangent value, the <c>p</c> point should belong to this arc</remarks>
    public T3DPoint GetUnitTangent(T3DPoint p)
    {
      // Tangent of the circle through p about Nc, reversed for negative Rc. It ignores the helix
      // rise, so it has no component along Nc.
      T3DPoint r0 = p - Pc;
      T3DPoint res = T3DPoint.VxV(Nc, r0);
      if (Rc < 0.0)
        res = -res;
      return T3DPoint.Norm(res);
    }
  } // T3DArc

  // =====================================
  // GEOMETRY FUNCTIONS
  // =====================================
  public static class VML
  {
    private static ISTGeWatchClient fGeWatch = null;

    /// <summary>
    /// Gets a watching interface for the <see cref="ISTGeWatch"/> type
    /// </summary>
    /// <returns>Watching interface</returns>
    /// <remarks>If assigned watching interface is not running then <c>Run</c> call initiated</remarks>
    public static ISTGeWatchClient GeWatch
    {
      // With nothing assigned, calls go to GeWatchStub.Singletone. An assigned client is started
      // on access if it is not already running.
      get
      {
        if (fGeWatch == null)
          return GeWatchStub.Singletone;
        else if (!fGeWatch.IsRunning())
          fGeWatch.Run();
        return fGeWatch;
      }
      set { fGeWatch = value; }
    }

    /// <summary>
    /// Checks to have a <see cref="ISTGeWatch"/> object assigned
    /// </summary>
    /// <param name="gw">Assigned geometry watch interface</param>
    /// <returns><c>true</c> if a reference to the geometry watch interface object is non-<c>null</c></returns>
    public static bool IsGeWatchAssigned(out ISTGeWatchClient gw)
    {
      // Unlike GeWatch, this neither substitutes the stub nor starts the client.
      gw = fGeWatch;
      return gw != null;
    }

    /// <summary>
    /// Constructs a 3D-point by its coordinates
    /// </summary>
    /// <param name="X">X-coordinate</param>
    /// <param name="Y">Y-coordinate</param>
    /// <param name="Z">Z-coordinate</param>
    /// <returns>T3DPoint instance</returns>
    public static T3DPoint p3d(double X, double Y, double Z)
    {
      return new T3DPoint(X, Y, Z);
    }
    /// <summary>
    /// Constructs a 3D-point by a 2D-point plus Z-coordinate
    /// </summary>
    /// <param name="p">2D-point</param>
    /// <param name="Z">Z-coordinate</param>
    /// <returns>T3DPoint instance</returns>
    public static T3DPoint p3d(T2DPoint p, double Z)
    {
      return new T3DPoint(p.X, p.Y, Z);
    }
    /// <summary>
    /// Constructs a 2D-point by its coordinates
    /// </summary>
    /// <param name="X">X-coordinate</param>
    /// <param name="Y">Y-coordinate</param>
    /// <returns>T2DPoint instance</returns>
    public static T2DPoint p2d(double X, double Y)
    {
      return new T2DPoint(X, Y);
    }

    /// <summary>
    /// Calculates the distance from a 3D-point to a 3D-line
    /// </summary>
    /// <param name="point">The 3D-point</param>
    /// <param name="lineStartPoint">Start point of the line (use any point of the line)</param>
    /// <param name="lineEndPoint">End point of the line (use any point of the line)</param>
    /// <returns>Euclidean distance</returns>
    public static double PointLineDist(T3DPoint point, T3DPoint lineStartPoint, T3DPoint lineEndPoint)
    {
      T3DPoint v = lineEndPoint - lineStartPoint;
      double len = v.Length;
      // When both line points coincide, this falls back to the point-to-point distance instead of
      // dividing by zero.
      if (STDef.IsZeroD(len, 1e-12))
        return T3DPoint.Distance(point, lineStartPoint);
      else
        return T3DPoint.VxV(point - lineStartPoint, v).Length / len;
    }
    /// <summary>
    /// Calculates the distance from a 3D-point to a 3D-ray
    /// </summary>
    /// <param name="point">The 3D-point</param>
    /// <param name="rayStartPoint">Start point of the ray</param>
    /// <param name="rayDirectionVec">Direciton vector of the ray</param>
    /// <returns>Euclidean distance</returns>
    public static double PointRayDist(T3DPoint point, T3DPoint rayStartPoint, T3DPoint rayDirectionVec)
    {
      // Equals the true distance only when rayDirectionVec has unit length; otherwise the result
      // is scaled by that length.
      return T3DPoint.VxV(point - rayStartPoint, rayDirectionVec).Length;
    }
    /// <summary>
    /// Calculates the distance from a 3D-point to a 3D-plane
    /// </summary>
    /// <param name="point">The 3D-point</param>
    /// <param name="planePoint">Plane point (use any plane point)</param>
    /// <param name="planeNormal">Plane normal</param>
    /// <returns>Euclidean distance</returns>
    /// <remarks>The result distance could be a positive or negative value depending on 
    /// that the point belongs to the outdoor or indoor of the space formed by the plane normal</remarks>
    public static double PointPlaneDist(T3DPoint point, T3DPoint planePoint, T3DPoint planeNormal)
    {
      // Signed distance, and only true when planeNormal has unit length.
      return T3DPoint.VmV(point - planePoint, planeNormal);
    }

    /// <summary>
    /// Calculates a projection of the 3D-point on the 3D-plane specified
    /// </summary>
    /// <param name="point">The point to project</param>
    /// <param name="planePoint">Any 3D-point of the plane</param>
    /// <param name="planeNormal">Normal to the plane</param>
    /// <returns>A 3D-point as a projection</returns>
    public static T3DPoint ProjectPointPlane(T3DPoint point, T3DPoint planePoint, T3DPoint planeNormal)
    {
      double dist = PointPlaneDist(point, planePoint, planeNormal);
      return point - dist * planeNormal;
    }

    /// <summary>
    /// Calculates a vector projection onto the specified plane
    /// </summary>
    /// <param name="vector">The vector to project</param>
    /// <param name="planeNormal">The normal to the projecting plane</param>
    /// <returns>The projection vector</returns>
    public static T3DPoint ProjectVectorOnPlane(T3DPoint vector, T3DPoint planeNormal)
    {
      // (n x v) x n = v - (v.n)n for a unit n, which removes the normal component of the vector.
      return T3DPoint.VxV(T3DPoint.VxV(planeNormal, vector), planeNormal);
    }

    /// <summary>
    /// Calculates the vector Z angles around axes
    /// </summary>
    /// <param name="vZ">The vector to calculate the angles for</param>
    /// <param name="axis1">If <c>axis1=1</c> then X-axis used for the first angle estaimtion else Z-axis</param>
    /// <param name="axis2">If <c>axis2=2</c> then Y-axis used for the second angle estaimtion else X-axis</param>
    /// <param name="ang1">The first calculated angle</param>
    /// <param name="ang2">The second calculated angle</param>
    /// <returns>The vZ angles calculation result</returns>
    /// <remarks>Angles are calculate by the D-H rule</remarks>
    public static bool CalcVectorAngles(T3DPoint vZ, int axis1, int axis2, out double ang1, out double ang2)
    {
      // Returns false with both angles at zero when vZ is shorter than 1e-6 or the two axis codes
      // are equal. An axis1 other than 1 or 2 throws.
      bool res = false;
      ang1 = ang2 = 0.0;
      if (!T3DPoint.TryNorm(ref vZ, 1e-6))
        return res;
      if (axis1 == axis2)
        return res;

      res = true;
      T3DPoint vP;
      double spi, cpi;
      T3DPoint tmp;
      if (axis1 == 1)
      {
        if (axis2 == 2)
        {
          // first angle incpudes projecting the "vZ" on YZ-plane by the X-axis
          vP = VML.ProjectVectorOnPlane(vZ, T3DPoint.UnitY);
          // If the projection vanishes, vZ lies along the projection normal and the second angle
          // is free, so it is fixed at 0 and the first is set from the sign.
          if (!T3DPoint.TryNorm(ref vP, 1e-6))
          {
            // if you see this line of the code then there are two possible cases:
            // 1. the vector vZ paralled to the Y-axis, then any angle around the Z-axis is fit it
            // 2. the vector vZ anti-paralled to the Y-axis, then any angle around the Z-axis is fit it
            ang1 = T3DPoint.VmV(vZ, T3DPoint.UnitY) < 0.0 ? Math.PI / 2.0 : -Math.PI / 2.0;
            ang2 = 0.0; // SPECIAL CASE: we must directly assign Pi/2 or -Pi/2 to be an answer
          }
          else
          {
            spi = T3DPoint.GetLength(T3DPoint.VxV(vP, vZ));
            cpi = T3DPoint.VmV(vP, vZ);
            ang1 = STDef.ArcTan2(spi, cpi);

            // second projection "vZ" on YZ-plane by the specified axis
            tmp = T3DPoint.VxV(T3DPoint.UnitZ, vP);
            spi = STDef.Sgn(T3DPoint.VmV(tmp, T3DPoint.UnitY)) * T3DPoint.GetLength(tmp);
            cpi = T3DPoint.VmV(T3DPoint.UnitZ, vP);
            ang2 = STDef.ArcTan2(spi, cpi);
          }
        }
        else // axis1 = 1 and axis2 = Z
        {
          vP = VML.ProjectVectorOnPlane(vZ, T3DPoint.UnitZ);
          if (!T3DPoint.TryNorm(ref vP, 1e-6))
          {
            // if you see this line of the code then there are two possible cases:
            // 1. the vector vZ paralled to the Z-axis, then any angle around the Y-axis is fit it
            // 2. the vector vZ anti-paralled to the Z-axis, then any angle around the Y-axis is fit it
            ang1 = T3DPoint.VmV(vZ, T3DPoint.UnitZ) < 0.0 ? Math.PI : 0.0;
            ang2 = 0.0; // SPECIAL CASE: we must directly assign Pi/2 or -Pi/2 to be an answer
          }
          else
          {
            spi = T3DPoint.GetLength(T3DPoint.VxV(T3DPoint.UnitZ, vZ));
            cpi = T3DPoint.VmV(T3DPoint.UnitZ, vZ);
            ang1 = STDef.ArcTan2(spi, cpi);

            tmp = T3DPoint.VxV(-T3DPoint.UnitY, vP);
            spi = STDef.Sgn(T3DPoint.VmV(tmp, T3DPoint.UnitZ)) * T3DPoint.GetLength(tmp);
            cpi = T3DPoint.VmV(-T3DPoint.UnitY, vP);
            ang2 = STDef.ArcTan2(spi, cpi);
          }
        }
      }
      else if (axis1 == 2)
      {
        if (axis2 == 1)
        {
          vP = VML.ProjectVectorOnPlane(vZ, T3DPoint.UnitX);
          if (!T3DPoint.TryNorm(ref vP, 1e-6))
          {
            ang1 = T3DPoint.VmV(vZ, T3DPoint.UnitX) < 0.0 ? Math.PI / 2.0 : -Math.PI / 2.0;
            ang2 = 0.0;
          }
          else
          {
            spi = T3DPoint.GetLength(T3DPoint.VxV(vZ, vP));
            cpi = T3DPoint.VmV(vZ, vP);
            ang1 = STDef.ArcTan2(spi, cpi);

            tmp = T3DPoint.VxV(T3DPoint.UnitZ, vP);
            spi = STDef.Sgn(T3DPoint.VmV(tmp, T3DPoint.UnitX)) * T3DPoint.GetLength(tmp);
            cpi = T3DPoint.VmV(T3DPoint.UnitZ, vP);
            ang2 = STDef.ArcTan2(spi, cpi);
          }
        }
        else  // axis is a Z-axis
        {
          vP = VML.ProjectVectorOnPlane(vZ, T3DPoint.UnitZ);
          if (!T3DPoint.TryNorm(ref vP, 1e-6))
          {
            ang1 = T3DPoint.VmV(vZ, T3DPoint.UnitZ) < 0.0 ? Math.PI : 0.0;
            ang2 = 0.0;
          }
          else
          {
            spi = T3DPoint.GetLength(T3DPoint.VxV(T3DPoint.UnitZ, vZ));
            cpi = T3DPoint.VmV(T3DPoint.UnitZ, vZ);
            ang1 = STDef.ArcTan2(spi, cpi);

            tmp = T3DPoint.VxV(T3DPoint.UnitX, vP);
            spi = STDef.Sgn(T3DPoint.VmV(tmp, T3DPoint.UnitZ)) * T3DPoint.GetLength(tmp);
            cpi = T3DPoint.VmV(T3DPoint.UnitX, vP);
            ang2 = STDef.ArcTan2(spi, cpi);
          }
        }
      }
      else
        throw new EVecMatrLibError("CalcVectorAngles: unavailable case");

      return res;
    }

    /// <summary>
    /// Both inputs must be unit vectors. Using atan2 of the cross and dot products stays accurate
    /// near 0 and Pi, where acos would lose precision. The result is in [0, Pi].
    /// </summary>
    public static double CalcUnitVecsAngle(T3DPoint v1, T3DPoint v2)
    {
      double cosf = T3DPoint.VmV(v1, v2);
      return STDef.ArcTan2(T3DPoint.VxV(v1, v2).Length, cosf);
    }
    /// <summary>
    /// Calculates the angle between two 3D-vectors
    /// </summary>
    /// <param name="v1">The first vector</param>
    /// <param name="v2">The second vector</param>
    /// <returns>An angle (in radians)</returns>
    public static double CalcVecsAngle(T3DPoint v1, T3DPoint v2)
    {
      return CalcUnitVecsAngle(v1.Norm(), v2.Norm());
    }

    /// <summary>
    /// Calculates the arc length for an both open and closed-loop curve
    /// </summary>
    /// <param name="P1">Arc start point</param>
    /// <param name="P2">Arc end point</param>
    /// <param name="Pc">Arc center</param>
    /// <param name="Nc">Arc plane normal</param>
    /// <param name="Rc">Arc signed radius</param>
    /// <param name="IsCircle">Indicates the closed-loop curve which is a full circle</param>
    /// <returns>Curve length</returns>
    public static double CalcArcLength(T3DPoint P1, T3DPoint P2, T3DPoint Pc, T3DPoint Nc, double Rc, bool IsCircle)
    {
      // Helix length is sqrt((|Rc|*phi)^2 + h^2). For example, Rc = 1, a quarter turn and h = 0
      // give Pi/2.
      double S1 = 0.0;
      
      // calc height dependent radius and take them as an one linear set
      T3DPoint dP = P2 - P1;
      double h = T3DPoint.VmV(dP, Nc);

      // For a straight segment the distance from P1 to P2 is returned and Nc is not used.
      if (Rc == 0.0)
      {   // linear cut special case
        S1 = dP.Length;
        return S1;
      }
      
      
      // calc projections onto the arc plane
      T3DPoint a = VML.ProjectPointPlane(P1, Pc, Nc) - Pc;
      T3DPoint b = VML.ProjectPointPlane(P2, Pc, Nc) - Pc;
      
      // calculate angle value
      dP = T3DPoint.VxV(a, b);
      double sinp = dP.Length;
      if (!STDef.IsZeroD(sinp, 1e-12))
        sinp = sinp / STDef.Sqr(Rc) * STDef.Sgn(T3DPoint.VmV(dP, Nc)) * STDef.Sgn(Rc);
      if (sinp > 1.0)
        sinp = 1.0;
      else if (sinp < -1)
        sinp = -1.0;
      // A circle with start equal to end has a sine near zero and counts as a full 2*Pi turn.
      if (STDef.IsZeroD(STDef.Abs(sinp), 0.0001) & IsCircle)
      {
        S1 = 2 * Math.PI;    // special case for circle
      }
      else
      {
        double cosp = T3DPoint.VmV(a, b) / STDef.Sqr(Rc);
        if (cosp > 1.0)
          cosp = 1.0;
        else if (cosp < -1)
          cosp = -1.0;
         
        // estimate the angle
        S1 = STDef.ArcTan2(sinp, cosp);
        // Negative angles are wrapped into [0, 2*Pi) so the length is always measured forward
        // along the arc.
        if (S1 < 0)
          S1 += 2 * Math.PI;
      }

      // calculate the helix length
      S1 = Math.Sqrt(STDef.Sqr(STDef.Abs(Rc) * S1) + STDef.Sqr(h));

      return S1;
    }
  } // VML
} // Geometry.VecMatrLib
