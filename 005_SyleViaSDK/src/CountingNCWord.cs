/*
 * Numeric NC word that is due only on every Frequence-th Push and, on each due Push, advances its
 * value by AutoIncrementStep. fFrequenceCounter starts equal to Frequence, so the first Push is
 * due. Push then cycles the counter through 1..Frequence, so with Frequence = 3 the word is due on
 * Pushes 1, 4, 7. ShouldOut adds this rule to the base visibility rule, and NCBlock.Form emits
 * these words in its second pass.
 */
using System;

namespace SyleVia.SDK
{
  /// <summary>
  /// Учет частоты вывода в кадре
  /// </summary>
  public class CountingNCWord : NumericNCWord
  {
    protected int fFrequenceCounter;

    #region Init
    public CountingNCWord( string format, double defaultValue, double AutoIncrementStep, int outFrequence ) :
      this(format, defaultValue, AutoIncrementStep, outFrequence, false)
    {

    }

    public CountingNCWord( string format , double defaultValue , double AutoIncrementStep , int outFrequence , bool preserveIndent ) :
      base( format, defaultValue )
    {
      this.AutoIncrementStep = AutoIncrementStep;
      Frequence = outFrequence;
      PreserveIndent = preserveIndent;

      // Starting the counter at Frequence makes the first block due.
      ResetFrequenceCounter();

      State = NCWordState.Changed;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CountingNCWord"/> class.
    /// </summary>
    /// <param name="address">Адрес спомогательный этой команды (RADIUS_2 например).</param>
    /// <param name="tailString">The tail string.</param>
    /// <param name="signMode">The sign mode.</param>
    /// <param name="pointMode">The point mode.</param>
    /// <param name="digitsBefore">The digits before.</param>
    /// <param name="digitsAfter">The digits after.</param>
    /// <param name="defaultValue">The default value.</param>
    /// <param name="AutoIncrementStep">The auto increment step.</param>
    /// <param name="outFrequence">The output frequency.</param>
    /// <param name="autoUpdateState">if set to <c>true</c> [autocomplete].</param>
    public CountingNCWord( string address,
                           string tailString,
                           NCWordSign signMode,
                           NCWordDecPoint pointMode,
                           int digitsBefore,
                           int digitsAfter,
                           double defaultValue,
                           double AutoIncrementStep,
                           int outFrequence,
                           bool autoUpdateState ) :
      base( address, tailString, signMode, pointMode, digitsBefore, digitsAfter, defaultValue, autoUpdateState )
    {
      this.AutoIncrementStep = AutoIncrementStep;
      Frequence = outFrequence;

      ResetFrequenceCounter();
      State = NCWordState.Changed;
    }

    protected override void Init()
    {
      base.Init();
      Frequence = 1;
      AutoIncrementStep = 0;
      PreserveIndent = false;
    }
    #endregion

    #region Properties
    public double AutoIncrementStep { get; set; }

    public int Frequence { get; set; }

    public bool PreserveIndent { get; set; }
    #endregion

    #region Logic
    public void ResetFrequenceCounter()
    {
      fFrequenceCounter = Frequence;
    }

    /// <summary>
    /// A Frequence of zero is never due, so the word then never prints and never increments.
    /// </summary>
    public bool FrequenceReached
    {
      get
      {
        if ( Frequence == 0 )
          return false;
        else
          return ( fFrequenceCounter == Frequence );
      }
    }

    /// <summary>
    /// NumericNCWord.Push calls this override as well, so v0 is recorded only on due blocks.
    /// </summary>
    internal override bool ShouldOut()
    {
      return ( base.ShouldOut() && FrequenceReached );
    }
    #endregion

    #region Push
    /// <summary>
    /// Disabled words neither push nor advance the counter.
    /// </summary>
    internal override void Push()
    {
      if ( Disabled )
        return;

      base.Push();

      // Applied on every due block, even when the word itself was hidden.
      if ( FrequenceReached && AutoIncrementStep != 0 )
      {
        double Value = v + AutoIncrementStep;
        // Largest magnitude the integer digits can hold: with DigitsBeforePoint = 2 it is 99, so v
        // = 98 plus a step of 5 gives 103 and v falls back to defaultValue.
        double MaxValue = Math.Pow( 10, DigitsBeforePoint ) - 1;
        if ( ( Value > MaxValue ) || ( Value < -MaxValue ) )
          Value = defaultValue;

        v = Value;
      }

      // With Frequence = 3 the counter runs 3, 1, 2, 3; a Frequence of zero or less keeps it at 1.
      if ( fFrequenceCounter < Frequence )
        fFrequenceCounter++;
      else
        fFrequenceCounter = 1;

    }
    #endregion
  }
}
