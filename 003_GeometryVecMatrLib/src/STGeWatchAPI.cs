/*
 * Declares the drawing contract of a geometry viewer: 2D and 3D primitives, curve-building calls,
 * triangle meshes, GL-style vertex calls, and format and property setters. Objects implementing
 * ISTGeWatchable draw themselves by calling these methods on the watch handed to SaveToWatch, and
 * ISTGeWatchClient adds process control and Watch entry points. VML.GeWatch returns a stub client
 * when none is assigned.
 */
using System;
using GeneralUtils.STDefLib;

namespace Geometry.VecMatrLib
{
  public interface ISTGeWatch
  {
    bool OpenObject(string Identifier);
    /// <summary>
    /// The overload with ReWrite exposes a flag the single-argument form omits; both report their
    /// outcome as a bool.
    /// </summary>
    bool OpenObject(string Identifier, bool ReWrite);
    void CloseObject();
    void StartCurve(double x, double y, string Name);
    void StopCurve(bool IsClosed);
    void CutTo(double x, double y);
    void ArcTo(double x, double y, double xc, double yc, double r);
    void Point(double x, double y, string Name);
    void Arrow(double x, double y, double tx, double ty, string Name);
    void Box(double xMin, double yMin, double xMax, double yMax, string Name);
    void SetProperty(string Name, double Value);
    void SetFormat(int Attribute, int Value);
    void Clear();
    void ClearImmediate();
    void Line(double x1, double y1, double x2, double y2, string Name);
    void Circle(double xc, double yc, double r, string Name);
    void Arc(double x1, double y1, double x2, double y2, double xc, double yc, double r, string Name);
    void LineColor(int Value);
    void LineWidth(int Value);
    //// 3D functions
    void StartCurve3d(T3DPoint p);
    void StartCurve3d(T3DPoint p, string Name);
    void StartCurve3d(double x, double y, double z, string Name);
    void StopCurve3d(bool IsClosed);
    void CutTo3d(T3DPoint p);
    void CutTo3d(double x, double y, double z);
    void ArcTo3d(T3DPoint endP, T3DPoint centerP, T3DPoint planeNormal, double radius);
    void ArcTo3d(T3DPoint middleP, T3DPoint endP);
    void Point3d(T3DPoint p, string Name);
    void Point3d(double x, double y, double z, string Name);
    void Arrow3d(double x, double y, double z, double tx, double ty, double tz, string Name);
    void Arrow3d(T3DPoint p, T3DPoint tn, string Name);
    void CoordSys(T3DMatrix cs, string Name);
    void CoordSys(T3DMatrix cs, double length, string Name);
    void StartTriangles();
    void AddTriangleVertex(double x, double y, double z);
    void SetVertexNormal(double x, double y, double z);
    void CloseTriangles();
    void Cube(double xMin, double yMin, double zMin, double xMax, double yMax, double zMax);
    void SetObjectLCS(T3DMatrix M);

    // GL functions
    void glBegin(int pType);
    void glEnd();
    void glVertex(T3DPoint p);
    void glNormal(T3DPoint p);

    bool GetFlag(string name);
  }

  public interface ISTGeWatchable
  {
    void SaveToWatch(ISTGeWatch gw);
  }

  public interface ISTGeWatchClient : ISTGeWatch
  {
    /// <summary>
    /// When a client is assigned, VML.GeWatch calls IsRunning on every read and calls Run whenever
    /// it returns false.
    /// </summary>
    bool IsRunning();
    bool Run();
    bool Run(string GeWatchPath);
    void Watch(ISTGeWatchable obj);
    void Watch(ISTGeWatchable obj, string name);
  }
}
