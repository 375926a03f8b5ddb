/*
 * Converts a pose between rotation conventions by way of a frame matrix made of a translation vT
 * and three axis vectors vX, vY and vZ. LocationToMatrix reads the A, B, C (and D) fields of a
 * TLocation and scales them to radians when the convention is in degrees. It then dispatches on
 * the convention and its MovableAxes flag to a builder, and every Euler or tilt builder funnels
 * through CombineRotations. MatrixToLocation dispatches the other way into extractors that read
 * entries through TTransposedZeroIndex3DMatrix; the fixed-axes extractors reuse the rotating-axes
 * ones with their outputs reordered. ConvertLocation chains the two directions.
 */
using GeneralUtils.STDefLib;
using System;
using System.Runtime.CompilerServices;

namespace Geometry.VecMatrLib
{
   /// <summary>
   /// Every member is static and the class keeps no fields, so nothing carries over from one call
   /// to the next.
   /// </summary>
   public class TRotationsConverter
   {
      /// <summary>
      /// Lets each builder hand its three factor matrices to CombineRotations. The lambda captures
      /// the angles and sets the factor order, and that order is the only thing that separates one
      /// builder from another.
      /// </summary>
      private delegate void TAssignRotationsProc(out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3);

      /// <summary>
      /// The factors are multiplied as m1 * m2 * m3, and the axes of the product are wrapped with
      /// the caller's translation. Matrix products do not commute, so putting the same factors in
      /// the opposite order gives a different orientation. That reversal is exactly how a
      /// fixed-axes builder differs from the rotating-axes builder with the same letters.
      /// </summary>
      private static T3DMatrix CombineRotations(T3DPoint vT, TAssignRotationsProc AssignRotations)
      {
         // The lambda must assign all three out parameters, and it runs once per build.
         AssignRotations(out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3);
         // m1 is reused to hold the product. For the same angles, FixedAxesXYZtoMatrix ends up
         // with Rx*Ry*Rz here and RotatingAxesXYZtoMatrix with Rz*Ry*Rx.
         m1 = m1 * m2 * m3;
         // Only the axis vectors of the product are kept. Its translation is replaced by vT, and
         // the assembled frame goes through T3DMatrix.Refine before it is returned.
         return T3DMatrix.Refine(new T3DMatrix(vT, m1.vX, m1.vY, m1.vZ));
      }

      /// <summary>
      /// The factors are multiplied in argument order, Rx * Ry * Rz. That is the same product
      /// RotatingAxesZYXtoMatrix builds from the angles listed as (Rz, Ry, Rx), and
      /// MatrixToFixedAxesXYZ relies on that match when it delegates to MatrixToRotatingAxesZYX.
      /// </summary>
      private static T3DMatrix FixedAxesXYZtoMatrix(double Rx, double Ry, double Rz, T3DPoint vT)
      {
         // used in KUKA    0 <= A <= 2Pi,    B:2Pi, 0 <= C <= 2Pi
         // used in Fanuc   -180 <= W <= 180, -90 <= P <= 90, -180 <= R <= 180
         // used in Siemens -Pi <= A <= Pi,   -Pi/2 <= B <= Pi/2, -Pi <= -C <= Pi

         return CombineRotations(vT, (out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3) =>
         {
            m1 = T3DMatrix.MakeRotMatrix(Rx, 1, T3DPoint.Zero);// !!!! 1 = X
            m2 = T3DMatrix.MakeRotMatrix(Ry, 2, T3DPoint.Zero);// !!!! 2 = Y
            m3 = T3DMatrix.MakeRotMatrix(Rz, 3, T3DPoint.Zero);// !!!! 3 = Z
         });
      }

      /// <summary>
      /// Product Rx * Rz * Ry. The parameters are listed in sequence order, so LocationToMatrix
      /// passes A as Rx, B as Rz and C as Ry. The result equals RotatingAxesYZXtoMatrix given (Ry,
      /// Rz, Rx).
      /// </summary>
      private static T3DMatrix FixedAxesXZYtoMatrix(double Rx, double Rz, double Ry, T3DPoint vT)
      {
         return CombineRotations(vT, (out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3) =>
         {
            m1 = T3DMatrix.MakeRotMatrix(Rx, 1, T3DPoint.Zero);// !!!! 1 = X
            m2 = T3DMatrix.MakeRotMatrix(Rz, 3, T3DPoint.Zero);// !!!! 3 = Z
            m3 = T3DMatrix.MakeRotMatrix(Ry, 2, T3DPoint.Zero);// !!!! 2 = Y
         });
      }

      /// <summary>
      /// Product Ry * Rx * Rz, which equals RotatingAxesZXYtoMatrix given (Rz, Rx, Ry).
      /// MatrixToFixedAxesYXZ uses that pairing in the other direction.
      /// </summary>
      private static T3DMatrix FixedAxesYXZtoMatrix(double Ry, double Rx, double Rz, T3DPoint vT)
      {
         return CombineRotations(vT, (out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3) =>
         {
            m1 = T3DMatrix.MakeRotMatrix(Ry, 2, T3DPoint.Zero);// !!!! 2 = Y
            m2 = T3DMatrix.MakeRotMatrix(Rx, 1, T3DPoint.Zero);// !!!! 1 = X
            m3 = T3DMatrix.MakeRotMatrix(Rz, 3, T3DPoint.Zero);// !!!! 3 = Z
         });
      }

      /// <summary>
      /// Product Ry * Rz * Rx, which equals RotatingAxesXZYtoMatrix given (Rx, Rz, Ry).
      /// MatrixToFixedAxesYZX uses that pairing in the other direction.
      /// </summary>
      private static T3DMatrix FixedAxesYZXtoMatrix(double Ry, double Rz, double Rx, T3DPoint vT)
      {
         return CombineRotations(vT, (out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3) =>
         {
            m1 = T3DMatrix.MakeRotMatrix(Ry, 2, T3DPoint.Zero);// !!!! 2 = Y
            m2 = T3DMatrix.MakeRotMatrix(Rz, 3, T3DPoint.Zero);// !!!! 3 = Z
            m3 = T3DMatrix.MakeRotMatrix(Rx, 1, T3DPoint.Zero);// !!!! 1 = X
         });
      }

      /// <summary>
      /// Product Rz * Rx * Ry, which equals RotatingAxesYXZtoMatrix given (Ry, Rx, Rz).
      /// MatrixToFixedAxesZXY uses that pairing in the other direction.
      /// </summary>
      private static T3DMatrix FixedAxesZXYtoMatrix(double Rz, double Rx, double Ry, T3DPoint vT)
      {
         return CombineRotations(vT, (out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3) =>
         {
            m1 = T3DMatrix.MakeRotMatrix(Rz, 3, T3DPoint.Zero);// !!!! 3 = Z
            m2 = T3DMatrix.MakeRotMatrix(Rx, 1, T3DPoint.Zero);// !!!! 1 = X
            m3 = T3DMatrix.MakeRotMatrix(Ry, 2, T3DPoint.Zero);// !!!! 2 = Y
         });
      }

      /// <summary>
      /// Product Rz * Ry * Rx, which equals RotatingAxesXYZtoMatrix given (Rx, Ry, Rz).
      /// MatrixToFixedAxesZYX uses that pairing in the other direction.
      /// </summary>
      private static T3DMatrix FixedAxesZYXtoMatrix(double Rz, double Ry, double Rx, T3DPoint vT)
      {
         return CombineRotations(vT, (out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3) =>
         {
            m1 = T3DMatrix.MakeRotMatrix(Rz, 3, T3DPoint.Zero);// !!!! 3 = Z
            m2 = T3DMatrix.MakeRotMatrix(Ry, 2, T3DPoint.Zero);// !!!! 2 = Y
            m3 = T3DMatrix.MakeRotMatrix(Rx, 1, T3DPoint.Zero);// !!!! 1 = X
         });
      }

      /// <summary>
      /// The first and last factors turn about the same axis, but the two angles are not
      /// interchangeable because the Y factor sits between them. The product is Rx0 * Ry * Rx1, so
      /// this gives the same matrix as RotatingAxesXYXtoMatrix with the outer angles swapped.
      /// </summary>
      private static T3DMatrix FixedAxesXYXtoMatrix(double Rx0, double Ry, double Rx1, T3DPoint vT)
      {
         return CombineRotations(vT, (out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3) =>
         {
            m1 = T3DMatrix.MakeRotMatrix(Rx0, 1, T3DPoint.Zero);// !!!! 1 = X
            m2 = T3DMatrix.MakeRotMatrix(Ry, 2, T3DPoint.Zero);// !!!! 2 = Y
            m3 = T3DMatrix.MakeRotMatrix(Rx1, 1, T3DPoint.Zero);// !!!! 1 = X
         });
      }

      /// <summary>
      /// Product Rx0 * Rz * Rx1. Swapping Rx0 and Rx1 gives the rotating-axes XZX result.
      /// </summary>
      private static T3DMatrix FixedAxesXZXtoMatrix(double Rx0, double Rz, double Rx1, T3DPoint vT)
      {
         return CombineRotations(vT, (out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3) =>
         {
            m1 = T3DMatrix.MakeRotMatrix(Rx0, 1, T3DPoint.Zero);// !!!! 1 = X
            m2 = T3DMatrix.MakeRotMatrix(Rz, 3, T3DPoint.Zero); // !!!! 3 = Z
            m3 = T3DMatrix.MakeRotMatrix(Rx1, 1, T3DPoint.Zero);// !!!! 1 = X
         });
      }

      /// <summary>
      /// Product Ry0 * Rx * Ry1. Swapping Ry0 and Ry1 gives the rotating-axes YXY result.
      /// </summary>
      private static T3DMatrix FixedAxesYXYtoMatrix(double Ry0, double Rx, double Ry1, T3DPoint vT)
      {
         return CombineRotations(vT, (out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3) =>
         {
            m1 = T3DMatrix.MakeRotMatrix(Ry0, 2, T3DPoint.Zero);// !!!! 2 = Y
            m2 = T3DMatrix.MakeRotMatrix(Rx, 1, T3DPoint.Zero); // !!!! 1 = X
            m3 = T3DMatrix.MakeRotMatrix(Ry1, 2, T3DPoint.Zero);// !!!! 2 = Y
         });
      }

      /// <summary>
      /// Product Ry0 * Rz * Ry1. Swapping Ry0 and Ry1 gives the rotating-axes YZY result.
      /// </summary>
      private static T3DMatrix FixedAxesYZYtoMatrix(double Ry0, double Rz, double Ry1, T3DPoint vT)
      {
         return CombineRotations(vT, (out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3) =>
         {
            m1 = T3DMatrix.MakeRotMatrix(Ry0, 2, T3DPoint.Zero);// !!!! 2 = Y
            m2 = T3DMatrix.MakeRotMatrix(Rz, 3, T3DPoint.Zero); // !!!! 3 = Z
            m3 = T3DMatrix.MakeRotMatrix(Ry1, 2, T3DPoint.Zero);// !!!! 2 = Y
         });
      }

      /// <summary>
      /// Product Rz0 * Rx * Rz1. Swapping Rz0 and Rz1 gives the rotating-axes ZXZ result.
      /// </summary>
      private static T3DMatrix FixedAxesZXZtoMatrix(double Rz0, double Rx, double Rz1, T3DPoint vT)
      {
         return CombineRotations(vT, (out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3) =>
         {
            m1 = T3DMatrix.MakeRotMatrix(Rz0, 3, T3DPoint.Zero);// !!!! 3 = Z
            m2 = T3DMatrix.MakeRotMatrix(Rx, 1, T3DPoint.Zero); // !!!! 1 = X
            m3 = T3DMatrix.MakeRotMatrix(Rz1, 3, T3DPoint.Zero);// !!!! 3 = Z
         });
      }

      /// <summary>
      /// Product Rz0 * Ry * Rz1. Swapping Rz0 and Rz1 gives the rotating-axes ZYZ result.
      /// </summary>
      private static T3DMatrix FixedAxesZYZtoMatrix(double Rz0, double Ry, double Rz1, T3DPoint vT)
      {
         return CombineRotations(vT, (out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3) =>
         {
            m1 = T3DMatrix.MakeRotMatrix(Rz0, 3, T3DPoint.Zero);// !!!! 3 = Z
            m2 = T3DMatrix.MakeRotMatrix(Ry, 2, T3DPoint.Zero); // !!!! 2 = Y
            m3 = T3DMatrix.MakeRotMatrix(Rz1, 3, T3DPoint.Zero);// !!!! 3 = Z
         });
      }

      /// <summary>
      /// The angles are listed as (Rx, Ry, Rz) but multiplied in reverse, Rz * Ry * Rx.
      /// LocationToMatrix calls this builder when MovableAxes is set, and also for the AB tilt
      /// convention with Rz = 0.
      /// </summary>
      private static T3DMatrix RotatingAxesXYZtoMatrix(double Rx, double Ry, double Rz, T3DPoint vT)
      {
         return CombineRotations(vT, (out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3) =>
         {
            m1 = T3DMatrix.MakeRotMatrix(Rz, 3, T3DPoint.Zero);// !!!! 3 = Z
            m2 = T3DMatrix.MakeRotMatrix(Ry, 2, T3DPoint.Zero);// !!!! 2 = Y
            m3 = T3DMatrix.MakeRotMatrix(Rx, 1, T3DPoint.Zero);// !!!! 1 = X
         });
      }

      /// <summary>
      /// Angles come in as (Rx, Rz, Ry) and are multiplied in reverse, Ry * Rz * Rx. The AC tilt
      /// convention also calls this builder, with Ry = 0.
      /// </summary>
      private static T3DMatrix RotatingAxesXZYtoMatrix(double Rx, double Rz, double Ry, T3DPoint vT)
      {
         return CombineRotations(vT, (out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3) =>
         {
            m1 = T3DMatrix.MakeRotMatrix(Ry, 2, T3DPoint.Zero);// !!!! 2 = Y
            m2 = T3DMatrix.MakeRotMatrix(Rz, 3, T3DPoint.Zero);// !!!! 3 = Z
            m3 = T3DMatrix.MakeRotMatrix(Rx, 1, T3DPoint.Zero);// !!!! 1 = X
         });
      }

      /// <summary>
      /// Angles come in as (Ry, Rx, Rz) and are multiplied in reverse, Rz * Rx * Ry. The BA tilt
      /// convention also calls this builder, with Rz = 0.
      /// </summary>
      private static T3DMatrix RotatingAxesYXZtoMatrix(double Ry, double Rx, double Rz, T3DPoint vT)
      {
         return CombineRotations(vT, (out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3) =>
         {
            m1 = T3DMatrix.MakeRotMatrix(Rz, 3, T3DPoint.Zero);// !!!! 3 = Z
            m2 = T3DMatrix.MakeRotMatrix(Rx, 1, T3DPoint.Zero);// !!!! 1 = X
            m3 = T3DMatrix.MakeRotMatrix(Ry, 2, T3DPoint.Zero);// !!!! 2 = Y
         });
      }

      /// <summary>
      /// Angles come in as (Ry, Rz, Rx) and are multiplied in reverse, Rx * Rz * Ry. The BC tilt
      /// convention also calls this builder, with Rx = 0.
      /// </summary>
      private static T3DMatrix RotatingAxesYZXtoMatrix(double Ry, double Rz, double Rx, T3DPoint vT)
      {
         return CombineRotations(vT, (out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3) =>
         {
            m1 = T3DMatrix.MakeRotMatrix(Rx, 1, T3DPoint.Zero);// !!!! 1 = X
            m2 = T3DMatrix.MakeRotMatrix(Rz, 3, T3DPoint.Zero);// !!!! 3 = Z
            m3 = T3DMatrix.MakeRotMatrix(Ry, 2, T3DPoint.Zero);// !!!! 2 = Y
         });
      }

      /// <summary>
      /// Angles come in as (Rz, Rx, Ry) and are multiplied in reverse, Ry * Rx * Rz.
      /// </summary>
      private static T3DMatrix RotatingAxesZXYtoMatrix(double Rz, double Rx, double Ry, T3DPoint vT)
      {
         return CombineRotations(vT, (out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3) =>
         {
            m1 = T3DMatrix.MakeRotMatrix(Ry, 2, T3DPoint.Zero);// !!!! 2 = Y
            m2 = T3DMatrix.MakeRotMatrix(Rx, 1, T3DPoint.Zero);// !!!! 1 = X
            m3 = T3DMatrix.MakeRotMatrix(Rz, 3, T3DPoint.Zero);// !!!! 3 = Z
         });
      }

      /// <summary>
      /// Angles come in as (Rz, Ry, Rx) and are multiplied in reverse, Rx * Ry * Rz, which is the
      /// same product as FixedAxesXYZtoMatrix.
      /// </summary>
      private static T3DMatrix RotatingAxesZYXtoMatrix(double Rz, double Ry, double Rx, T3DPoint vT)
      {
         return CombineRotations(vT, (out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3) =>
         {
            m1 = T3DMatrix.MakeRotMatrix(Rx, 1, T3DPoint.Zero);// !!!! 1 = X
            m2 = T3DMatrix.MakeRotMatrix(Ry, 2, T3DPoint.Zero);// !!!! 2 = Y
            m3 = T3DMatrix.MakeRotMatrix(Rz, 3, T3DPoint.Zero);// !!!! 3 = Z
         });
      }

      /// <summary>
      /// Product Rx1 * Ry * Rx0, the mirror of the fixed-axes builder. So RotatingAxesXYX(a, b, c)
      /// equals FixedAxesXYX(c, b, a), and MatrixToFixedAxesXYX undoes that swap on the way back.
      /// </summary>
      private static T3DMatrix RotatingAxesXYXtoMatrix(double Rx0, double Ry, double Rx1, T3DPoint vT)
      {
         return CombineRotations(vT, (out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3) =>
         {
            m1 = T3DMatrix.MakeRotMatrix(Rx1, 1, T3DPoint.Zero);// !!!! 1 = X
            m2 = T3DMatrix.MakeRotMatrix(Ry, 2, T3DPoint.Zero);// !!!! 2 = Y
            m3 = T3DMatrix.MakeRotMatrix(Rx0, 1, T3DPoint.Zero);// !!!! 1 = X
         });
      }

      /// <summary>
      /// Product Rx1 * Rz * Rx0, the mirror of FixedAxesXZXtoMatrix.
      /// </summary>
      private static T3DMatrix RotatingAxesXZXtoMatrix(double Rx0, double Rz, double Rx1, T3DPoint vT)
      {
         return CombineRotations(vT, (out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3) =>
         {
            m1 = T3DMatrix.MakeRotMatrix(Rx1, 1, T3DPoint.Zero);// !!!! 1 = X
            m2 = T3DMatrix.MakeRotMatrix(Rz, 3, T3DPoint.Zero);// !!!! 3 = Z
            m3 = T3DMatrix.MakeRotMatrix(Rx0, 1, T3DPoint.Zero);// !!!! 1 = X
         });
      }

      /// <summary>
      /// Product Ry1 * Rx * Ry0, the mirror of FixedAxesYXYtoMatrix.
      /// </summary>
      private static T3DMatrix RotatingAxesYXYtoMatrix(double Ry0, double Rx, double Ry1, T3DPoint vT)
      {
         return CombineRotations(vT, (out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3) =>
         {
            m1 = T3DMatrix.MakeRotMatrix(Ry1, 2, T3DPoint.Zero);// !!!! 2 = Y
            m2 = T3DMatrix.MakeRotMatrix(Rx, 1, T3DPoint.Zero);// !!!! 1 = X
            m3 = T3DMatrix.MakeRotMatrix(Ry0, 2, T3DPoint.Zero);// !!!! 2 = Y
         });
      }

      /// <summary>
      /// Product Ry1 * Rz * Ry0, the mirror of FixedAxesYZYtoMatrix.
      /// </summary>
      private static T3DMatrix RotatingAxesYZYtoMatrix(double Ry0, double Rz, double Ry1, T3DPoint vT)
      {
         return CombineRotations(vT, (out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3) =>
         {
            m1 = T3DMatrix.MakeRotMatrix(Ry1, 2, T3DPoint.Zero);// !!!! 2 = Y
            m2 = T3DMatrix.MakeRotMatrix(Rz, 3, T3DPoint.Zero); // !!!! 3 = Z
            m3 = T3DMatrix.MakeRotMatrix(Ry0, 2, T3DPoint.Zero);// !!!! 2 = Y
         });
      }

      /// <summary>
      /// Product Rz1 * Rx * Rz0, the mirror of FixedAxesZXZtoMatrix.
      /// </summary>
      private static T3DMatrix RotatingAxesZXZtoMatrix(double Rz0, double Rx, double Rz1, T3DPoint vT)
      {
         return CombineRotations(vT, (out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3) =>
         {
            m1 = T3DMatrix.MakeRotMatrix(Rz1, 3, T3DPoint.Zero);// !!!! 3 = Z
            m2 = T3DMatrix.MakeRotMatrix(Rx, 1, T3DPoint.Zero); // !!!! 1 = X
            m3 = T3DMatrix.MakeRotMatrix(Rz0, 3, T3DPoint.Zero);// !!!! 3 = Z
         });
      }

      /// <summary>
      /// Product Rz1 * Ry * Rz0, the mirror of FixedAxesZYZtoMatrix.
      /// </summary>
      private static T3DMatrix RotatingAxesZYZtoMatrix(double Rz0, double Ry, double Rz1, T3DPoint vT)
      {
         return CombineRotations(vT, (out T3DMatrix m1, out T3DMatrix m2, out T3DMatrix m3) =>
         {
            m1 = T3DMatrix.MakeRotMatrix(Rz1, 3, T3DPoint.Zero);// !!!! 3 = Z
            m2 = T3DMatrix.MakeRotMatrix(Ry, 2, T3DPoint.Zero); // !!!! 2 = Y
            m3 = T3DMatrix.MakeRotMatrix(Rz0, 3, T3DPoint.Zero);// !!!! 3 = Z
         });
      }

      /// <summary>
      /// A zero-based, read-only view of a T3DMatrix. m[i, j] is coordinate i (0 = X, 1 = Y, 2 = Z)
      /// of column j (0 = vX, 1 = vY, 2 = vZ, 3 = vT). This lets the extractors write their
      /// formulas with the axis vectors as columns.
      /// </summary>
      private struct TTransposedZeroIndex3DMatrix
      {
         public T3DMatrix matrix;
         public TTransposedZeroIndex3DMatrix(T3DMatrix m) { matrix = m; }
         /// <summary>
         /// For example, m[0, 2] is vZ.X and m[1, 3] is vT.Y. An index outside those ranges,
         /// including i = 3 or any negative value, yields 0.0 instead of throwing.
         /// </summary>
         public double this[int i, int j]
         {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
               switch (i)
               {
                  case 0:
                     switch (j)
                     {
                        case 0: return matrix.vX.X;
                        case 1: return matrix.vY.X;
                        case 2: return matrix.vZ.X;
                        case 3: return matrix.vT.X;
                        default: return 0.0;
                     }
                  case 1:
                     switch (j)
                     {
                        case 0: return matrix.vX.Y;
                        case 1: return matrix.vY.Y;
                        case 2: return matrix.vZ.Y;
                        case 3: return matrix.vT.Y;
                        default: return 0.0;
                     }
                  case 2:
                     switch (j)
                     {
                        case 0: return matrix.vX.Z;
                        case 1: return matrix.vY.Z;
                        case 2: return matrix.vZ.Z;
                        case 3: return matrix.vT.Z;
                        default: return 0.0;
                     }
               }
               // Reached only when i is not 0, 1 or 2.
               return 0.0;
            }
         }
      }

      /// <summary>
      /// Ry is taken as Asin of m[0, 2], and Rx and Rz each come from ArcTan2 of a pair of entries.
      /// MatrixToLocation calls this for XYZ with MovableAxes set, and MatrixToFixedAxesZYX reuses
      /// it with its outputs renamed.
      /// </summary>
      private static void MatrixToRotatingAxesXYZ(T3DMatrix M, out double Rx, out double Ry, out double Rz, out T3DPoint vT)
      {
         TTransposedZeroIndex3DMatrix m = new TTransposedZeroIndex3DMatrix(M);
         // The translation is copied straight through, and only the rotation columns are analysed.
         vT = M.vT;
         // The nesting has no braces, so the first else belongs to the inner test (not above -1)
         // and the second to the outer test (not below 1). Only values that pass both tolerant
         // comparisons at 1e-12 reach Math.Asin, which would return NaN outside [-1, 1].
         if (STDef.IsLtD(m[0, 2], 1.0, 1e-12))
            if (STDef.IsGtD(m[0, 2], -1.0, 1e-12))
            {
               // For example, m[0, 2] = 0.5 gives Ry = Asin(0.5) ≈ 0.5236 rad (30°). Asin keeps Ry
               // within [-π/2, π/2], so an input angle beyond ±90° comes back as a different but
               // equivalent triple.
               Ry = Math.Asin(m[0, 2]);
               // Because Ry lies strictly inside (-π/2, π/2) in this branch, cos(Ry) is positive.
               // Each entry pair therefore keeps the signs ArcTan2 needs to choose the quadrant,
               // with no division.
               Rx = STDef.ArcTan2(-m[1, 2], m[2, 2]);
               Rz = STDef.ArcTan2(-m[0, 1], m[0, 0]);
            }
            else
            {         // r02 = -1 -> cos(rot.y) = 0
               // In this gimbal case the matrix fixes only one combination of Rx and Rz. Rz is
               // therefore set to 0 and Rx carries all of that rotation, so a round trip can
               // return different Rx and Rz while describing the same orientation.
               Ry = -STDef.HalfPi;
               Rx = -STDef.ArcTan2(m[1, 0], m[1, 1]);
               Rz = 0;
            }
         else
         {         // r02 = +1 -> cos(rot.y) = 0
            // This mirrors the -1 branch: the sign in front of ArcTan2 flips together with the
            // sign of Ry.
            Ry = STDef.HalfPi;
            Rx = +STDef.ArcTan2(m[1, 0], m[1, 1]);
            Rz = 0;
         }
      }

      /// <summary>
      /// Same scheme with Rz as the middle angle, but here Rz = Asin(-m[0, 1]), so the negation
      /// matters: m[0, 1] = -0.5 gives Rz ≈ +0.5236. In the gimbal branches Ry is set to 0 and Rx
      /// carries the rotation.
      /// </summary>
      private static void MatrixToRotatingAxesXZY(T3DMatrix M, out double Rx, out double Rz, out double Ry, out T3DPoint vT)
      {
         TTransposedZeroIndex3DMatrix m = new TTransposedZeroIndex3DMatrix(M);
         vT = M.vT;
         if (STDef.IsLtD(m[0, 1], 1.0, 1e-12))
            if (STDef.IsGtD(m[0, 1], -1.0, 1e-12))
            {
               Rz = Math.Asin(-m[0, 1]);
               Rx = STDef.ArcTan2(m[2, 1], m[1, 1]);
               Ry = STDef.ArcTan2(m[0, 2], m[0, 0]);
            }
            else
            {         // r01 = -1 -> cos(rot.z) = 0
               // With m[0, 1] at -1, -m[0, 1] is 1, so Rz is +π/2 and not -π/2.
               Rz = +STDef.HalfPi;
               Rx = -STDef.ArcTan2(-m[2, 0], m[2, 2]);
               Ry = 0;
            }
         else
         {         // r01 = +1 -> cos(rot.z) = 0
            Rz = -STDef.HalfPi;
            Rx = STDef.ArcTan2(-m[2, 0], m[2, 2]);
            Ry = 0;
         }
      }

      /// <summary>
      /// The middle angle is Rx = Asin(-m[1, 2]), and Ry and Rz come from entry pairs in column 2
      /// and row 1. In the gimbal branches Rz is set to 0 and Ry carries the rotation, with its
      /// sign opposite to Rx.
      /// </summary>
      private static void MatrixToRotatingAxesYXZ(T3DMatrix M, out double Ry, out double Rx, out double Rz, out T3DPoint vT)
      {
         TTransposedZeroIndex3DMatrix m = new TTransposedZeroIndex3DMatrix(M);
         vT = M.vT;
         if (STDef.IsLtD(m[1, 2], 1.0, 1e-12))
            if (STDef.IsGtD(m[1, 2], -1.0, 1e-12))
            {
               Rx = Math.Asin(-m[1, 2]);
               Ry = STDef.ArcTan2(m[0, 2], m[2, 2]);
               Rz = STDef.ArcTan2(m[1, 0], m[1, 1]);
            }
            else
            {// r12 = -1 -> cos(rot.x) = 0
               Rx = +STDef.HalfPi;
               Ry = -STDef.ArcTan2(-m[0, 1], m[0, 0]);
               Rz = 0;
            }
         else
         {// r12 = +1 -> cos(rot.x) = 0
            Rx = -STDef.HalfPi;
            Ry = +STDef.ArcTan2(-m[0, 1], m[0, 0]);
            Rz = 0;
         }
      }

      /// <summary>
      /// The middle angle is Rz = Asin(m[1, 0]), and Ry and Rx come from column 0 and row 1. In the
      /// gimbal branches Rx is set to 0 and Ry carries the rotation.
      /// </summary>
      private static void MatrixToRotatingAxesYZX(T3DMatrix M, out double Ry, out double Rz, out double Rx, out T3DPoint vT)
      {
         TTransposedZeroIndex3DMatrix m = new TTransposedZeroIndex3DMatrix(M);
         vT = M.vT;
         if (STDef.IsLtD(m[1, 0], 1.0, 1e-12))
            if (STDef.IsGtD(m[1, 0], -1.0, 1e-12))
            {
               Rz = Math.Asin(m[1, 0]);
               Ry = STDef.ArcTan2(-m[2, 0], m[0, 0]);
               Rx = STDef.ArcTan2(-m[1, 2], m[1, 1]);
            }
            else
            {         // r10 = -1 -> cos(rot.z) = 0
               Rz = -STDef.HalfPi;
               Ry = -STDef.ArcTan2(m[2, 1], m[2, 2]);
               Rx = 0;
            }
         else
         {         // r10 = +1 -> cos(rot.z) = 0
            Rz = +STDef.HalfPi;
            Ry = +STDef.ArcTan2(m[2, 1], m[2, 2]);
            Rx = 0;
         }
      }

      /// <summary>
      /// The middle angle is Rx = Asin(m[2, 1]), and Rz and Ry come from column 1 and row 2. In the
      /// gimbal branches Ry is set to 0 and Rz carries the rotation.
      /// </summary>
      private static void MatrixToRotatingAxesZXY(T3DMatrix M, out double Rz, out double Rx, out double Ry, out T3DPoint vT)
      {
         TTransposedZeroIndex3DMatrix m = new TTransposedZeroIndex3DMatrix(M);
         vT = M.vT;
         if (STDef.IsLtD(m[2, 1], 1.0, 1e-12))
            if (STDef.IsGtD(m[2, 1], -1.0, 1e-12))
            {
               Rx = Math.Asin(m[2, 1]);
               Rz = STDef.ArcTan2(-m[0, 1], m[1, 1]);
               Ry = STDef.ArcTan2(-m[2, 0], m[2, 2]);
            }
            else
            { // r21 = -1 -> cos(rot.x) = 0
               Rx = -STDef.HalfPi;
               Rz = -STDef.ArcTan2(m[0, 2], m[0, 0]);
               Ry = 0;
            }
         else
         { // r21 = +1 -> cos(rot.x) = 0
            Rx = +STDef.HalfPi;
            Rz = +STDef.ArcTan2(m[0, 2], m[0, 0]);
            Ry = 0;
         }
      }

      /// <summary>
      /// The middle angle is Ry = Asin(-m[2, 0]), and Rz and Rx come from column 0 and row 2. In
      /// the gimbal branches Rx is set to 0 and Rz carries the rotation. MatrixToFixedAxesXYZ
      /// reuses this method.
      /// </summary>
      private static void MatrixToRotatingAxesZYX(T3DMatrix M, out double Rz, out double Ry, out double Rx, out T3DPoint vT)
      {
         TTransposedZeroIndex3DMatrix m = new TTransposedZeroIndex3DMatrix(M);
         vT = M.vT;
         if (STDef.IsLtD(m[2, 0], 1.0, 1e-12))
            if (STDef.IsGtD(m[2, 0], -1.0, 1e-12))
            {
               Ry = Math.Asin(-m[2, 0]);
               Rz = STDef.ArcTan2(m[1, 0], m[0, 0]);
               Rx = STDef.ArcTan2(m[2, 1], m[2, 2]);
            }
            else
            { // r20 = -1 -> cos(rot.y) = 0
               Ry = +STDef.HalfPi;
               Rz = -STDef.ArcTan2(-m[1, 2], m[1, 1]);
               Rx = 0;
            }
         else
         { // r20 = +1 -> cos(rot.y) = 0
            Ry = -STDef.HalfPi;
            Rz = +STDef.ArcTan2(-m[1, 2], m[1, 1]);
            Rx = 0;
         }
      }

      /// <summary>
      /// In this proper Euler sequence the middle angle comes from Acos of the diagonal entry m[0,
      /// 0], so Ry falls in [0, π] and is never negative. Rx0 is read from column 0 and Rx1 from
      /// row 0 with ArcTan2.
      /// </summary>
      private static void MatrixToRotatingAxesXYX(T3DMatrix M, out double Rx0, out double Ry, out double Rx1, out T3DPoint vT)
      {
         TTransposedZeroIndex3DMatrix m = new TTransposedZeroIndex3DMatrix(M);
         vT = M.vT;
         if (STDef.IsLtD(m[0, 0], 1.0, 1e-12))
         { // r00 < 1
            if (STDef.IsGtD(m[0, 0], -1.0, 1e-12))
            { // r00 > -1
               // For example, m[0, 0] = 0 gives Ry = π/2 and m[0, 0] = -0.5 gives Ry ≈ 2.0944
               // (120°). Since sin(Ry) > 0 inside this branch, the two ArcTan2 pairs need no sign
               // correction.
               Ry = Math.Acos(m[0, 0]);          // because r00 = cos(rot.y)
               Rx0 = STDef.ArcTan2(m[1, 0], -m[2, 0]);
               Rx1 = STDef.ArcTan2(m[0, 1], m[0, 2]);
            }
            else
            {  // r00 = -1 -> cos(rot.y) = -1,  sin(rot.y) = 0, cos(Rx0-Rx1) = -1, sin(Rx0-Rx1) = 0
               // Ry is set to exactly π rather than computed. Rx0 alone takes the rotation still
               // present in m[1, 1] and m[1, 2], with a minus sign.
               Ry = Math.PI;
               Rx0 = -STDef.ArcTan2(-m[1, 2], m[1, 1]);
               Rx1 = 0.0;    // Rx1 is not determined, so assign zero 
            }
         }
         else
         {  // r00 = 1 -> cos(rot.y) = 1,    sin(rot.y) = 0, cos(Rx0+Rx1) = 1, sin(Rx0+Rx1) = 0
            // With Ry = 0 both factors turn about X and merge into one rotation, so Rx0 gets the
            // whole angle read from m[1, 1] and m[1, 2].
            Ry = 0.0;
            Rx0 = STDef.ArcTan2(-m[1, 2], m[1, 1]);
            Rx1 = 0.0;     // Rx1 is not determined, so assign zero 
         }
      }

      /// <summary>
      /// Rz is the Acos of m[0, 0] and lies in [0, π]. Rx0 comes from column 0 and Rx1 from row 0.
      /// In both degenerate branches Rx1 is 0 and Rx0 carries the angle from m[2, 1] and m[2, 2],
      /// negated when Rz = π.
      /// </summary>
      private static void MatrixToRotatingAxesXZX(T3DMatrix M, out double Rx0, out double Rz, out double Rx1, out T3DPoint vT)
      {
         TTransposedZeroIndex3DMatrix m = new TTransposedZeroIndex3DMatrix(M);
         vT = M.vT;
         if (STDef.IsLtD(m[0, 0], 1.0, 1e-12))
         { // r00 < 1
            if (STDef.IsGtD(m[0, 0], -1.0, 1e-12))
            { // r00 > -1
               Rz = Math.Acos(m[0, 0]);          // because r00 = cos(rot.z)
               Rx0 = STDef.ArcTan2(m[2, 0], m[1, 0]);
               Rx1 = STDef.ArcTan2(m[0, 2], -m[0, 1]);
            }
            else
            {  // r00 = -1 -> cos(rot.z) = -1,  sin(rot.z) = 0, cos(Rz1+Rx0) = -1, sin(Rz1+Rx0) = 0
               Rz = Math.PI;
               Rx0 = -STDef.ArcTan2(m[2, 1], m[2, 2]);
               Rx1 = 0.0;    // Rx1 is not determined, so assign zero 
            }
         }
         else
         {  // r00 = 1 -> cos(rot.z) = 1,    sin(rot.z) = 0, cos(Rz1-Rx0) = 1, sin(Rz1-Rx0) = 0
            Rz = 0.0;
            Rx0 = +STDef.ArcTan2(m[2, 1], m[2, 2]);
            Rx1 = 0.0;                                      // Rx1 is not determined, so assign zero 
         }
      }

      /// <summary>
      /// The diagonal entry here is m[1, 1], so Rx = Acos(m[1, 1]) lies in [0, π]. Ry0 comes from
      /// column 1 and Ry1 from row 1. In both degenerate branches Ry1 is 0 and Ry0 is read from
      /// m[0, 2] and m[0, 0], negated when Rx = π.
      /// </summary>
      private static void MatrixToRotatingAxesYXY(T3DMatrix M, out double Ry0, out double Rx, out double Ry1, out T3DPoint vT)
      {
         TTransposedZeroIndex3DMatrix m = new TTransposedZeroIndex3DMatrix(M);
         vT = M.vT;
         if (STDef.IsLtD(m[1, 1], 1.0, 1e-12))
         { // r11 < 1
            if (STDef.IsGtD(m[1, 1], -1.0, 1e-12))
            { // r11 > -1
               Rx = Math.Acos(m[1, 1]);          // because r11 = cos(rot.x)
               Ry0 = STDef.ArcTan2(m[0, 1], m[2, 1]);
               Ry1 = STDef.ArcTan2(m[1, 0], -m[1, 2]);
            }
            else
            {  // r11 = -1 -> cos(rot.x) = -1,  sin(rot.x) = 0, cos(Ry0-Ry1) = -1, sin(Ry0-Ry1) = 0
               Rx = Math.PI;
               Ry0 = -STDef.ArcTan2(m[0, 2], m[0, 0]);
               Ry1 = 0.0;    // Ry1 is not determined, so assign zero 
            }
         }
         else
         {  // r11 = 1 -> cos(rot.x) = 1,    sin(rot.x) = 0, cos(Ry0+Ry1) = 1, sin(Ry0+Ry1) = 0
            Rx = 0.0;
            Ry0 = +STDef.ArcTan2(m[0, 2], m[0, 0]);
            Ry1 = 0.0;                                      // Ry1 is not determined, so assign zero 
         }
      }

      /// <summary>
      /// Rz = Acos(m[1, 1]) lies in [0, π]. Ry0 comes from column 1 and Ry1 from row 1. In both
      /// degenerate branches Ry1 is 0 and Ry0 is read from -m[2, 0] and m[2, 2], negated when Rz =
      /// π.
      /// </summary>
      private static void MatrixToRotatingAxesYZY(T3DMatrix M, out double Ry0, out double Rz, out double Ry1, out T3DPoint vT)
      {
         TTransposedZeroIndex3DMatrix m = new TTransposedZeroIndex3DMatrix(M);
         vT = M.vT;
         if (STDef.IsLtD(m[1, 1], 1.0, 1e-12))
         { // r11 < 1
            if (STDef.IsGtD(m[1, 1], -1.0, 1e-12))
            { // r11 > -1
               Rz = Math.Acos(m[1, 1]);          // because r11 = cos(rot.z)
               Ry0 = STDef.ArcTan2(m[2, 1], -m[0, 1]);
               Ry1 = STDef.ArcTan2(m[1, 2], m[1, 0]);
            }
            else
            {  // r11 = -1 -> cos(rot.z) = -1,  sin(rot.z) = 0, cos(Ry0+Ry1) = -1, sin(Ry0+Ry1) = 0
               Rz = Math.PI;
               Ry0 = -STDef.ArcTan2(-m[2, 0], m[2, 2]);
               Ry1 = 0.0;    // Ry1 is not determined, so assign zero 
            }
         }
         else
         {  // r11 = 1 -> cos(rot.z) = 1,    sin(rot.z) = 0, cos(Ry0-Ry1) = 1, sin(Ry0-Ry1) = 0
            Rz = 0.0;
            Ry0 = +STDef.ArcTan2(-m[2, 0], m[2, 2]);
            Ry1 = 0.0;                                      // Ry1 is not determined, so assign zero 
         }
      }

      /// <summary>
      /// The diagonal entry is m[2, 2], so Rx = Acos(m[2, 2]) lies in [0, π]. Rz0 comes from column
      /// 2 and Rz1 from row 2. In both degenerate branches Rz1 is 0 and Rz0 is read from -m[0, 1]
      /// and m[0, 0], negated when Rx = π.
      /// </summary>
      private static void MatrixToRotatingAxesZXZ(T3DMatrix M, out double Rz0, out double Rx, out double Rz1, out T3DPoint vT)
      {
         TTransposedZeroIndex3DMatrix m = new TTransposedZeroIndex3DMatrix(M);
         vT = M.vT;
         if (STDef.IsLtD(m[2, 2], 1.0, 1e-12))
         { // r22 < 1
            if (STDef.IsGtD(m[2, 2], -1.0, 1e-12))
            { // r22 > -1
               Rx = Math.Acos(m[2, 2]);          // because r22 = cos(rot.x)
               Rz0 = STDef.ArcTan2(m[0, 2], -m[1, 2]);
               Rz1 = STDef.ArcTan2(m[2, 0], m[2, 1]);
            }
            else
            {  // r22 = -1 -> cos(rot.x) = -1,  sin(rot.x) = 0, cos(Rz0+Rz1) = -1, sin(Rz0+Rz1) = 0
               Rx = Math.PI;
               Rz0 = -STDef.ArcTan2(-m[0, 1], m[0, 0]);
               Rz1 = 0.0;     // Rz1 is not determined, so assign zero 
            }
         }
         else
         {  // r22 = 1 -> cos(rot.x) = 1,    sin(rot.x) = 0, cos(Rz0-Rz1) = 1, sin(Rz0+Rz1) = 0
            Rx = 0.0;
            Rz0 = +STDef.ArcTan2(-m[0, 1], m[0, 0]);
            Rz1 = 0.0;                                      // Rz1 is not determined, so assign zero 
         }
      }

      /// <summary>
      /// Ry = Acos(m[2, 2]) lies in [0, π]. Rz0 comes from column 2 and Rz1 from row 2. In both
      /// degenerate branches Rz1 is 0 and Rz0 is read from m[1, 0] and m[1, 1], negated when Ry =
      /// π.
      /// </summary>
      private static void MatrixToRotatingAxesZYZ(T3DMatrix M, out double Rz0, out double Ry, out double Rz1, out T3DPoint vT)
      {
         TTransposedZeroIndex3DMatrix m = new TTransposedZeroIndex3DMatrix(M);
         vT = M.vT;
         if (STDef.IsLtD(m[2, 2], 1.0, 1e-12))
         { // r22 < 1
            if (STDef.IsGtD(m[2, 2], -1.0, 1e-12))
            { // r22 > -1
               Ry = Math.Acos(m[2, 2]);          // because r22 = cos(rot.y)
               Rz0 = STDef.ArcTan2(m[1, 2], m[0, 2]);
               Rz1 = STDef.ArcTan2(m[2, 1], -m[2, 0]);
            }
            else
            {  // r22 = -1 -> cos(rot.y) = -1,  sin(rot.y) = 0, cos(Rz0-Rz1) = -1, sin(Rz0-Rz1) = 0
               Ry = Math.PI;
               Rz0 = -STDef.ArcTan2(m[1, 0], m[1, 1]);
               Rz1 = 0.0;    // Rz1 is not determined, so assign zero 
            }
         }
         else
         {  // r22 = 1 -> cos(rot.y) = 1,    sin(rot.y) = 0, cos(Rz0-Rz1) = 1, sin(Rz0-Rz1) = 0
            Ry = 0.0;
            Rz0 = +STDef.ArcTan2(m[1, 0], m[1, 1]);
            Rz1 = 0.0;                                      // Rz1 is not determined, so assign zero 
         }
      }

      // convert matrix to XYZ rotations
      private static void MatrixToFixedAxesXYZ(T3DMatrix M, out double Rx, out double Ry, out double Rz, out T3DPoint vT)
      {
         // Fixed XYZ (Rx * Ry * Rz) is the same product as rotating ZYX with its angles listed as
         // (Rz, Ry, Rx), so each output goes into the slot of the same name. In the gimbal case
         // the called extractor zeroes Rx, which leaves Rz to carry the rotation.
         MatrixToRotatingAxesZYX(M, out Rz, out Ry, out Rx, out vT);
      }

      // convert matrix to XZY rotations
      private static void MatrixToFixedAxesXZY(T3DMatrix M, out double Rx, out double Rz, out double Ry, out T3DPoint vT)
      {
         // Fixed XZY matches rotating YZX. In the gimbal case Rx comes back 0 and Ry carries the
         // rotation.
         MatrixToRotatingAxesYZX(M, out Ry, out Rz, out Rx, out vT);
      }

      // convert matrix to YXZ rotations
      private static void MatrixToFixedAxesYXZ(T3DMatrix M, out double Ry, out double Rx, out double Rz, out T3DPoint vT)
      {
         // Fixed YXZ matches rotating ZXY. In the gimbal case Ry comes back 0 and Rz carries the
         // rotation.
         MatrixToRotatingAxesZXY(M, out Rz, out Rx, out Ry, out vT);
      }

      // convert matrix to YZX rotations
      private static void MatrixToFixedAxesYZX(T3DMatrix M, out double Ry, out double Rz, out double Rx, out T3DPoint vT)
      {
         // Fixed YZX matches rotating XZY. In the gimbal case Ry comes back 0 and Rx carries the
         // rotation.
         MatrixToRotatingAxesXZY(M, out Rx, out Rz, out Ry, out vT);
      }

      // convert matrix to ZXY rotations
      private static void MatrixToFixedAxesZXY(T3DMatrix M, out double Rz, out double Rx, out double Ry, out T3DPoint vT)
      {
         // Fixed ZXY matches rotating YXZ. In the gimbal case Rz comes back 0 and Ry carries the
         // rotation.
         MatrixToRotatingAxesYXZ(M, out Ry, out Rx, out Rz, out vT);
      }

      // convert matrix to ZYX rotations
      private static void MatrixToFixedAxesZYX(T3DMatrix M, out double Rz, out double Ry, out double Rx, out T3DPoint vT)
      {
         // Fixed ZYX matches rotating XYZ. In the gimbal case Rz comes back 0 and Rx carries the
         // rotation.
         MatrixToRotatingAxesXYZ(M, out Rx, out Ry, out Rz, out vT);
      }

      // convert matrix to XYX rotations
      private static void MatrixToFixedAxesXYX(T3DMatrix M, out double Rx0, out double Ry, out double Rx1, out T3DPoint vT)
      {
         // Swapping Rx0 and Rx1 undoes the mirrored factor order between the fixed and rotating
         // XYX builders. As a result, in the degenerate cases Rx0 is the angle set to 0 here and
         // Rx1 carries the rotation.
         MatrixToRotatingAxesXYX(M, out Rx1, out Ry, out Rx0, out vT);
      }

      // convert matrix to XZX rotations
      private static void MatrixToFixedAxesXZX(T3DMatrix M, out double Rx0, out double Rz, out double Rx1, out T3DPoint vT)
      {
         // Same outer-angle swap as for XYX, so in the degenerate cases Rx0 is 0 and Rx1 carries
         // the angle.
         MatrixToRotatingAxesXZX(M, out Rx1, out Rz, out Rx0, out vT);
      }

      // convert matrix to YXY rotations
      private static void MatrixToFixedAxesYXY(T3DMatrix M, out double Ry0, out double Rx, out double Ry1, out T3DPoint vT)
      {
         // Same outer-angle swap, so in the degenerate cases Ry0 is 0 and Ry1 carries the angle.
         MatrixToRotatingAxesYXY(M, out Ry1, out Rx, out Ry0, out vT);
      }

      // convert matrix to YZY rotations
      private static void MatrixToFixedAxesYZY(T3DMatrix M, out double Ry0, out double Rz, out double Ry1, out T3DPoint vT)
      {
         // Same outer-angle swap, so in the degenerate cases Ry0 is 0 and Ry1 carries the angle.
         MatrixToRotatingAxesYZY(M, out Ry1, out Rz, out Ry0, out vT);
      }

      // convert matrix to ZXZ rotations
      private static void MatrixToFixedAxesZXZ(T3DMatrix M, out double Rz0, out double Rx, out double Rz1, out T3DPoint vT)
      {
         // Same outer-angle swap, so in the degenerate cases Rz0 is 0 and Rz1 carries the angle.
         MatrixToRotatingAxesZXZ(M, out Rz1, out Rx, out Rz0, out vT);
      }

      // convert matrix to ZYZ rotations
      private static void MatrixToFixedAxesZYZ(T3DMatrix M, out double Rz0, out double Ry, out double Rz1, out T3DPoint vT)
      {
         // Same outer-angle swap, so in the degenerate cases Rz0 is 0 and Rz1 carries the angle.
         MatrixToRotatingAxesZYZ(M, out Rz1, out Ry, out Rz0, out vT);
      }

      /// <summary>
      /// Every conversion goes through a matrix. Even when source and target name the same
      /// convention, the angles can come back different but equivalent, for example in a gimbal
      /// case or when a middle angle lies outside the Asin or Acos range.
      /// </summary>
      public static TLocation ConvertLocation(TLocation location, TComplexRotationConvention sourceConvention, TComplexRotationConvention targetConvention)
      {
         // A source convention with no case yields the unit matrix, so the location's translation
         // and angles are lost before the target side runs.
         T3DMatrix M1 = LocationToMatrix(location, sourceConvention);
         return MatrixToLocation(M1, targetConvention);
      }

      // convert complex angle rotation to matrix using given convention
      public static T3DMatrix LocationToMatrix(TLocation location, TComplexRotationConvention convention)
      {
         // Every switch section assigns M, including default, so no initial value is needed.
         T3DMatrix M;
         double ConversionFactor;
         // With degrees, A, B and C are scaled to radians before any Euler or tilt builder sees
         // them, and likewise the axis-angle vector, so those builders receive radians in both cases.
         if (convention.AnglesInDegrees)
            ConversionFactor = STDef.DegToRad;
         else ConversionFactor = 1.0;
         // A, B and C go to the three angles in the order the sequence names them, not by axis
         // letter. For YXZ, A becomes Ry, B becomes Rx and C becomes Rz.
         switch (convention.Convention)
         {
            case TRotationConvention.XYZ:
               // MovableAxes selects the rotating-axes builder, which multiplies in reverse order.
               // So A = 10°, B = 20°, C = 30° produce Rz*Ry*Rx when it is set and Rx*Ry*Rz when it
               // is not.
               if (convention.MovableAxes) M = RotatingAxesXYZtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, ConversionFactor * location.N.C, location.P);
               else M = FixedAxesXYZtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, ConversionFactor * location.N.C, location.P);
               break;
            case TRotationConvention.XZY:
               if (convention.MovableAxes) M = RotatingAxesXZYtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, ConversionFactor * location.N.C, location.P);
               else M = FixedAxesXZYtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, ConversionFactor * location.N.C, location.P);
               break;
            case TRotationConvention.YXZ:
               if (convention.MovableAxes) M = RotatingAxesYXZtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, ConversionFactor * location.N.C, location.P);
               else M = FixedAxesYXZtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, ConversionFactor * location.N.C, location.P);
               break;
            case TRotationConvention.YZX:
               if (convention.MovableAxes) M = RotatingAxesYZXtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, ConversionFactor * location.N.C, location.P);
               else M = FixedAxesYZXtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, ConversionFactor * location.N.C, location.P);
               break;
            case TRotationConvention.ZXY:
               if (convention.MovableAxes) M = RotatingAxesZXYtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, ConversionFactor * location.N.C, location.P);
               else M = FixedAxesZXYtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, ConversionFactor * location.N.C, location.P);
               break;
            case TRotationConvention.ZYX:
               if (convention.MovableAxes) M = RotatingAxesZYXtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, ConversionFactor * location.N.C, location.P);
               else M = FixedAxesZYXtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, ConversionFactor * location.N.C, location.P);
               break;
            case TRotationConvention.XYX:
               if (convention.MovableAxes) M = RotatingAxesXYXtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, ConversionFactor * location.N.C, location.P);
               else M = FixedAxesXYXtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, ConversionFactor * location.N.C, location.P);
               break;
            case TRotationConvention.XZX:
               if (convention.MovableAxes) M = RotatingAxesXZXtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, ConversionFactor * location.N.C, location.P);
               else M = FixedAxesXZXtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, ConversionFactor * location.N.C, location.P);
               break;
            case TRotationConvention.YXY:
               if (convention.MovableAxes) M = RotatingAxesYXYtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, ConversionFactor * location.N.C, location.P);
               else M = FixedAxesYXYtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, ConversionFactor * location.N.C, location.P);
               break;
            case TRotationConvention.YZY:
               if (convention.MovableAxes) M = RotatingAxesYZYtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, ConversionFactor * location.N.C, location.P);
               else M = FixedAxesYZYtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, ConversionFactor * location.N.C, location.P);
               break;
            case TRotationConvention.ZXZ:
               if (convention.MovableAxes) M = RotatingAxesZXZtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, ConversionFactor * location.N.C, location.P);
               else M = FixedAxesZXZtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, ConversionFactor * location.N.C, location.P);
               break;
            case TRotationConvention.ZYZ:
               if (convention.MovableAxes) M = RotatingAxesZYZtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, ConversionFactor * location.N.C, location.P);
               else M = FixedAxesZYZtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, ConversionFactor * location.N.C, location.P);
               break;
            case TRotationConvention.AxisAngle:
               // (A, B, C) is treated as one vector and scaled as a whole. MatrixToLocation writes
               // the same form back, as the angle times the axis N from ToAxisAngle.
               M = T3DMatrix.FromAxisAngle(location.P, ConversionFactor * new T3DPoint(location.N.A, location.N.B, location.N.C));
               break;
            // The two-angle tilt conventions reuse rotating-axes builders with the third angle
            // fixed at 0, ignore C and ignore MovableAxes. AB sets Rx = A, Ry = B; AC sets Rx = A,
            // Rz = B; BA sets Ry = A, Rx = B; BC sets Ry = A, Rz = B.
            case TRotationConvention.AB: M = RotatingAxesXYZtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, 0.0, location.P); break;
            case TRotationConvention.AC: M = RotatingAxesXZYtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, 0.0, location.P); break;
            case TRotationConvention.BA: M = RotatingAxesYXZtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, 0.0, location.P); break;
            case TRotationConvention.BC: M = RotatingAxesYZXtoMatrix(ConversionFactor * location.N.A, ConversionFactor * location.N.B, 0.0, location.P); break;
            // A, B, C and D are passed as quaternion components without scaling, whatever
            // AnglesInDegrees says.
            case TRotationConvention.QuaternionXYZW:
               TQuaternion q = new TQuaternion(location.N.A, location.N.B, location.N.C, location.N.D);
               M = q.ToMatrix(location.P);
               break;
            // Only a vector and the translation are given, also unscaled, so the input carries no
            // rotation about that vector.
            case TRotationConvention.NormalVector:
               M = new T3DMatrix(location.P, new T3DPoint(location.N.A, location.N.B, location.N.C));
               break;
            // A convention with no case falls back to the unit matrix, and location.P is not used.
            default:
               M = T3DMatrix.Unit;
               break;
         }
         return M;
      }

      // convert matrix to complex angle using given convention
      public static TLocation MatrixToLocation(T3DMatrix matrix, TComplexRotationConvention convention)
      {
         // Assigned in every switch section, default included.
         TLocation loc;
         double ConversionFactor;
         // This is the inverse of the input scaling: 1.5708 rad × 180/π ≈ 90.0, so degree-based
         // conventions come back in degrees.
         if (convention.AnglesInDegrees)
            ConversionFactor = (180.0 / Math.PI);
         else ConversionFactor = 1.0;
         // Every Euler case follows the same pattern. MovableAxes picks the rotating or fixed
         // extractor, and the three angles are scaled and written as A, B, C.
         switch (convention.Convention)
         {
            case TRotationConvention.XYZ:
               // These locals are declared in the first section but scoped to the whole switch
               // block, so later sections reuse them. x, y and z receive the first, second and
               // third angle of the sequence, not the X, Y and Z angles. For XZY, y holds Rz and z
               // holds Ry, which matches how LocationToMatrix reads A, B, C.
               double x, y, z;
               T3DPoint vTLocation;
               if (convention.MovableAxes) MatrixToRotatingAxesXYZ(matrix, out x, out y, out z, out vTLocation);
               else MatrixToFixedAxesXYZ(matrix, out x, out y, out z, out vTLocation);
               // The translation comes first, then the three scaled angles as A, B, C.
               loc = new TLocation(vTLocation.X, vTLocation.Y, vTLocation.Z, ConversionFactor * x, ConversionFactor * y, ConversionFactor * z);
               break;
            case TRotationConvention.XZY:
               if (convention.MovableAxes) MatrixToRotatingAxesXZY(matrix, out x, out y, out z, out vTLocation);
               else MatrixToFixedAxesXZY(matrix, out x, out y, out z, out vTLocation);
               loc = new TLocation(vTLocation.X, vTLocation.Y, vTLocation.Z, ConversionFactor * x, ConversionFactor * y, ConversionFactor * z);
               break;
            case TRotationConvention.YXZ:
               if (convention.MovableAxes) MatrixToRotatingAxesYXZ(matrix, out x, out y, out z, out vTLocation);
               else MatrixToFixedAxesYXZ(matrix, out x, out y, out z, out vTLocation);
               loc = new TLocation(vTLocation.X, vTLocation.Y, vTLocation.Z, ConversionFactor * x, ConversionFactor * y, ConversionFactor * z);
               break;
            case TRotationConvention.YZX:
               if (convention.MovableAxes) MatrixToRotatingAxesYZX(matrix, out x, out y, out z, out vTLocation);
               else MatrixToFixedAxesYZX(matrix, out x, out y, out z, out vTLocation);
               loc = new TLocation(vTLocation.X, vTLocation.Y, vTLocation.Z, ConversionFactor * x, ConversionFactor * y, ConversionFactor * z);
               break;
            case TRotationConvention.ZXY:
               if (convention.MovableAxes) MatrixToRotatingAxesZXY(matrix, out x, out y, out z, out vTLocation);
               else MatrixToFixedAxesZXY(matrix, out x, out y, out z, out vTLocation);
               loc = new TLocation(vTLocation.X, vTLocation.Y, vTLocation.Z, ConversionFactor * x, ConversionFactor * y, ConversionFactor * z);
               break;
            case TRotationConvention.ZYX:
               if (convention.MovableAxes) MatrixToRotatingAxesZYX(matrix, out x, out y, out z, out vTLocation);
               else MatrixToFixedAxesZYX(matrix, out x, out y, out z, out vTLocation);
               loc = new TLocation(vTLocation.X, vTLocation.Y, vTLocation.Z, ConversionFactor * x, ConversionFactor * y, ConversionFactor * z);
               break;
            case TRotationConvention.XYX:
               if (convention.MovableAxes) MatrixToRotatingAxesXYX(matrix, out x, out y, out z, out vTLocation);
               else MatrixToFixedAxesXYX(matrix, out x, out y, out z, out vTLocation);
               loc = new TLocation(vTLocation.X, vTLocation.Y, vTLocation.Z, ConversionFactor * x, ConversionFactor * y, ConversionFactor * z);
               break;
            case TRotationConvention.XZX:
               if (convention.MovableAxes) MatrixToRotatingAxesXZX(matrix, out x, out y, out z, out vTLocation);
               else MatrixToFixedAxesXZX(matrix, out x, out y, out z, out vTLocation);
               loc = new TLocation(vTLocation.X, vTLocation.Y, vTLocation.Z, ConversionFactor * x, ConversionFactor * y, ConversionFactor * z);
               break;
            case TRotationConvention.YXY:
               if (convention.MovableAxes) MatrixToRotatingAxesYXY(matrix, out x, out y, out z, out vTLocation);
               else MatrixToFixedAxesYXY(matrix, out x, out y, out z, out vTLocation);
               loc = new TLocation(vTLocation.X, vTLocation.Y, vTLocation.Z, ConversionFactor * x, ConversionFactor * y, ConversionFactor * z);
               break;
            case TRotationConvention.YZY:
               if (convention.MovableAxes) MatrixToRotatingAxesYZY(matrix, out x, out y, out z, out vTLocation);
               else MatrixToFixedAxesYZY(matrix, out x, out y, out z, out vTLocation);
               loc = new TLocation(vTLocation.X, vTLocation.Y, vTLocation.Z, ConversionFactor * x, ConversionFactor * y, ConversionFactor * z);
               break;
            case TRotationConvention.ZXZ:
               if (convention.MovableAxes) MatrixToRotatingAxesZXZ(matrix, out x, out y, out z, out vTLocation);
               else MatrixToFixedAxesZXZ(matrix, out x, out y, out z, out vTLocation);
               loc = new TLocation(vTLocation.X, vTLocation.Y, vTLocation.Z, ConversionFactor * x, ConversionFactor * y, ConversionFactor * z);
               break;
            case TRotationConvention.ZYZ:
               if (convention.MovableAxes) MatrixToRotatingAxesZYZ(matrix, out x, out y, out z, out vTLocation);
               else MatrixToFixedAxesZYZ(matrix, out x, out y, out z, out vTLocation);
               loc = new TLocation(vTLocation.X, vTLocation.Y, vTLocation.Z, ConversionFactor * x, ConversionFactor * y, ConversionFactor * z);
               break;
            case TRotationConvention.AxisAngle:
               // The angle is scaled before it is spread over the axis. With degrees on, a quarter
               // turn about an axis N = (0, 0, 1) becomes (0, 0, 90) as A, B, C.
               matrix.ToAxisAngle(out vTLocation, out T3DPoint N, out double angle);
               angle = ConversionFactor * angle;
               loc = new TLocation(vTLocation.X, vTLocation.Y, vTLocation.Z, angle * N.X, angle * N.Y, angle * N.Z);
               break;
            case TRotationConvention.AB:
               // Only vZ is passed to VML.CalcVectorAngles, so frames that differ only by a spin
               // about vZ give the same two angles. C is always 0.0, and the translation is read
               // from matrix.vT directly.
               VML.CalcVectorAngles(matrix.vZ, 1, 2, out x, out y);
               loc = new TLocation(matrix.vT.X, matrix.vT.Y, matrix.vT.Z, ConversionFactor * x, ConversionFactor * y, 0.0);
               break;
            case TRotationConvention.AC:
               VML.CalcVectorAngles(matrix.vZ, 1, 3, out x, out y);
               loc = new TLocation(matrix.vT.X, matrix.vT.Y, matrix.vT.Z, ConversionFactor * x, ConversionFactor * y, 0.0);
               break;
            case TRotationConvention.BA:
               VML.CalcVectorAngles(matrix.vZ, 2, 1, out x, out y);
               loc = new TLocation(matrix.vT.X, matrix.vT.Y, matrix.vT.Z, ConversionFactor * x, ConversionFactor * y, 0.0);
               break;
            case TRotationConvention.BC:
               VML.CalcVectorAngles(matrix.vZ, 2, 3, out x, out y);
               loc = new TLocation(matrix.vT.X, matrix.vT.Y, matrix.vT.Z, ConversionFactor * x, ConversionFactor * y, 0.0);
               break;
            case TRotationConvention.QuaternionXYZW:
               // The quaternion components are written without scaling, whatever AnglesInDegrees
               // says. The seven-value TLocation constructor carries the fourth component.
               TQuaternion q = new TQuaternion(matrix);
               loc = new TLocation(matrix.vT.X, matrix.vT.Y, matrix.vT.Z, q.X, q.Y, q.Z, q.W);
               break;
            case TRotationConvention.NormalVector:
               // vZ is written unscaled as A, B, C, and vX and vY are discarded.
               loc = new TLocation(matrix.vT.X, matrix.vT.Y, matrix.vT.Z, matrix.vZ.X, matrix.vZ.Y, matrix.vZ.Z);
               break;
            default:
               // A convention with no case gives a default-constructed TLocation, so neither the
               // translation nor the rotation of the matrix is kept.
               loc = new TLocation();
               break;
            }
         return loc;
      }
   }
}
