/*
 * Tests the vector and matrix library: vector products and normalisation within tolerances, rigid
 * matrices (transform, inverse, axis-angle, quaternion, composition order, slerp), segments and
 * arcs, and conversion between locations and matrices under each rotation convention, gimbal lock
 * included. Points and matrices are compared through the two Same helpers, which use the
 * tolerance-based Equals, because == on points is exact, as VectorOperations shows.
 */
using System;
using Geometry.VecMatrLib;
using Xunit;

namespace Program.Tests
{
    public class GeometryTests
    {
        /// <summary>
        /// Absolute tolerance used by both Same helpers.
        /// </summary>
        const double Tol = 1e-9;
        static readonly T3DPoint P = new T3DPoint(1, 2, 3);

        static void Same(T3DPoint expected, T3DPoint actual) =>
            Assert.True(T3DPoint.Equals(expected, actual, Tol), $"{expected} <> {actual}");

        static void Same(T3DMatrix expected, T3DMatrix actual) =>
            Assert.True(T3DMatrix.Equals(expected, actual, Tol), $"{expected} <> {actual}");

        /// <summary>
        /// Builds a convention with angles in degrees (second argument true), so every angle the
        /// tests pass, such as 30 or 90, is read as degrees.
        /// </summary>
        static TComplexRotationConvention Deg(TRotationConvention c, bool movable) => new TComplexRotationConvention(c, true, movable);

        [Fact]
        public void VectorOperations()
        {
            // The cross product of X and Y gives Z, so the basis is right-handed.
            Same(T3DPoint.UnitZ, T3DPoint.VxV(T3DPoint.UnitX, T3DPoint.UnitY));
            // Dot product: 1*2 + 2*(-3) + 3*0 = -4.
            Assert.Equal(-4, T3DPoint.VmV(new T3DPoint(1, 2, 3), new T3DPoint(2, -3, 0)));
            Same(new T3DPoint(0.6, 0, 0.8), new T3DPoint(3, 0, 4).Norm());
            // A vector of length 1e-13 normalises to zero instead of being scaled up, and TryNorm
            // with a threshold of 1e-6 refuses a vector of length 1e-7.
            Same(T3DPoint.Zero, T3DPoint.Norm(new T3DPoint(1e-13, 0, 0)));
            var tiny = new T3DPoint(1e-7, 0, 0);
            Assert.False(T3DPoint.TryNorm(ref tiny, 1e-6));
            // A difference of 1e-7 passes the tolerant Equals at 1e-6, while == still sees two
            // different points.
            Assert.True(T3DPoint.Equals(P, P + new T3DPoint(1e-7, 0, 0), 1e-6));
            Assert.False(P == P + new T3DPoint(1e-7, 0, 0));

            // The dominant component picks the plane: for (0,0,-1) it is Z (3), with the in-plane
            // axes returned as (2,1); for (5,-1,2) it is X (1), with (2,3).
            Assert.Equal(3, T3DPoint.GetStdProjectionPlane(new T3DPoint(0, 0, -1), out int xi, out int yi));
            Assert.Equal((2, 1), (xi, yi));
            Assert.Equal(1, T3DPoint.GetStdProjectionPlane(new T3DPoint(5, -1, 2), out xi, out yi));
            Assert.Equal((2, 3), (xi, yi));

            double h = Math.Sqrt(0.5);
            // Halfway from X to Y is the 45-degree unit vector (sqrt 0.5, sqrt 0.5, 0).
            Same(new T3DPoint(h, h, 0), T3DPoint.SLerpNormal(T3DPoint.UnitX, T3DPoint.UnitY, 0.5));
            // For opposite vectors the halfway direction is not unique, so only unit length and
            // being at right angles to X are checked.
            var across = T3DPoint.SLerpNormal(T3DPoint.UnitX, -T3DPoint.UnitX, 0.5);
            Assert.Equal(1, across.Length, 9);
            Assert.Equal(0, T3DPoint.VmV(across, T3DPoint.UnitX), 9);
        }

        [Fact]
        public void MatrixOperations()
        {
            // Already unit length: 0.36 + 0.64 = 1.
            var axis = new T3DPoint(0, 0.6, 0.8);
            // Origin at P, turned 0.7 rad about the axis.
            var m = new T3DMatrix(P, axis, 0.7);
            var q = new T3DPoint(4, -1, 2);
            // GetLocalPoint undoes TransformPoint, and the product with the inverse gives the
            // identity.
            Same(q, m.GetLocalPoint(m.TransformPoint(q)));
            Same(T3DMatrix.Unit, m * m.InverseMatrix());
            Same(q, m.InverseMatrix().TransformPoint(m.TransformPoint(q)));
            // A quarter turn about Z takes the X axis to (0,1,0).
            Same(new T3DPoint(0, 1, 0), new T3DMatrix(T3DPoint.Zero, T3DPoint.UnitZ, Math.PI / 2).vX);

            // Recovers the translation, the unit axis and the angle that the matrix was built
            // from.
            m.ToAxisAngle(out var vT, out var ax, out double angle);
            Same(P, vT);
            Same(axis, ax);
            Assert.Equal(0.7, angle, 9);
            // FromAxisAngle takes the axis already scaled by the angle as a single rotation
            // vector.
            Same(m, T3DMatrix.FromAxisAngle(P, 0.7 * axis));
            Same(m, new TQuaternion(m).ToMatrix(P));
            // A half turn is checked on its own, as the quaternion's scalar part is zero there.
            T3DMatrix half = new T3DMatrix(T3DPoint.Zero, T3DPoint.UnitX, Math.PI);
            Same(half, new TQuaternion(half).ToMatrix());

            // A turn about an axis through a centre keeps the centre and turns like the axis-angle matrix.
            var r = T3DMatrix.MakeRotMatrix(0.7, 2 * axis, P);
            // The axis is passed with length 2: the centre P stays fixed and vZ matches the
            // unit-axis matrix, so the axis length does not change the turn.
            Same(P, r.TransformPoint(P));
            Same(m.vZ, r.vZ);
            // The integer axis 1 means X, as the comparison with a turn about UnitX shows; 3 below
            // means Z.
            Same(T3DMatrix.MakeRotMatrix(0.7, 1, T3DPoint.Zero), new T3DMatrix(T3DPoint.Zero, T3DPoint.UnitX, 0.7));

            // m1 * m2 maps by m1 first: shift then turn differs from turn then shift.
            var shift = T3DMatrix.MakeShiftMatrix(T3DPoint.UnitX);
            var turn = T3DMatrix.MakeRotMatrix(Math.PI / 2, 3, T3DPoint.Zero);
            // Shift first takes the origin to (1,0,0), then the quarter turn takes it to (0,1,0);
            // in the other order the turn leaves the origin in place and the shift gives (1,0,0).
            Same(new T3DPoint(0, 1, 0), (shift * turn).TransformPoint(T3DPoint.Zero));
            Same(new T3DPoint(1, 0, 0), (turn * shift).TransformPoint(T3DPoint.Zero));
            // Halfway from the identity to a quarter turn about Z is an eighth turn, pi/4.
            Same(T3DMatrix.MakeRotMatrix(Math.PI / 4, 3, T3DPoint.Zero), T3DMatrix.SLerp(T3DMatrix.Unit, turn, 0.5));

            // The frame built from a Z direction alone is right-handed and orthonormal.
            var f = new T3DMatrix(P, new T3DPoint(0.6, 0, -0.8));
            Same(f.vZ, T3DPoint.VxV(f.vX, f.vY));
            Assert.Equal(0, T3DPoint.VmV(f.vX, f.vZ), 9);
            Assert.Equal(1, f.vX.Length, 9);

            // A turn of a third about the space diagonal takes X to Y.
            Same(T3DPoint.UnitY, T3DMatrix.MakeRotMatrix(2 * Math.PI / 3, new T3DPoint(1, 1, 1), T3DPoint.Zero).TransformPoint(T3DPoint.UnitX));

            // The implicit conversion to the STTypes matrix and back keeps the matrix within Tol.
            STTypes.TST3DMatrix st = m;
            Same(m, st);
        }

        [Fact]
        public void CutGetPoint()
        {
            var cut = new T3DCut(P, new T3DPoint(3, 2, -1));
            // GetPoint is linear in its parameter: 0 gives P1 and 1 gives P2.
            Same(P, cut.GetPoint(0));
            Same(new T3DPoint(3, 2, -1), cut.GetPoint(1));
            // P + 0.25*((3,2,-1) - P) = (1,2,3) + 0.25*(2,0,-4) = (1.5,2,2).
            Same(new T3DPoint(1.5, 2, 2), cut.GetPoint(0.25));
            // A parameter beyond 1 extrapolates: (1,2,3) + 2*(2,0,-4) = (5,2,-5).
            Same(new T3DPoint(5, 2, -5), T3DCut.GetPoint(cut.P1, cut.P2, 2));
            // With these arguments the arc's midpoint is the segment's midpoint, (2,2,1).
            Same(new T3DPoint(2, 2, 1), new T3DArc(cut.P1, cut.P2, 0, P, T3DPoint.UnitZ).GetPoint(0.5));
            // Points on one line give a straight arc as long as the segment.
            Assert.Equal(5, T3DArc.Create(T3DPoint.Zero, new T3DPoint(1.5, 2, 0), new T3DPoint(3, 4, 0), 1e-6).GetLength(), 9);
        }

        [Fact]
        public void EulerAnglesGoToMatrixAndBack()
        {
            // A known rotation: fixed XYZ turns about X, then Y, then Z of the fixed frame.
            var xyz = TRotationsConverter.LocationToMatrix(new TLocation(1, 2, 3, 30, 0, 0), Deg(TRotationConvention.XYZ, false));
            // The 30 degrees become pi/6 about X, and the location's 1,2,3 becomes the centre P.
            Same(T3DMatrix.MakeRotMatrix(Math.PI / 6, 1, P), xyz);

            // Angles 30, 40 and 50 are far from gimbal lock, so each convention must give back the
            // same three angles.
            var loc = new TLocation(1, 2, 3, 30, 40, 50);
            // Walks the enum values from XYZ through ZYZ, each with both fixed and rotating axes.
            for (var c = TRotationConvention.XYZ; c <= TRotationConvention.ZYZ; c++)
                foreach (bool movable in new[] { false, true })
                {
                    var conv = Deg(c, movable);
                    var back = TRotationsConverter.MatrixToLocation(TRotationsConverter.LocationToMatrix(loc, conv), conv);
                    Assert.True(TLocation.Equals(loc, back, Tol), $"{c} movable={movable}: {back}");
                }

            // Fixed XYZ (a, b, c) is rotating ZYX (c, b, a).
            var zyx = TRotationsConverter.ConvertLocation(loc, Deg(TRotationConvention.XYZ, false), Deg(TRotationConvention.ZYX, true));
            // The angles come back in reverse order: 30,40,50 turns into 50,40,30.
            Assert.True(TLocation.Equals(new TLocation(1, 2, 3, 50, 40, 30), zyx, Tol), zyx.ToString());
        }

        [Fact]
        public void GimbalLockKeepsTheMatrix()
        {
            // With the middle angle at +-90 (0 and 180 for a repeated axis) one outer angle comes back
            // 0 (the last for rotating axes, the first for fixed) and the other carries the turn.
            for (var c = TRotationConvention.XYZ; c <= TRotationConvention.ZYZ; c++)
                foreach (bool movable in new[] { false, true })
                    foreach (double middle in c <= TRotationConvention.ZYX ? new[] { 90.0, -90.0 } : new[] { 0.0, 180.0 })
                    {
                        var conv = Deg(c, movable);
                        // Outer angles of 25 and 35 around a locked middle angle; only their
                        // combination shows in the matrix.
                        var m = TRotationsConverter.LocationToMatrix(new TLocation(0, 0, 0, 25, middle, 35), conv);
                        var back = TRotationsConverter.MatrixToLocation(m, conv);
                        Assert.Equal(0, movable ? back.N.C : back.N.A, 9);
                        // The angles may differ from those given, but they rebuild the same
                        // matrix.
                        Same(m, TRotationsConverter.LocationToMatrix(back, conv));
                    }
        }

        [Fact]
        public void OtherConventionsGoToMatrixAndBack()
        {
            // A quarter turn about Z through P.
            var quarterZ = T3DMatrix.MakeRotMatrix(Math.PI / 2, 3, P);
            var axisAngle = Deg(TRotationConvention.AxisAngle, false);
            var loc = TRotationsConverter.MatrixToLocation(quarterZ, axisAngle);
            // Axis-angle gives back the axis scaled by the angle in degrees: Z times 90 becomes
            // (0,0,90).
            Assert.True(TLocation.Equals(new TLocation(1, 2, 3, 0, 0, 90), loc, Tol), loc.ToString());
            Same(quarterZ, TRotationsConverter.LocationToMatrix(loc, axisAngle));

            var quat = Deg(TRotationConvention.QuaternionXYZW, false);
            var m = TRotationsConverter.LocationToMatrix(new TLocation(1, 2, 3, 10, -20, 30), Deg(TRotationConvention.ZXZ, true));
            loc = TRotationsConverter.MatrixToLocation(m, quat);
            // A quaternion keeps its four parts in the fields A to D, and it must have unit norm.
            Assert.Equal(1, loc.N.A * loc.N.A + loc.N.B * loc.N.B + loc.N.C * loc.N.C + loc.N.D * loc.N.D, 9);
            Same(m, TRotationsConverter.LocationToMatrix(loc, quat));

            // A tool turned upside down comes back from its two AC angles.
            var ac = Deg(TRotationConvention.AC, false);
            // A half turn about X takes the tool's Z axis to -Z.
            var upsideDown = T3DMatrix.MakeRotMatrix(Math.PI, 1, P);
            // Only vZ is compared: the two AC angles must send the Z axis back where it was.
            Same(upsideDown.vZ, TRotationsConverter.LocationToMatrix(TRotationsConverter.MatrixToLocation(upsideDown, ac), ac).vZ);

            var normal = Deg(TRotationConvention.NormalVector, false);
            loc = TRotationsConverter.MatrixToLocation(m, normal);
            // Only the normal (vZ) round-trips here as well.
            Same(m.vZ, TRotationsConverter.LocationToMatrix(loc, normal).vZ);
            // An unknown convention value such as 99 yields the identity matrix.
            Same(T3DMatrix.Unit, TRotationsConverter.LocationToMatrix(loc, Deg((TRotationConvention)99, false)));
        }

        [Fact]
        public void ConventionByteDecodes()
        {
            // The decoded fields for each byte are taken as the asserts give them; IsAngular is
            // false for the quaternion convention.
            var v1 = new TComplexRotationConvention(0x05);
            Assert.Equal((TRotationConvention.ZYX, true, true), (v1.Convention, v1.AnglesInDegrees, v1.MovableAxes));
            v1 = new TComplexRotationConvention(0x31);
            Assert.Equal((TRotationConvention.XZY, false, false), (v1.Convention, v1.AnglesInDegrees, v1.MovableAxes));
            var v2 = new TComplexRotationConvention(0xF1);
            Assert.Equal((TRotationConvention.QuaternionXYZW, false, false), (v2.Convention, v2.AnglesInDegrees, v2.MovableAxes));
            Assert.False(v2.IsAngular);
            Assert.Equal(TRotationConvention.XYZ, new TComplexRotationConvention(0x92).Convention);
        }
    }
}
