using System.Collections.Generic;

namespace SyleVia.SDK
{
  /// <summary>
  /// A word of an NC block: the base of NumericNCWord and CountingNCWord. State says whether the word
  /// goes out in the next formed block (Changed), stays out of it (Unchanged) or is switched off
  /// (Disabled).
  /// </summary>
  public abstract class NCWord
  {
    protected NCWord()
    {
      Init();
    }

    /// <summary>
    /// Runs from the constructor, before the derived constructor's body.
    /// </summary>
    protected virtual void Init()
    {
      Blocks = new List<NCBlock>();
      State = NCWordState.Unchanged;
      AutoUpdateState = true;
    }

    /// <summary>
    /// The word's address (X, G, N ...)
    /// </summary>
    public string Address { get; set; }

    /// <summary>
    /// Text written after the value
    /// </summary>
    public string TailString { get; set; }

    public NCWordState State { get; set; }

    /// <summary>
    /// When true, a change of value shows the word and an unchanged value hides it.
    /// </summary>
    public bool AutoUpdateState { get; set; }

    public bool Disabled
    {
      get { return State == NCWordState.Disabled; }
    }

    public bool Marked { get; set; }

    /// <summary>
    /// The blocks that hold this word
    /// </summary>
    public List<NCBlock> Blocks { get; private set; }

    /// <summary>
    /// Writes the word in the next block
    /// </summary>
    public void Show()
    {
      State = NCWordState.Changed;
    }

    /// <summary>
    /// Leaves the word out of the next block
    /// </summary>
    public void Hide()
    {
      State = NCWordState.Unchanged;
    }

    public abstract void Reset();

    public abstract void RestoreDefaultValue( bool show );

    public abstract void UpdateState();

    public abstract bool Unstable { get; }

    public abstract bool ValuesSame { get; }

    public abstract bool ValuesDiffer { get; }

    internal virtual bool ShouldOut()
    {
      return ( State == NCWordState.Changed );
    }

    /// <summary>
    /// Called by NCBlock.Form for each word once the block is formed.
    /// </summary>
    internal virtual void Push()
    {
    }
  }
}
