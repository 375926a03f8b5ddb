namespace SyleVia.SDK
{
  /// <summary>
  /// A number of the CLData array: it converts to and from double, so it can be used wherever a
  /// double is expected and cast to int for codes.
  /// </summary>
  public readonly struct InpNumber
  {
    private readonly double fValue;

    public InpNumber( double value )
    {
      fValue = value;
    }

    public static implicit operator InpNumber( double value )
    {
      return new InpNumber( value );
    }

    public static implicit operator double( InpNumber n )
    {
      return n.fValue;
    }
  }
}
