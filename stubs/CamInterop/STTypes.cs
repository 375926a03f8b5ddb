// Stand-in for the STTypes namespace of the CAM system's COM interop type library: the point and
// matrix structs that Geometry.VecMatrLib converts to and from, with the fields it uses. The CAM
// system itself is a host program and is not rebuilt here.
namespace STTypes
{
	public struct TST2DPoint
	{
		public double X;
		public double Y;
	}

	public struct TST3DPoint
	{
		public double X;
		public double Y;
		public double Z;
	}

	/// <summary>A point and the normal in it.</summary>
	public struct TST5DPoint
	{
		public TST3DPoint P;
		public TST3DPoint n;
	}

	/// <summary>Rows vX, vY, vZ and the shift vT, each followed by its fourth column A, B, C, D.</summary>
	public struct TST3DMatrix
	{
		public TST3DPoint vX;
		public double A;
		public TST3DPoint vY;
		public double B;
		public TST3DPoint vZ;
		public double C;
		public TST3DPoint vT;
		public double D;
	}
}
