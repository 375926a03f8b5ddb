using GeneralUtils.STDefLib;

namespace SyleVia.SDK
{
  /// <summary>
  /// Walks a tree of named properties by a path of child names joined with dots, such as
  /// "Pos5D.X". A step written Name(Key) takes the item of collection Name whose key field has the
  /// value Key, or else the item at index Key, e.g. "Operation(0)"; a child whose own name is
  /// Name(Key) is taken first.
  /// </summary>
  public static class NamedPropIterator
  {
    /// <summary>
    /// Returns null when root is null or a step is not found.
    /// </summary>
    public static INamedProperty FindNode( string path, INamedProperty root )
    {
      INamedProperty node = root;
      foreach ( string step in path.Split( '.' ) )
      {
        if ( node == null )
          return null;
        INamedProperty child = node.FindChild( step );
        int p = step.IndexOf( '(' );
        if ( ( child == null ) && ( p > 0 ) && step.EndsWith( ")" ) )
          child = FindItem( node.FindChild( step.Substring( 0, p ) ) as INamedPropertiesCollection,
                            step.Substring( p + 1, step.Length - p - 2 ) );
        node = child;
      }
      return node;
    }

    private static INamedProperty FindItem( INamedPropertiesCollection collection, string key )
    {
      if ( collection == null )
        return null;
      if ( !string.IsNullOrEmpty( collection.CollectionKeyField ) )
        for ( int i = 0; i <= collection.TopItem; i++ )
        {
          INamedProperty keyProp = collection[i]?.FindChild( collection.CollectionKeyField );
          if ( ( keyProp != null ) && STDef.SameText( keyProp.ValueAsString, key ) )
            return collection[i];
        }
      int index;
      if ( int.TryParse( key, out index ) && ( index >= 0 ) && ( index <= collection.TopItem ) )
        return collection[index];
      return null;
    }
  }
}
