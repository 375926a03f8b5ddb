using System;
using System.Globalization;

namespace GeneralUtils.STDefLib
{
	public enum AngleUnits
	{
		Radians = 0,
		Degrees = 1
	}
	public static class STDef
	{
		/// <summary>
		/// Default tolerance for comparisons of engineering values. TinyZero serves cases that need
		/// a much tighter limit.
		/// </summary>
		public const double Zero = 0.000001;
		public const double TinyZero = 0.000000000001;
		public const double DegToRad = 0.017453292519943295;
		public const double RadToDeg = 57.29577951308232;
		public const double DoublePi = 6.283185307179586;
		public const double HalfPi = 1.5707963267948966;

		/// <summary>
		/// Simple type standard functions
		/// </summary>
		/// <summary>
		/// Endpoint dependend comparison of floats
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		static public bool IsEqD(double d1, double d2, double tolerance) => Math.Abs(d2 - d1) < tolerance;

		/// <summary>
		///  Comparison of floats with specified tolerance
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		static public bool IsZeroD(double d, double tolerance) => Math.Abs(d) < tolerance;

		/// <summary>
		/// With Tol 0 this is a strict comparison. A positive Tol requires b to exceed a by more
		/// than Tol.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		static public bool IsLtD(double a, double b, double Tol = 0d) => b - a > Tol;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		static public bool IsGtD(double a, double b, double Tol = 0d) => a - b > Tol;

		/// <summary>
		/// The negated Tol lets a exceed b by up to Tol and still count as less or equal. For
		/// example, IsLeD(1.0000005, 1, Zero) is true.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		static public bool IsLeD(double a, double b, double Tol = 0d) => b - a >= -Tol;

		/// <summary>
		/// This mirrors IsLeD: b may exceed a by up to Tol.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		static public bool IsGeD(double a, double b, double Tol = 0d) => a - b >= -Tol;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		static public double Sin(double x) => Math.Sin(x);
		static public double Sin(double x, AngleUnits units) => units == AngleUnits.Degrees ? Math.Sin(x * DegToRad) : Math.Sin(x);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		static public double Cos(double x) => Math.Cos(x);
		static public double Cos(double x, AngleUnits units) => units == AngleUnits.Degrees ? Math.Cos(x * DegToRad) : Math.Cos(x);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		static public double Tan(double x) => Math.Tan(x);
		static public double Tan(double x, AngleUnits units) => units == AngleUnits.Degrees ? Math.Tan(x * DegToRad) : Math.Tan(x);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		static public double ArcTan(double x) => Math.Atan(x);
		/// <summary>
		/// In degrees the result lies between -90 and 90.
		/// </summary>
		static public double ArcTan(double x, AngleUnits units) => ConvRadTo(Math.Atan(x), units);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		static public double ArcTan2(double y, double x) => Math.Atan2(y, x);
		/// <summary>
		/// The result covers the full circle, from -180 to 180 in degrees or from -Pi to Pi in
		/// radians.
		/// </summary>
		static public double ArcTan2(double y, double x, AngleUnits units) => ConvRadTo(Math.Atan2(y, x), units);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		static public double ArcSin(double x) => Math.Asin(x);
		static public double ArcSin(double x, AngleUnits units) => ConvRadTo(Math.Asin(x), units);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		static public double ArcCos(double x) => Math.Acos(x);
		static public double ArcCos(double x, AngleUnits units) => ConvRadTo(Math.Acos(x), units);

		/// <summary>
		/// Only the inverse functions convert their result. The forward functions convert their
		/// argument instead.
		/// </summary>
		private static double ConvRadTo(double x, AngleUnits units) => units == AngleUnits.Degrees ? x * RadToDeg : x;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		static public double Abs(double x) => Math.Abs(x);
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		static public int Abs(int x) => Math.Abs(x);

		/// <summary>
		/// NaN throws here, as Math.Sign does for NaN.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		static public int Sgn(double x) => Math.Sign(x);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		static public double Sqrt(double x) => Math.Sqrt(x);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		static public double Sqr(double x) => x * x;

		/// <summary>
		/// Uses the .NET default midpoint rounding (to even) before the cast, so 12.5 gives 12. A
		/// value outside the int range does not give a meaningful result.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		static public int Round(double x) => (int)Math.Round(x);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		static public double Round(double x, int digits) => Math.Round(x, digits);
		// 2 variants

		// Both use the .NET default midpoint rounding:
		// https://docs.microsoft.com/en-us/dotnet/api/system.math.round?view=net-6.0#System_Math_Round_System_Double_System_MidpointRounding_

		// It works like this:
		// if d = 12.5 then Round(d) = 12
		// if d = 13.5 then Round(d) = 14
		// Note: The compiler rounds the value only at CONVERSION (like from Float to Integer). Otherwise use Math.Round and specify the midpoint rounding mode expected.

		// If you want to round up then use the ToPositiveInfinity enumeration f.e.:
		// Math.Round(12.5, MidpointRounding.ToPositiveInfinity) = 13

		// If you want to round down then use ToNegativeInfinity f.e. :
		// Math.Round(12.5, MidpointRounding.ToNegativeInfinity) = 12

		// If you want to round direction to zero then use ToZero - equals to Trunc.

		// If you want to round direction to the nearest digit away from zero, use AwayFromZero type. 
		// I.e.Math.Round(12.5, MidpointRounding.AwayFromZero) = 13
		// The .NET default uses ToEven convention - i.e. the nearest even number is used at the midpoint.
		// i.e.Math.Round(12.5, MidpointRounding.ToEven) = 12 
		// https://docs.microsoft.com/en-us/dotnet/api/system.midpointrounding?view=net-6.0#System_MidpointRounding_ToEven
		// https://en.wikipedia.org/wiki/IEEE_754#Rounding_algorithm

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		static public double Refine(double d, double tolerance) => Abs(d) < tolerance ? 0 : d;

		// This is truncate
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		static public int Trunc(double x) => (int)Math.Round(x, MidpointRounding.ToZero);

		// String functions
		static public string Chr(int x) => ((char)x).ToString();
		static public int Ord(char c) => c;
		/// <summary>
		/// Returns the character code only for a one-character string. Any other length gives -1,
		/// and a null string throws.
		/// </summary>
		static public int Ord(string s) => s.Length == 1 ? s.ToCharArray()[0] : -1;

		static public string Replace(string S, string Sub, string newSub) => S.Replace(Sub, newSub);
		/// <summary>
		/// Two nulls count as equal, while null against any non-null string counts as different.
		/// The comparison is ordinal and ignores case, so it does not depend on culture.
		/// </summary>
		static public bool SameText(string s1, string s2) => s1 == s2 || (s1 != null && s1.Equals(s2, StringComparison.OrdinalIgnoreCase));

		static public bool TryStrToInt(string s, out int i) => int.TryParse(s, out i);
		/// <summary>
		/// Commas are turned into dots before parsing with the invariant culture, so "1,5" and
		/// "1.5" both give 1.5. A comma used as a thousands separator is therefore read as a
		/// decimal point. A null string throws before parsing starts.
		/// </summary>
		static public bool STTryStrToFloat(string s, out double d) => Double.TryParse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
		/// <summary>
		/// The "G" format with the invariant culture always writes a dot as the decimal point, so
		/// the text round-trips through STTryStrToFloat.
		/// </summary>
		static public string STFloatToStr(double d) => d.ToString("G", CultureInfo.InvariantCulture);

		/// <summary>
		/// Null is treated as an empty string, with length 0.
		/// </summary>
		static public int Length(string s) => (s != null) ? s.Length : 0;
		/// <summary>
		///  Returns position of first occurence of 'substring' in 's' (0-based)
		/// </summary>
		static public int Pos(string substring, string s, int start = 0) => (s != null) ? s.IndexOf(substring, start) : -1;

		/// <summary>
		///  Returns substring of 's' from 'start' (0-based), length 'count'. An exception: "" if start>=length
		/// </summary>
		static public string Copy(string s, int start, int count)
		{
			// A null input returns null rather than an empty string, so callers must still check
			// for null.
			if (s == null)
				return null;
			if (start < 0)
				start = 0;

			// Clamps count so that the substring never runs past the end. For example,
			// Copy("abcdef", 4, 10) returns "ef".
			if (count > s.Length - start)
				count = s.Length - start;
			// This check comes after the clamp because a start at or beyond the end makes count
			// zero or negative. Returning an empty string here keeps Substring from throwing.
			if (start >= s.Length || count < 1)
				return ""; // in fact an exception

			return s.Substring(start, count);
		}

		static public string Str(double d) => STFloatToStr(d);
		static public string Str(int n) => n.ToString();

		// Fill spaces on left size to width
		static public string Str(int n, int width)
		{
			var t = n.ToString();
			// Text at or beyond width is returned as is. For example, Str(12345, 3) gives "12345".
			if (t.Length >= width) return t;
			int spaces = width - t.Length;
			for (int i = 0; i < spaces; i++) t = " " + t;
			return t;
		}

		/// <summary>
		/// Rounds d to IndRound decimals, then left-pads it with spaces to width. Text that is
		/// already width characters or longer is returned unchanged and never cut.
		/// </summary>
		static public string Str(double d, int IndRound, int width)
		{
			// Unlike Round, this rounds midpoints away from zero. For example, 2.345 with IndRound
			// 2 aims at 2.35, but the binary value of the input decides whether it is really a
			// midpoint.
			string t = STFloatToStr(Math.Round(d, IndRound, MidpointRounding.AwayFromZero));
			if (t.Length >= width) return t;
			int spaces = width - t.Length;
			for (int i = 0; i < spaces; i++) t = " " + t;
			return t;
		}

		static public string StringOfChar(char c, int repeatCount)
		{
			// A count of zero or less gives an empty string instead of letting the string
			// constructor throw on a negative count.
			if (repeatCount < 1) 
				return "";
			if (repeatCount == 1) 
				return c.ToString();
			return new string(c, repeatCount);
		}
	}
}
