/*
 * Numeric word of an NC block: keeps a current value v, the last printed value v0 and a default,
 * and formats v as address, sign, digits, decimal separator and tail string. The layout comes
 * either from explicit constructor arguments or from a template such as "X{-####.###}" read by
 * ParseFormatString. With AutoUpdateState, setting v shows the word when v and v0 differ after
 * rounding to DigitsAfterPoint, and hides it otherwise. Push copies v into v0 once the word is
 * output, so an unchanged value is not printed again.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using GeneralUtils.STDefLib;

namespace SyleVia.SDK
{
  /// <summary>
  /// Цифровое слово в кадре УЧПУ
  /// </summary>
  public class NumericNCWord : NCWord
  {
    private double value; // Значение слова
    private double oldValue; // Предыдущее значение слова
    protected double defaultValue; // Значение по умолчанию

    // Служебные буферы для уменьшения потребления памяти
    protected StringBuilder fWordBuilder;

    #region Инициализация
    /// <summary>
    /// Defaults: value 0, minus sign only, point printed, 5 digits on each side, no padding zeroes.
    /// ToString relies on the fWordBuilder created here.
    /// </summary>
    protected override void Init()
    {
      base.Init();
      fWordBuilder = new StringBuilder();

      value = 0;
      oldValue = value;
      defaultValue = value;
      // DecimalSeparator is static and shared by all words, so it is set only when it is still
      // empty.
      if ( string.IsNullOrEmpty( DecimalSeparator ) )
        DecimalSeparator = ".";
      SignMode = NCWordSign.Minus;
      PointMode = NCWordDecPoint.Yes;
      DigitsBeforePoint = 5;
      DigitsAfterPoint = 5;
      LeadingZeroes = false;
      TrailingZeroes = TrailingZeroesMode.No;
    }

    /// <summary>
    /// Текущее значение слова. Доступно на чтение и запись
    /// </summary>
    public double v
    {
      get
      {
        return value;
      }
      // Assigning v re-evaluates visibility at once through UpdateState.
      set
      {
        this.value = value; // НЕДОПУСТИМО заменять this.value = value на v = value - привет C++
        UpdateState();
      }
    }

    /// <summary>
    /// Предыдущее значение слова
    /// </summary>
    public double v0
    {
      get
      {
        return oldValue;
      }
      // Here value is the setter argument, not the field, so v0 takes the new number and
      // visibility is re-evaluated.
      set
      {
        oldValue = value; // НЕДОПУСТИМО заменять oldValue = value на v0 = value - привет C++
        UpdateState();
      }
    }

    /// <summary>
    /// Значение слова по умолчанию
    /// </summary>
    public double DefaultValue
    {
      get
      {
        return defaultValue;
      }
      set
      {
        defaultValue = value;
      }
    }

    /// <summary>
    /// Восстановление слова в значение по умолчанию. Если show=true, то принудительно выводится отобразить слово в кадре
    /// </summary>
    /// <param name="show">The show.</param>
    public override void RestoreDefaultValue( bool show)
    {
      // Both values become the default, so the word counts as unchanged; show then forces it on or
      // off.
      value = defaultValue;
      oldValue = value;
      if ( show )
        Show();
      else
        Hide();
    }
    #endregion

    public NumericNCWord(string format, double defaultValue)
    {
      this.defaultValue = defaultValue;

      value = defaultValue;
      oldValue = value;

      ParseFormatString( format );
    }

    public NumericNCWord(string address, string tailString, NCWordSign signMode, NCWordDecPoint pointMode, int digitsBefore, int digitsAfter, double defaultValue, bool autoUpdateState)
    {
      Address = address;
      TailString = tailString;
      SignMode = signMode;
      PointMode = pointMode;
      DigitsBeforePoint = digitsBefore;
      DigitsAfterPoint = digitsAfter;

      this.defaultValue = defaultValue;
      value = defaultValue;
      oldValue = value;

      AutoUpdateState = autoUpdateState;
    }

    public NumericNCWord( string address ,
                          string tailString,
                          NCWordSign signMode ,
                          NCWordDecPoint pointMode,
                          int digitsBefore,
                          int digitsAfter,
                          double defaultValue) : this( address, tailString, signMode, pointMode, digitsBefore, digitsAfter, defaultValue, true )
    {
  
    }

    #region Формат слова нью
    /// <summary>
    /// Empty format throws. Example "X{-####.###}": address "X", mask "-####.###"; '-' gives
    /// SignMode Minus and skips one character, and '.' at position 5 gives 4 digits before and 3
    /// after. "!" forces the point, and "_" marks the split without printing a point.
    /// </summary>
    private void ParseFormatString(string format)
    {
      if ( string.IsNullOrEmpty( format ))
        throw new EPostprocessorException( string.Format( "Incorrect register format: {0}", format ) );

      int T = STDef.Pos( "{", format, 0 );
      int I = STDef.Pos( "}", format, 0 );
      if ( ( T >= 0 ) && ( I > T ) )
      {
        Address = STDef.Copy( format, 0, T );
        TailString = STDef.Copy( format, I + 1, format.Length - I - 1 );
        string ms = STDef.Copy( format, T + 1, I - T - 1 );
        if ( !string.IsNullOrEmpty( ms ) )
        {
          int I1;
          if ( '+' == ms[0] )
          {
            SignMode = NCWordSign.PlusAndMinus;
            I1 = 1;
          }
          else if ( '-' == ms[0] )
          {
            SignMode = NCWordSign.Minus;
            I1 = 1;
          }
          else
          {
            SignMode = NCWordSign.No;
            I1 = 0;
          }
          int P = STDef.Pos( "!", ms, 0 );
          if ( P >= 0 )
            PointMode = NCWordDecPoint.Always;
          else
          {
            P = STDef.Pos( ".", ms, 0 );
            if ( P < 0 )
              P = STDef.Pos( ",", ms, 0 );
            if ( P >= 0 )
              PointMode = NCWordDecPoint.Yes;
            else
              PointMode = NCWordDecPoint.No;

            if ( P < 0 )
              P = STDef.Pos( "_", ms, 0 );
          }
          // Example "{+00.00}": mask "+00.00", I1 = 1 and the point at 3, so 2 digits before and 2
          // after.
          if ( P >= 0 )
          { //С точкой
            DigitsBeforePoint = P - I1;
            DigitsAfterPoint = ms.Length - P - 1;
          }
          else
          { //Число без точки
            DigitsBeforePoint = ms.Length - I1;
            DigitsAfterPoint = 0;
          }
          if ( DigitsBeforePoint > 0 )
          { //Нули до точки
            int J = STDef.Pos( "0", ms, 0 );
            // Leading zeroes are set when a '0' appears before the point position; for "+00.00"
            // the first '0' is at 1, which is less than 3, so they are set.
            LeadingZeroes = ( ( J >= 0 ) && ( ( P < 0 ) || ( J < P ) ) );
          }

          // A '0' from the second fraction position on gives Yes, and a '0' only in the first
          // gives OneOnly; in "+00.00" the '0' at position 5 gives Yes.
          if ( DigitsAfterPoint > 0 )
          { //Зависящие от параметров нули после точки
            int J = STDef.Pos( "0", ms, P + 1 );
            if ( STDef.Pos( "0", ms, P + 2 ) >= 0 )
              TrailingZeroes = TrailingZeroesMode.Yes;
            else if ( J >= 0 )
              TrailingZeroes = TrailingZeroesMode.OneOnly;
            else TrailingZeroes = TrailingZeroesMode.No;
          }
        }
      }
      else
      { //Слова без плавающего формата
        // Without a {…} mask the whole format is the address, and no number is printed.
        Address = format;
        SignMode = NCWordSign.No;
        PointMode = NCWordDecPoint.No;
        DigitsBeforePoint = 0;
        DigitsAfterPoint = 0;
      }
    }

    /// <summary>
    /// Operator overload: converting NumericNCWord to double
    /// </summary>
    /// <param name="nw"></param>
    /// <returns></returns>
    public static implicit operator double( NumericNCWord nw )
    {
      return nw.value;
    }

    /// <summary>
    /// Operator overload: converting NumericNCWord to integer
    /// </summary>
    /// <param name="nw"></param>
    /// <returns></returns>
    public static implicit operator Int32( NumericNCWord nw )
    {
      // Convert.ToInt32 rounds to the nearest integer with halves going to the even one, so 2.5
      // becomes 2 and 3.5 becomes 4.
      return Convert.ToInt32( nw.value );
    }

    #endregion


    #region Format properties
    /// <summary>
    /// Shared by all NumericNCWord instances.
    /// </summary>
    public static string DecimalSeparator { get; set; }

    /// <summary>
    /// Режим вывода знака
    /// </summary>
    public NCWordSign SignMode { get; set; }

    /// <summary>
    /// Режим вывода десятичной точки
    /// </summary>
    public NCWordDecPoint PointMode { get; set; }

    /// <summary>
    /// Количество знакомест до десятичной точки
    /// </summary>
    public int DigitsBeforePoint { get; set; }

    /// <summary>
    /// Количество знакомест после десятичной точки
    /// </summary>
    public int DigitsAfterPoint { get; set; }

    /// <summary>
    /// Режим вывода ведущих нулей
    /// </summary>
    public bool LeadingZeroes { get; set; }

    /// <summary>
    /// Режим вывода нулей после десятичной точки
    /// </summary>
    public TrailingZeroesMode TrailingZeroes { get; set; }

    #endregion

    #region Logic
    /// <summary>
    /// Установить значение слова и принудительно вывести его в кадре
    /// </summary>
    /// <param name="value">The value.</param>
    public void Show( double value )
    {
      // Sets the field directly, skipping UpdateState, then forces visibility.
      this.value = value;
      Show();
    }

    public void Hide( double value )
    {
      this.value = value;
      Hide();
    }

    public void Reset( double value )
    {
      this.value = value;
      Reset();
    }

    public override void Reset()
    {
      // Double.MaxValue in oldValue marks the word as Unstable and makes any real value compare as
      // different until Push records one.
      oldValue = Double.MaxValue;
      Hide();
    }

    public override bool Unstable
    {
      get
      {
        return ( oldValue == Double.MaxValue );
      }
    }

    public override void UpdateState()
    {
      if ( !Disabled && AutoUpdateState )
      {
        if ( SameValue( oldValue, value ) )
          Hide();
        else
          Show();
      }
    }

    public override bool ValuesSame
    {
      get
      {
        return SameValue( value, oldValue );
      }
    }

    public override bool ValuesDiffer
    {
      get
      {
        return ( !SameValue( value, oldValue ) );
      }
    }

    /// <summary>
    /// Compares at printed precision: with DigitsAfterPoint = 3, 1.2344 and 1.2341 both round to
    /// 1.234 and count as equal.
    /// </summary>
    private bool SameValue( double v1, double v2 )
    {
      double d2 = Math.Round( v1, DigitsAfterPoint, MidpointRounding.AwayFromZero );
      double d1 = Math.Round( v2, DigitsAfterPoint, MidpointRounding.AwayFromZero );
      return ( d2 == d1 );
    }

    #endregion

    #region Формирование слова
    public override string ToString()
    {
      return ToString( value );
    }
    /// <summary>
    /// Fast path for short runs; longer runs are built by STDef.StringOfChar.
    /// </summary>
    private string StringOfZeroes( int zeroesCount )
    {
      switch ( zeroesCount )
      {
        case 0: return "";
        case 1: return "0";
        case 2: return "00";
        case 3: return "000";
        case 4: return "0000";
        case 5: return "00000";
        case 6: return "000000";
      }
      return STDef.StringOfChar( '0', zeroesCount );
    }

    public string ToString( double value )
    {

      fWordBuilder.Clear();

      // Example with 4 digits before, 3 after, SignMode Minus and TrailingZeroes No: -12.3456
      // rounds to -12.346 and prints "-", then "12", then "." and "346".
      double d = Math.Round( value, DigitsAfterPoint, MidpointRounding.AwayFromZero );
      if ( SignMode != NCWordSign.No )
      {
        if ( d < 0 )
          fWordBuilder.Append( "-" );
        else if ( SignMode == NCWordSign.PlusAndMinus )
          fWordBuilder.Append( "+" );
      }
      double VAbs = Math.Abs( d );
      // Convert.ToUInt32 throws OverflowException when the integer part exceeds UInt32.MaxValue.
      UInt32 VNatural = Convert.ToUInt32( Math.Floor( VAbs ) );

      string sNatural = null;

      // With zero digits before the point, the integer part is left out entirely.
      if ( DigitsBeforePoint > 0 )
      {
        sNatural = VNatural.ToString();
        if ( LeadingZeroes )
        { //Вывод ведущих нулей
          int T = DigitsBeforePoint - sNatural.Length;
          if ( T > 0 )
            sNatural = StringOfZeroes( T ) + sNatural;
        }
      }

      string sFraction = null;

      if ( DigitsAfterPoint > 0 )
      {
        double N = Math.Pow( 10, DigitsAfterPoint );
        // Fraction digits as an integer zero-padded to DigitsAfterPoint: 12.346 gives 12346 -
        // 12000 = 346, and 12.05 with 3 digits gives "050".
        sFraction = Convert.ToUInt32( Math.Round( VAbs * N - VNatural * N, 0, MidpointRounding.AwayFromZero ) )
          .ToString( StringOfZeroes( DigitsAfterPoint ), System.Globalization.CultureInfo.InvariantCulture );

        if ( TrailingZeroes == TrailingZeroesMode.Yes )
        { //Дополнение нулями до указанной длины 
          int T = DigitsAfterPoint - sFraction.Length;
          if ( T > 0 )
            sFraction += StringOfZeroes( T );
        }
        else
        {
          // Strips trailing zeroes: "050" becomes "05", and "000" leaves nothing, so 5.0 prints as
          // "5" unless OneOnly with PointMode Always keeps a single "0", giving "5.0".
          int I = sFraction.Length - 1;
          while ( ( I >= 0 ) && ( sFraction[I] == '0' ) )
            I--;
          if ( ( I < 0 ) && ( TrailingZeroes == TrailingZeroesMode.OneOnly )
            && (PointMode == NCWordDecPoint.Always ) )
            I = 0;
          if ( I >= 0 )
          {
            if ( I + 1 < sFraction.Length )
              sFraction = sFraction.Substring( 0, I + 1 );
          }
          else
            sFraction = null;
        }
      }

      string sPoint = null;

      // The separator appears only when fraction digits remain or PointMode is Always.
      if ( PointMode != NCWordDecPoint.No )
        if ( ( !string.IsNullOrEmpty( sFraction ) )
          || ( PointMode == NCWordDecPoint.Always ) )
          sPoint = DecimalSeparator;

      if ( sNatural != null )
        fWordBuilder.Append( sNatural );
      if ( sPoint != null )
        fWordBuilder.Append( sPoint );
      if ( sFraction != null )
        fWordBuilder.Append( sFraction );

      if ( !string.IsNullOrEmpty( TailString ) )
        fWordBuilder.Append( TailString );

      if ( string.IsNullOrEmpty( Address ) )
        return fWordBuilder.ToString();
      else
        return Address + fWordBuilder.ToString();

    }

    #endregion

    #region Обработка

    internal override void Push()
    {
      // ShouldOut is virtual, so a CountingNCWord records v0 only on its due blocks. After
      // oldValue = value, UpdateState sees equal values and hides the word until v changes at the
      // printed precision.
      if ( ShouldOut() )
      {
        //v0 := v here
        oldValue = value;
        UpdateState();
      }
      base.Push();
    }
    #endregion
  }
}
