using SyleVia.SDK;

namespace SyleVia.Post
{
  /// <summary>
  /// Example postprocessor: a program header, one block per motion (G0 after a rapid, else G1)
  /// and the program end. The program number and the end code are user parameters of
  /// Settings.xml.
  /// </summary>
  public class Postprocessor : TPostprocessor
  {
    TNCFile nc;
    NCBlock block;
    CountingNCWord N;
    NumericNCWord G, X, Y, Z, M;

    public override void OnStartProject( ICLDProject prj )
    {
      NumericNCWord.DecimalSeparator = Settings.DecimalSeperator;
      nc = new TNCFile( NCFiles, prj.ProjectName + ".nc" );
      N = new CountingNCWord( "N{0000}", 10, 10, 1 );
      G = new NumericNCWord( "G{00}", 0 );
      X = new NumericNCWord( "X{-####.###}", 0 );
      Y = new NumericNCWord( "Y{-####.###}", 0 );
      Z = new NumericNCWord( "Z{-####.###}", 0 );
      M = new NumericNCWord( "M{00}", 0 );
      block = new NCBlock( nc, N, G, X, Y, Z, M );
      // The first motion writes every axis
      block.Reset( G, X, Y, Z );

      nc.WriteLine( "%" );
      nc.WriteLine( "O" + Settings.Params.Int["Program.Number"] + " (" + Transliterate( prj.ProjectName ) + ")" );
      G.Show( 90 );
      block.Out();
    }

    public override void OnRapid( ICLDRapidCommand cmd, CLDArray cld )
    {
      G.v = 0;
    }

    public override void OnGoto( ICLDGotoCommand cmd, CLDArray cld )
    {
      X.v = cmd.EP.X;
      Y.v = cmd.EP.Y;
      Z.v = cmd.EP.Z;
      block.Out();
      G.v = 1;
    }

    public override void OnFinishProject( ICLDProject prj )
    {
      M.Show( Settings.Params.Int["Program.EndCode"] );
      block.Out();
      nc.WriteLine( "%" );
    }
  }
}
