/*
 * Adds Count extension calls that route to Count_Linq, so counting goes through the collection's
 * own read path rather than LINQ's.
 */
using System;


namespace ToolControlSystem
{
  public static class ObservableCollectionRangeExtensions
  {
    public static int Count<T>( this ObservableCollectionRange<T> collection )
    {
      return collection.Count_Linq();
    }


    public static int Count<T>( this ObservableCollectionRange<T> collection, Func<T, bool> predicate )
    {
      return collection.Count_Linq( predicate );
    }
  }
}
