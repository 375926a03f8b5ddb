/*
 * Implements the drawing interface by turning each call into one or more commands on a
 * GeWatchIPCStream. Calls that draw a finished shape wrap their command in BeginObject/EndObject,
 * so it is sent at once unless an outer object is open. Start/stop pairs (OpenObject/CloseObject,
 * curves, triangle sets, glBegin/glEnd) open a level in the start call and close it in the stop
 * call, so everything between them goes out together. The 3D curve calls track the last point so
 * that arcs can be drawn as chains of straight cuts.
 */
using GeneralUtils.STDefLib;
using Geometry.VecMatrLib;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Geometry.GeWatchDNClient {
	public class STGeWatch : ISTGeWatch, IDisposable {
		private GeWatchIPCStream fGWS;
		/// <summary>
		/// End point of the current 3D curve. StartCurve3d and CutTo3d set it, and both ArcTo3d
		/// overloads read it as the arc's start; the 2D curve calls leave it unchanged.
		/// </summary>
		private T3DPoint fLastPoint;

		public STGeWatch() {
			fGWS = new GeWatchIPCStream();
		}

		~STGeWatch() {
			Dispose();
		}

		/// <summary>
		/// A second call finds fGWS null and does nothing; the finalizer also ends up here.
		/// </summary>
		public void Dispose() {
			if (fGWS != null) {
				fGWS.Dispose();
				fGWS = null;
			}
		}

		#region ISTGeWatch Members

		public bool IsGeWatchRunning() {
			return fGWS.IsGEWatchRunning();
		}
		
		public bool OpenObject(string Identifier) {
			return OpenObject(Identifier, true);
		}

		/// <summary>
		/// Opens a nesting level that stays open until the matching CloseObject. Always returns
		/// true.
		/// </summary>
		public bool OpenObject(string Identifier, bool ReWrite) {
			fGWS.BeginObject();
			fGWS.BeginWriteCommand(TGeWatchCommand.gwOpenObject);
			fGWS.WriteString(Identifier);
			fGWS.WriteBool(ReWrite);
			fGWS.EndWriteCommand();
			return true;
		}

		public void CloseObject() {
			fGWS.BeginWriteCommand(TGeWatchCommand.gwCloseObject);
			fGWS.EndWriteCommand();
			fGWS.EndObject();
		}

		/// <summary>
		/// Leaves the nesting level open until StopCurve closes it, so the CutTo and ArcTo commands
		/// in between are buffered with the curve.
		/// </summary>
		public void StartCurve(double x, double y, string Name) {
			fGWS.BeginObject();
			fGWS.BeginWriteCommand(TGeWatchCommand.gwStartCurve);
			fGWS.WriteDouble(x);
			fGWS.WriteDouble(y);
			fGWS.WriteString(Name);
			fGWS.EndWriteCommand();
		}

		public void StopCurve(bool IsClosed) {
			fGWS.BeginWriteCommand(TGeWatchCommand.gwStopCurve);
			fGWS.WriteBool(IsClosed);
			fGWS.EndWriteCommand();
			fGWS.EndObject();
		}

		public void CutTo(double x, double y) {
			fGWS.BeginWriteCommand(TGeWatchCommand.gwCutTo);
			fGWS.WriteDouble(x);
			fGWS.WriteDouble(y);
			fGWS.EndWriteCommand();
		}

		public void ArcTo(double x, double y, double xc, double yc, double r) {
			fGWS.BeginWriteCommand(TGeWatchCommand.gwArcTo);
			fGWS.WriteDouble(x);
			fGWS.WriteDouble(y);
			fGWS.WriteDouble(xc);
			fGWS.WriteDouble(yc);
			fGWS.WriteDouble(r);
			fGWS.EndWriteCommand();
		}

		public void Point(double x, double y, string Name) {
			fGWS.BeginObject();
			fGWS.BeginWriteCommand(TGeWatchCommand.gwPoint);
			fGWS.WriteDouble(x);
			fGWS.WriteDouble(y);
			fGWS.WriteString(Name);
			fGWS.EndWriteCommand();
			fGWS.EndObject();
		}

		public void Arrow(double x, double y, double tx, double ty, string Name) {
			fGWS.BeginObject();
			fGWS.BeginWriteCommand(TGeWatchCommand.gwArrow);
			fGWS.WriteDouble(x);
			fGWS.WriteDouble(y);
			fGWS.WriteDouble(tx);
			fGWS.WriteDouble(ty);
			fGWS.WriteString(Name);
			fGWS.EndWriteCommand();
			fGWS.EndObject();
		}

		public void Box(double xMin, double yMin, double xMax, double yMax, string Name) {
			fGWS.BeginObject();
			fGWS.BeginWriteCommand(TGeWatchCommand.gwBox);
			fGWS.WriteDouble(xMin);
			fGWS.WriteDouble(yMin);
			fGWS.WriteDouble(xMax);
			fGWS.WriteDouble(yMax);
			fGWS.WriteString(Name);
			fGWS.EndWriteCommand();
			fGWS.EndObject();
		}

		public void SetProperty(string Name, double Value) {
			fGWS.BeginObject();
			fGWS.BeginWriteCommand(TGeWatchCommand.gwSetProperty);
			fGWS.WriteString(Name);
			fGWS.WriteDouble(Value);
			fGWS.EndWriteCommand();
			fGWS.EndObject();
		}

		/// <summary>
		/// Unlike most drawing calls this opens no level, so the command is sent with whatever
		/// object is open, or with the next flush.
		/// </summary>
		public void SetFormat(int Attribute, int Value) {
			fGWS.BeginWriteCommand(TGeWatchCommand.gwSetFormat);
			fGWS.WriteInt(Attribute);
			fGWS.WriteInt(Value);
			fGWS.EndWriteCommand();
		}

		public void Clear() {
			fGWS.BeginObject();
			fGWS.BeginWriteCommand(TGeWatchCommand.gwClear);
			fGWS.EndWriteCommand();
			fGWS.EndObject();
		}

		public void ClearImmediate() {
			fGWS.BeginObject();
			fGWS.BeginWriteCommand(TGeWatchCommand.gwClearImmediate);
			fGWS.EndWriteCommand();
			fGWS.EndObject();
		}

		public void Line(double x1, double y1, double x2, double y2, string Name) {
			fGWS.BeginObject();
			fGWS.BeginWriteCommand(TGeWatchCommand.gwLine);
			fGWS.WriteDouble(x1);
			fGWS.WriteDouble(y1);
			fGWS.WriteDouble(x2);
			fGWS.WriteDouble(y2);
			fGWS.WriteString(Name);
			fGWS.EndWriteCommand();
			fGWS.EndObject();
		}

		public void Circle(double xc, double yc, double r, string Name) {
			fGWS.BeginObject();
			fGWS.BeginWriteCommand(TGeWatchCommand.gwCircle);
			fGWS.WriteDouble(xc);
			fGWS.WriteDouble(yc);
			fGWS.WriteDouble(r);
			fGWS.WriteString(Name);
			fGWS.EndWriteCommand();
			fGWS.EndObject();
		}

		public void Arc(double x1, double y1, double x2, double y2, double xc, double yc, double r, string Name) {
			fGWS.BeginObject();
			fGWS.BeginWriteCommand(TGeWatchCommand.gwArc);
			fGWS.WriteDouble(x1);
			fGWS.WriteDouble(y1);
			fGWS.WriteDouble(x2);
			fGWS.WriteDouble(y2);
			fGWS.WriteDouble(xc);
			fGWS.WriteDouble(yc);
			fGWS.WriteDouble(r);
			fGWS.WriteString(Name);
			fGWS.EndWriteCommand();
			fGWS.EndObject();
		}

		public void LineColor(int Value) {
			fGWS.BeginObject();
			fGWS.BeginWriteCommand(TGeWatchCommand.gwLineColor);
			fGWS.WriteInt(Value);
			fGWS.EndWriteCommand();
			fGWS.EndObject();
		}

		public void LineWidth(int Value) {
			fGWS.BeginObject();
			fGWS.BeginWriteCommand(TGeWatchCommand.gwLineWidth);
			fGWS.WriteInt(Value);
			fGWS.EndWriteCommand();
			fGWS.EndObject();
		}

		public void StartCurve3d(T3DPoint p) {
			StartCurve3d(p, "Curve.#");
		}

		public void StartCurve3d(T3DPoint p, string Name) {
			StartCurve3d(p.X, p.Y, p.Z, Name);
		}

		public void StartCurve3d(double x, double y, double z, string Name) {
			fGWS.BeginObject();
			fGWS.BeginWriteCommand(TGeWatchCommand.gwStartCurve3d);
			fGWS.WriteDouble(x);
			fGWS.WriteDouble(y);
			fGWS.WriteDouble(z);
			fGWS.WriteString(Name);
			fGWS.EndWriteCommand();
			// Stored so that a following ArcTo3d can start from this point.
			fLastPoint = new T3DPoint(x, y, z);
		}

		public void StopCurve3d(bool IsClosed) {
			fGWS.BeginWriteCommand(TGeWatchCommand.gwStopCurve3d);
			fGWS.WriteBool(IsClosed);
			fGWS.EndWriteCommand();
			fGWS.EndObject();
		}

		public void CutTo3d(T3DPoint p) {
			CutTo3d(p.X, p.Y, p.Z);
		}

		public void CutTo3d(double x, double y, double z) {
			fGWS.BeginWriteCommand(TGeWatchCommand.gwCutTo3d);
			fGWS.WriteDouble(x);
			fGWS.WriteDouble(y);
			fGWS.WriteDouble(z);
			fGWS.EndWriteCommand();
			fLastPoint = new T3DPoint(x, y, z);
		}

		/// <summary>
		/// Approximates the arc from fLastPoint to endP with CutTo3d segments. The turned angle,
		/// length/|radius|, is divided by π/12 and rounded, then one is added, with a minimum of 5.
		/// For example, a half circle of radius 10 has length 10π and angle π, giving 12 steps and
		/// so 13 segments. A radius near zero skips the formula and uses 5.
		/// </summary>
		public void ArcTo3d(T3DPoint endP, T3DPoint centerP, T3DPoint planeNormal, double radius) {
			T3DArc arc = new T3DArc(fLastPoint, endP, radius, centerP, planeNormal);
			int NumSegm = 5;
			if (!STDef.IsZeroD(radius, 1e-06)) {
				NumSegm = STDef.Round(arc.GetLength() / STDef.Abs(radius) / (Math.PI / 12)) + 1;
				if (NumSegm < 5) NumSegm = 5;
			}
			// Starts at i = 1 because the start point was already emitted; the final sample is at
			// parameter 1.
			for (int i = 1; i <= NumSegm; i++) {
				T3DPoint p = arc.GetPoint((double)i / NumSegm);
				CutTo3d(p);
			}
			// Sets the end to endP itself rather than to the last computed sample.
			fLastPoint = endP;
		}

		/// <summary>
		/// Uses the same sampling, but builds the arc through three points and takes the count from
		/// its radius Rc. For example, a quarter circle gives π/2 divided by π/12, which is 6, plus
		/// one, so 7 segments.
		/// </summary>
		public void ArcTo3d(T3DPoint middleP, T3DPoint endP) {
			T3DArc arc = T3DArc.Create(fLastPoint, middleP, endP, 1e-06);
			int NumSegm = 5;
			if (!STDef.IsZeroD(arc.Rc, 1e-06)) {
				NumSegm = STDef.Round(arc.GetLength() / STDef.Abs(arc.Rc) / (Math.PI / 12)) + 1;
				if (NumSegm < 5) NumSegm = 5;
			}
			for (int i = 1; i <= NumSegm; i++) {
				T3DPoint p = arc.GetPoint((double)i / NumSegm);
				CutTo3d(p);
			}
			fLastPoint = endP;
		}

		public void Point3d(T3DPoint p, string Name) {
			Point3d(p.X, p.Y, p.Z, Name);
		}

		public void Point3d(double x, double y, double z, string Name) {
			fGWS.BeginObject();
			fGWS.BeginWriteCommand(TGeWatchCommand.gwPoint3d);
			fGWS.WriteDouble(x);
			fGWS.WriteDouble(y);
			fGWS.WriteDouble(z);
			fGWS.WriteString(Name);
			fGWS.EndWriteCommand();
			fGWS.EndObject();
		}

		public void Arrow3d(double x, double y, double z, double tx, double ty, double tz, string Name) {
			fGWS.BeginObject();
			fGWS.BeginWriteCommand(TGeWatchCommand.gwArrow3d);
			fGWS.WriteDouble(x);
			fGWS.WriteDouble(y);
			fGWS.WriteDouble(z);
			fGWS.WriteDouble(tx);
			fGWS.WriteDouble(ty);
			fGWS.WriteDouble(tz);
			fGWS.WriteString(Name);
			fGWS.EndWriteCommand();
			fGWS.EndObject();
		}

		public void Arrow3d(T3DPoint p, T3DPoint tn, string Name) {
			Arrow3d(p.X, p.Y, p.Z, tn.X, tn.Y, tn.Z, Name);
		}

		public void CoordSys(T3DMatrix cs, string Name) {
			CoordSys(cs, 10.0, Name);
		}

		/// <summary>
		/// The outer object holds the whole frame, so all three axes are sent in one flush when it
		/// closes. Each axis gets its own nested object and colour setting, with an arrow from
		/// cs.vT along that axis vector scaled by length.
		/// </summary>
		public void CoordSys(T3DMatrix cs, double length, string Name) {
			OpenObject(Name);
			try {
				SetFormat((int)GwShowFormat.gsfArea, (int)GwShowArea.Arrow);
				// Ось Х
				OpenObject("Axis X");
				SetFormat((int)GwShowFormat.gsfColor, 0x0FF);
				Arrow3d(cs.vT, length * cs.vX, "X");
				CloseObject();
				//Ось Y
				OpenObject("Axis Y");
				SetFormat((int)GwShowFormat.gsfColor, 0x0FF00);
				Arrow3d(cs.vT, length * cs.vY, "Y");
				CloseObject();
				//Ось Z
				OpenObject("Axis Z");
				SetFormat((int)GwShowFormat.gsfColor, 0x0FF0000);
				Arrow3d(cs.vT, length * cs.vZ, "Z");
				CloseObject();
			} finally {
				CloseObject();
			}
		}

		/// <summary>
		/// Opens a level that CloseTriangles closes, so the vertices and normals in between are
		/// batched together.
		/// </summary>
		public void StartTriangles() {
			fGWS.BeginObject();
			fGWS.BeginWriteCommand(TGeWatchCommand.gwStartTriangles);
			fGWS.EndWriteCommand();
		}

		public void AddTriangleVertex(double x, double y, double z) {
			fGWS.BeginWriteCommand(TGeWatchCommand.gwAddTriangleVertex);
			fGWS.WriteDouble(x);
			fGWS.WriteDouble(y);
			fGWS.WriteDouble(z);
			fGWS.EndWriteCommand();
		}

		public void SetVertexNormal(double x, double y, double z) {
			fGWS.BeginWriteCommand(TGeWatchCommand.gwSetVertexNormal);
			fGWS.WriteDouble(x);
			fGWS.WriteDouble(y);
			fGWS.WriteDouble(z);
			fGWS.EndWriteCommand();
		}

		public void CloseTriangles() {
			fGWS.BeginWriteCommand(TGeWatchCommand.gwCloseTriangles);
			fGWS.EndWriteCommand();
			fGWS.EndObject();
		}

		public void Cube(double xMin, double yMin, double zMin, double xMax, double yMax, double zMax) {
			fGWS.BeginObject();
			fGWS.BeginWriteCommand(TGeWatchCommand.gwCube);
			fGWS.WriteDouble(xMin);
			fGWS.WriteDouble(yMin);
			fGWS.WriteDouble(zMin);
			fGWS.WriteDouble(xMax);
			fGWS.WriteDouble(yMax);
			fGWS.WriteDouble(zMax);
			fGWS.EndWriteCommand();
			fGWS.EndObject();
		}

		public void SetObjectLCS(T3DMatrix M) {
			// Writes the matrix's raw in-memory bytes after the command byte, so its field layout
			// and size form the message format.
			Stream S = fGWS.BeginWriteCommand(TGeWatchCommand.gwSetObjectLCS);
			S.Write(System.Runtime.InteropServices.MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref M, 1)));
			fGWS.EndWriteCommand();
		}

		/// <summary>
		/// Opens a level that glEnd closes; the vertex and normal commands in between are sent
		/// together.
		/// </summary>
		public void glBegin(int pType) {
			fGWS.BeginObject();
			fGWS.BeginWriteCommand(TGeWatchCommand.gwGlBegin);
			fGWS.WriteInt(pType);
			fGWS.EndWriteCommand();
		}

		public void glEnd() {
			fGWS.BeginWriteCommand(TGeWatchCommand.gwGlEnd);
			fGWS.EndWriteCommand();
			fGWS.EndObject();
		}

		public void glVertex(T3DPoint p) {
			Stream S = fGWS.BeginWriteCommand(TGeWatchCommand.gwGlVertex);
			// Sends the point's raw struct bytes, so the receiver depends on its in-memory layout.
			S.Write(System.Runtime.InteropServices.MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref p, 1)));
			fGWS.EndWriteCommand();
		}

		public void glNormal(T3DPoint p) {
			Stream S = fGWS.BeginWriteCommand(TGeWatchCommand.gwGlNormal);
			S.Write(System.Runtime.InteropServices.MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref p, 1)));
			fGWS.EndWriteCommand();
		}

		/// <summary>
		/// Always returns false and sends no request.
		/// </summary>
		public bool GetFlag(string name) {
			return false;
		}
		#endregion
	}
}
