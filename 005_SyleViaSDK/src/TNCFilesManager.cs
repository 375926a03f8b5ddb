using System.Collections.Generic;
using System.Text;

namespace SyleVia.SDK
{
  /// <summary>
  /// The NC program files: holds the NC files of the postprocessor. The host makes one for its
  /// storage manager and sets it as Singletone; TPostprocessor.NCFiles returns it.
  /// </summary>
  public class TNCFilesManager
  {
    private List<TNCFile> fFiles;

    public TNCFilesManager( INCStorageManager storageManager )
    {
      StorageManager = storageManager;
      fFiles = new List<TNCFile>();
    }

    public static TNCFilesManager Singletone { get; set; }

    public INCStorageManager StorageManager { get; private set; }

    /// <summary>
    /// Filters the strings written to the files: the postprocessor.
    /// </summary>
    public INCFileOwner DefaultNCFilesOwner { get; set; }

    internal void Add( TNCFile ncFile )
    {
      fFiles.Add( ncFile );
    }

    public void Flush()
    {
      foreach ( TNCFile f in fFiles )
        f.Storage.Flush();
    }

    /// <summary>
    /// Saves each file's storage to its OutputFileName.
    /// </summary>
    public void SaveOuputFiles()
    {
      foreach ( TNCFile f in fFiles )
        f.Storage.SaveToFile( f.OutputFileName, Encoding.Default );
    }
  }
}
