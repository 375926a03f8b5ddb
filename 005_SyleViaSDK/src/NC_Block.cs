/*
 * Builds one NC block line from an ordered list of NCWord objects and hands it to the owner for
 * output. Each word also keeps a list of the blocks it belongs to, and AddWord and RemoveWord keep
 * both lists in step. Form asks every enabled word whether it should print, joins the printed
 * texts with WordsSeparator and calls Push on each word so it can record what was output. Counting
 * words are held back to a second pass, so they appear only when the rest of the block prints
 * something. The enumerator class walks the words filtered by their Marked flag.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using GeneralUtils.STDefLib;

namespace SyleVia.SDK
{
  public class NCBlock : IEnumerable
  {
    private List<NCWord> fWords;
    private StringBuilder fLineBuilder;
    /// <summary>
    /// Text collected before each CountingNCWord, keyed by that word's index in fWords; it is
    /// filled and consumed within one Form call.
    /// </summary>
    private List<KeyValuePair<int, string>> fOutStr;

    public NCBlock(INCBlockOwner owner) : this ( owner, " " )
    {

    }
    public NCBlock(INCBlockOwner owner, params NCWord[] words) : this ( owner, " ", words)
    {
    
    }

    public NCBlock(INCBlockOwner owner, string wordsSeparator, params NCWord[] words)
    {
      Owner = owner;
      WordsSeparator = wordsSeparator;
      fWords = new List<NCWord>();
      if (words != null)
        foreach (NCWord w in words)
          AddWord( w );

      fLineBuilder = new StringBuilder( 100 );
      fOutStr = new List<KeyValuePair<int, string>>();
    }

    public INCBlockOwner Owner { get; set; }

    public string WordsSeparator { get; set; }

    #region Words
    public int WordCount { get { return fWords.Count; } }

    public NCWord this[int index] { get { return fWords[index]; } }

    public NCWord FirstWord
    {
      get
      {
        if ( fWords.Count > 0 )
          return fWords[0];
        return null;
      }
    }

    public NCWord LastWord
    {
      get
      {
        if ( fWords.Count > 0 )
          return fWords[fWords.Count - 1];
        return null;
      }
    }

    public int IndexOfWord( NCWord word )
    {
      return fWords.IndexOf( word );
    }

    public void AddWord( NCWord word )
    {
      AddWord( word, fWords.Count );
    }

    public void AddWord( NCWord word , NCWord beforeWord )
    {
      int I = fWords.IndexOf( beforeWord );
      AddWord( word, I );
    }

    /// <summary>
    /// An index outside 0..Count-1, including the -1 from an unknown beforeWord, appends at the
    /// end. There is no duplicate check: adding the same word twice lists it twice here and lists
    /// this block twice in word.Blocks.
    /// </summary>
    public void AddWord( NCWord word , int index )
    {
      if ( word == null )
        return;
      if ( ( index >= 0 ) && ( index < fWords.Count ) )
        fWords.Insert( index, word );
      else
        fWords.Add( word );
      word.Blocks.Add( this );
    }

    /// <summary>
    /// Removes only the first entry on each side, so a word added twice stays listed once.
    /// </summary>
    public void RemoveWord( NCWord word )
    {
      if ( word == null )
        return;
      int I = word.Blocks.IndexOf( this );
      if ( I >= 0 )
        word.Blocks.RemoveAt( I );
      fWords.Remove( word );
    }
    #endregion

    #region Формирование строки кадра
    /// <summary>
    /// Empty pieces are skipped and the separator goes only between pieces, so "G01" then "X10"
    /// give "G01 X10" with no leading separator.
    /// </summary>
    private void AppendWordString(string s)
    {
      if ( !string.IsNullOrEmpty( s ) )
      {
        if ( !string.IsNullOrEmpty( WordsSeparator ) && ( fLineBuilder.Length > 0 ) )
          fLineBuilder.Append( WordsSeparator );
        fLineBuilder.Append( s );
      }
    }

    /// <summary>
    /// Example: words N (counting), G and X. Pass one stores N's segment as (0, "") and builds "G01
    /// X10". Pass two appends "", then "N5", then the saved tail, giving "N5 G01 X10".
    /// </summary>
    public string Form()
    {
      fLineBuilder.Clear();
      fOutStr.Clear();
      // Stays true while no ordinary word has added text. In that case the second pass is skipped,
      // so a block made only of counting words yields an empty string and their counters do not
      // advance.
      bool canOutEmpty = true;

      // 1 проход - вывод слов, кроме CountingNCWord
      for ( int i = 0; i < fWords.Count; i++ )
      {
        NCWord w = fWords[i];
        if ( w.Disabled )
          continue;

        // The text built so far is set aside and the builder cleared, so the counting word's text
        // can later be inserted at this position.
        if ( w is CountingNCWord )
        { //Запомнить строку до CountingNCWord
          fOutStr.Add(
            new KeyValuePair<int, string>( i, fLineBuilder.ToString() ) );
          fLineBuilder.Clear();
        }
        else
        {
          if ( w.ShouldOut() )
          {
            string s = w.ToString();
            AppendWordString( s );
            canOutEmpty = ( canOutEmpty && ( fLineBuilder.Length == 0 ) );
          }
          // Every enabled ordinary word is pushed, whether or not it printed.
          w.Push();
        }
      }

      // 2 проход - слова CountingNCWord
      if ( !canOutEmpty && ( fOutStr.Count > 0 ) )
      {
        // s1 is the text after the last counting word; it goes after the rebuilt segments.
        string s1 = fLineBuilder.ToString();
        fLineBuilder.Clear();
        for ( int i = 0; i < fOutStr.Count; i++ )
        {
          AppendWordString( fOutStr[i].Value );
          int num = fOutStr[i].Key;
          CountingNCWord w = fWords[num] as CountingNCWord;
          if ( w.ShouldOut() )
          {
            string s = w.ToString();
            AppendWordString( s );
          }
          else if ( w.PreserveIndent )
          {
            // A hidden word with PreserveIndent leaves spaces as wide as the text of its previous
            // value, so columns stay aligned across blocks.
            string s = w.ToString( w.v0 );
            s = STDef.StringOfChar( ' ', s.Length );
            AppendWordString( s );
          }
          w.Push();
        }
        AppendWordString( s1 );
      }

      return fLineBuilder.ToString();
    }
    #endregion

    #region Вывод кадра
    /// <summary>
    /// An empty line is not written, and the owner is not called.
    /// </summary>
    public void Write()
    { //Формируем строку мнгового слова и выводим ее в кадре
      string s = Form();
      if ( !string.IsNullOrEmpty( s ) )
        Owner.Write( s );
    }

    public void Write( INCLabel label )
    { //Формируем строку мнгового слова и выводим ее в кадре
      string s = Form();
      if ( !string.IsNullOrEmpty( s ) )
        Owner.Write( s, label );
    }

    public void WriteLine()
    {
      string s = Form();
      if ( !string.IsNullOrEmpty( s ) )
        Owner.WriteLine( s );
    }

    public void WriteLine( INCLabel label )
    {
      string s = Form();
      if ( !string.IsNullOrEmpty( s ) )
        Owner.WriteLine( s, label );
    }

    public void Out()
    { //Вывести кадр
      WriteLine();
    }

    public void Out( INCLabel label )
    { //Вывести в кадре льбой
      WriteLine( label );
    }
    #endregion

    #region Манипуляции с видимостью слова
    public void Show( params NCWord[] words )
    {
      foreach ( NCWord word in words )
        word.Show();
    }

    public void Hide( params NCWord[] words )
    {
      foreach ( NCWord word in words )
        word.Hide();
    }

    public void Reset( params NCWord[] words )
    {
      foreach ( NCWord word in words )
        word.Reset();
    }

    public void UpdateState( params NCWord[] words )
    {
      foreach ( NCWord word in words )
        word.UpdateState();
    }
    #endregion

    #region Пометки слов
    public void SetMarks( bool value )
    {
      foreach ( NCWord w in fWords )
        w.Marked = value;
    }
    #endregion

    #region Перечислители
    public IEnumerator GetEnumerator()
    {
      return new NCBlockWordsEnumerator( this, true, true );
    }

    public IEnumerable MarkedWords
    {
      get
      {
        return new NCBlockWordsEnumerator( this, true, false );
      }
    }

    public IEnumerable UnmarkedWords
    {
      get
      {
        return new NCBlockWordsEnumerator( this, false, true );
      }
    }
    #endregion
  }


  /// <summary>
  /// Returns itself as its own enumerator, so one instance makes a single pass unless Reset is
  /// called. MarkedWords and UnmarkedWords create a fresh instance on each access.
  /// </summary>
  public class NCBlockWordsEnumerator : IEnumerable, IEnumerator
  {
    private int position = -1;
    private NCBlock fBlock;
    private bool fMarked;
    private bool fUnmarked;

    public NCBlockWordsEnumerator( NCBlock block, bool marked, bool unmarked )
    {
      fBlock = block;
      fMarked = marked;
      fUnmarked = unmarked;
    }

    public IEnumerator GetEnumerator()
    {
      return this;
    }

    /// <summary>
    /// Skips words until one matches the filter: marked words pass when fMarked is set, unmarked
    /// ones when fUnmarked is set. Returns false once past the last word.
    /// </summary>
    public bool MoveNext()
    {
      NCWord w;
      do
      {
        position++;
        if ( position >= fBlock.WordCount )
          return false;

        w = fBlock[position];
        if ( w.Marked && fMarked )
          return true;
      } while ( w.Marked || !fUnmarked );

      return true;
    }

    public void Reset()
    {
      position = -1;
    }

    /// <summary>
    /// Valid only after MoveNext has returned true; before the first call or past the end it throws
    /// InvalidOperationException.
    /// </summary>
    object IEnumerator.Current
    {
      get
      {
        if ( ( position < 0 ) || ( position >= fBlock.WordCount ) )
          throw new System.InvalidOperationException();

        return ( fBlock[position] );
      }
    }
  }

}
