using System;

namespace SyleVia.SDK
{
  /// <summary>
  /// One NC program file: the owner that NCBlock writes its lines to. The text is kept in a text storage
  /// of the host's storage manager and saved to OutputFileName by TNCFilesManager.SaveOuputFiles.
  /// Each string passes through the files owner's FilterString before it is stored.
  /// </summary>
  public class TNCFile : INCBlockOwner
  {
    private TNCFilesManager fManager;
    private string fOutputFileName;

    public TNCFile( TNCFilesManager manager, string outputFileName )
    {
      fManager = manager;
      Storage = manager.StorageManager.CreateNewTextStorage();
      Storage.NCFile = this;
      manager.Add( this );
      OutputFileName = outputFileName;
    }

    public ITextNCStorage Storage { get; private set; }

    /// <summary>
    /// The name is also handed to the host's storage manager for this storage.
    /// </summary>
    public string OutputFileName
    {
      get { return fOutputFileName; }
      set
      {
        fOutputFileName = value;
        fManager.StorageManager.SetNCFileOutputName( Storage.ID, value );
      }
    }

    /// <summary>
    /// With a label the text is pasted at it, else appended at the end.
    /// </summary>
    public void Write( string s, INCLabel label )
    {
      if ( fManager.DefaultNCFilesOwner != null )
        fManager.DefaultNCFilesOwner.FilterString( ref s, this, label );
      if ( label == null )
        Storage.AppendString( s );
      else
        Storage.PasteString( label, s );
    }

    public void Write( string s )
    {
      Write( s, null );
    }

    public void WriteLine( string s, INCLabel label )
    {
      Write( s + Environment.NewLine, label );
    }

    public void WriteLine( string s )
    {
      WriteLine( s, null );
    }
  }
}
