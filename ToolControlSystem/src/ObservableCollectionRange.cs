using Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Windows;

namespace ToolControlSystem
{
  /// <summary>
  /// Observable collection whose reads take a private lock and whose writes take that lock and then
  /// run on the UI thread, so views bound to it only see changes from the dispatcher thread.
  /// </summary>
  public class ObservableCollectionRange<T> : ObservableCollection<T>, IEnumerable<T>, IEnumerable, ICollection<T>
  {
    /// <summary>
    /// Runs on the calling thread after every locked modification, with the collection still
    /// locked, and receives the underlying item list.
    /// </summary>
    readonly Action<ICollection<T>>? mPostModifyReadOnlyAction;

    readonly object mLockObject = new object();


    public ObservableCollectionRange()
    {
      mPostModifyReadOnlyAction = null;
    }


    /// <summary>
    /// This is the constructor that must be used if you want to use collection initializers in the xaml files.
    /// </summary>
    /// <param name="postModifyReadOnlyAction"></param>
    public ObservableCollectionRange( Action<ICollection<T>>? postModifyReadOnlyAction = null )
    {
      mPostModifyReadOnlyAction = postModifyReadOnlyAction;
    }


    /// <summary>
    /// This is the constructor that must be used if you want to use collection initializers in the xaml files.
    /// </summary>
    /// <param name="collection"></param>
    /// <param name="postModifyReadOnlyAction"></param>
    public ObservableCollectionRange( List<T> collection,
                                      Action<ICollection<T>>? postModifyReadOnlyAction = null ) : base( collection )
    {
      mPostModifyReadOnlyAction = postModifyReadOnlyAction;

      // The post-modify action for the initial items runs on a background task, so it may finish
      // after the constructor returns.
      BaseThreadHelper.BackgroundTaskWithExceptionLoggingAsync( () =>
      {
        ExecuteInLock( () =>
        {
          mPostModifyReadOnlyAction?.Invoke( Items );
        } );
      } );
    }


    #region - IList<T> and inherited methods


    public new T this[ int index ]
    {
      get => EnumerableReadOverride( x => base[ index ] );
      set => ExecuteLockedOnUIThread( () => base[ index ] = value );
    }


    public void Add( T item )
    {
      Add( item, isAsync: false );
    }


    public void Add( T item,
                     bool isAsync = false )
    {
      ExecuteLockedOnUIThread( () => base.Add( item ), isAsync );
    }


    void ICollection<T>.Add( T item )
    {
      Add( item );
    }


    public bool Remove( T item )
    {
      return ExecuteLockedOnUIThread( () => base.Remove( item ) );
    }


    bool ICollection<T>.Remove( T item )
    {
      return Remove( item );
    }


    public new void RemoveAt( int index )
    {
      // These members retry once after a UI-thread timeout; Add and Remove reach the same method
      // with the default retry flag.
      ExecuteLockedOnUIThreadWithTimeout( () => base.RemoveAt( index ), allowRetryOnTimeout: true );
    }


    public void Clear()
    {
      ExecuteLockedOnUIThreadWithTimeout( base.Clear, allowRetryOnTimeout: true );
    }


    void ICollection<T>.Clear()
    {
      Clear();
    }


    public new void Insert( int index,
                            T item )
    {
      ExecuteLockedOnUIThreadWithTimeout( () => base.Insert( index, item ), allowRetryOnTimeout: true );
    }


    public new void Move( int oldIndex,
                          int newIndex )
    {
      ExecuteLockedOnUIThreadWithTimeout( () => base.Move( oldIndex, newIndex ), allowRetryOnTimeout: true );
    }

    #endregion


    /// <summary>
    /// Executes locked and calls the function in a lambda
    /// </summary>
    public void ExecuteLockedOnUIThreadWithTimeout( Action modifyAction,
                                                    bool allowRetryOnTimeout = true )
    {
      try
      {
        // The lock is held across the blocking dispatch to the UI thread; reads on the UI thread
        // take no lock, so a UI-thread handler that reads this collection does not wait for it.
        ExecuteInLock( () =>
        {
          // Throws TimeoutException when the UI thread has not started the action within 5
          // seconds; exceptions thrown on the UI thread are rethrown here wrapped.
          BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread( modifyAction,
                                                                          TimeSpan.FromSeconds( 5 ) );
          // Needs to run a post processing without a timeout on the calling thread
          mPostModifyReadOnlyAction?.Invoke( Items );
        } );
      }
      catch( TimeoutException e )
      {
        Log.Write( e );
        if( allowRetryOnTimeout )
        {
          // On timeout the single retry runs with retry disabled, so a second timeout is rethrown
          // to the caller after about 10.5 seconds in total.
          Thread.Sleep( 500 );
          ExecuteLockedOnUIThreadWithTimeout( modifyAction, false );
        }
        else
        {
          throw;
        }
      }
    }


    T_RESULT ExecuteInLock<T_RESULT>( Func<T_RESULT> theFunc )
    {
      T_RESULT? result = default( T_RESULT );
      ExecuteInLock( () => { result = theFunc.Invoke(); } );
      return result!;
    }


    public void ExecuteInLock( Action theAction )
    {
      // Taking the lock from the UI thread is only logged as a warning, not prevented.
      if( BaseThreadHelper.IsOnUIThread() )
      {
        Log.Write( Log.Type.Warning,
                   $"Unexpectedly called from UI thread: {Environment.StackTrace}" );
      }

      lock( mLockObject )
      {
        theAction.Invoke();
      }
    }


    void ExecuteLockedOnUIThread( Action modifyAction,
                                  bool isAsync )
    {
      if( isAsync )
      {
        // With isAsync the caller gets no exceptions; they are only logged on the background task.
        Task.Run( () =>
                  {
                    BaseExceptionHelper.ExceptionCatchAndLog( () =>
                                                              {
                                                                ExecuteLockedOnUIThreadWithTimeout( modifyAction );
                                                              } );
                  } );
      }
      else
      {
        ExecuteLockedOnUIThreadWithTimeout( modifyAction );
      }
    }


    T_RESULT ExecuteLockedOnUIThread<T_RESULT>( Func<T_RESULT> modifyFunc )
    {
      T_RESULT? result = default( T_RESULT );
      ExecuteLockedOnUIThreadWithTimeout( () =>  result = modifyFunc.Invoke() );
      return result!;
    }


    /// <summary>
    /// Not locked or dispatched by itself; callers must already be inside
    /// ExecuteLockedOnUIThreadWithTimeout.
    /// </summary>
    void AddRangeUnsafe( IEnumerable<T>? items,
                         bool clearCollection )
    {
      // Changes Items directly so a whole range raises one Reset instead of one notification per
      // item.
      ModifyCollectionUnsafe( collectionItems =>
                              {
                                if( clearCollection )
                                {
                                  collectionItems.Clear();
                                }

                                // A null range adds nothing; with clearCollection it just empties
                                // the collection.
                                if( items != null )
                                {
                                  foreach( T item in items )
                                  {
                                    collectionItems.Add( item );
                                  }
                                }
                              },
                              false );
    }


    public void AddRange( List<T> items,
                          bool isAsync = false )
    {
      ExecuteLockedOnUIThread( () => AddRangeUnsafe( items, false ), isAsync );
    }


    public void ClearAndAddRange( List<T> items )
    {
      ExecuteLockedOnUIThread( () => AddRangeUnsafe( items, true ), false );
    }


    /// <summary>
    /// Modifies the underlying collection directly. Raises a single reset notification unless suppressed
    /// </summary>
    void ModifyCollectionUnsafe( Action<IList<T>> modifyAction,
                                 bool suppressCollectionEvents = false )
    {
      // Throws if a CollectionChanged handler is modifying the collection during its own
      // notification.
      CheckReentrancy();
      modifyAction.Invoke( Items );
      if( !suppressCollectionEvents )
      {
        // With suppressCollectionEvents, bound views are not told about the change until a later
        // notification.
        OnPropertyChanged( new PropertyChangedEventArgs( "Count" ) );
        OnPropertyChanged( new PropertyChangedEventArgs( "Item[]" ) );
        OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
      }
    }


    public void ModifyCollection( Action<IList<T>> modifyAction,
                                  bool isAsync = false,
                                  bool suppressCollectionEvents = false )
    {
      ExecuteLockedOnUIThread( () => ModifyCollectionUnsafe( modifyAction, suppressCollectionEvents ), isAsync );
    }


    /// <summary>
    /// Have the main datagrid refresh a single item in the ListView
    /// </summary>
    /// <param name="index">index of the item being changed</param>
    /// <param name="oldItem">previous value of the item being changed</param>
    /// <param name="newItem">new value of the item being changed</param>
    public void RefreshSingleItem( int index,
                                   T oldItem,
                                   T newItem )
    {
      // Only raises the notification; the caller must already have stored newItem at index, and
      // this does not take the lock or switch to the UI thread.
      OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Replace,
                                                                 newItem,
                                                                 oldItem,
                                                                 index ) );
    }


    #region - IEnumerable<T> and inherited methods


    /// <summary>
    /// Returns an IEnumerator that iterates through this type when called in a foreach loop.
    /// </summary>
    public new IEnumerator<T> GetEnumerator()
    {
      // Enumerates a locked snapshot copy, so later changes cannot invalidate a foreach in
      // progress.
      return ToList().GetEnumerator(); // Avoid enumeration invalidations
    }


    IEnumerator<T> IEnumerable<T>.GetEnumerator()
    {
      return GetEnumerator();
    }


    IEnumerable<T> GetEnumerableUnsafe()
    {
      return Items;
    }


    public bool All( Func<T, bool> predicate )
    {
      return EnumerableReadOverride( x => x.All( predicate ) );
    }


    public bool Any( Func<T, bool> predicate )
    {
      return EnumerableReadOverride( x => x.Any( predicate ) );
    }


    /// <summary>
    /// Reads Items with no lock and no thread hop, so it does not block on the UI thread, but it
    /// can see a collection in the middle of a change.
    /// </summary>
    public bool Contains_UISafe( T value )
    {
      return GetEnumerableUnsafe().Contains( value );
    }


    public new bool Contains( T value )
    {
      return EnumerableReadOverride( x => x.Contains( value ) );
    }


    bool ICollection<T>.Contains( T value )
    {
      return Contains( value );
    }

    public new void CopyTo( T[] array,
                            int arrayIndex )
    {
      EnumerableReadOverride( x => base.CopyTo( array, arrayIndex ) );
    }


    void ICollection<T>.CopyTo( T[] array,
                                int arrayIndex )
    {
      CopyTo( array, arrayIndex );
    }


    /// <summary>
    /// Reads the count without taking the lock.
    /// </summary>
    public new int Count => base.Count;


    public int Count_Linq()
    {
      return EnumerableReadOverride( x => x.Count() );
    }


    public int Count_Linq( Func<T, bool> predicate )
    {
      return EnumerableReadOverride( x => x.Count( predicate ) );
    }


    public T ElementAt( int index )
    {
      return EnumerableReadOverride( x => x.ElementAt( index ) );
    }


    public T First()
    {
      return EnumerableReadOverride( x => x.First() );
    }


    public T FirstOrDefault()
    {
      return EnumerableReadOverride( x => x.FirstOrDefault() );
    }


    public List<T> ToList()
    {
      return EnumerableReadOverride( x => x.ToList() );
    }


    /// <summary>
    /// A chokepoint to make sure that all IEnumerable methods are thread safe and can handle the possibility
    /// that the collection could be changed while it is being enumerated.
    /// This a function that returns a value.
    /// </summary>
    T_RESULT EnumerableReadOverride<T_RESULT>( Func<IEnumerable<T>, T_RESULT> readFunction )
    {
      // Modifications only run on the UI thread, so a read there needs no lock and must not wait for it.
      if( BaseThreadHelper.IsOnUIThread() )
      {
        return readFunction( GetEnumerableUnsafe() );
      }
      return ReadWithUIThreadCheck( () =>
                                    {
                                      return ExecuteInLock( () =>
                                                            {
                                                              return readFunction( GetEnumerableUnsafe() );
                                                            } );
                                    } );
    }


    /// <summary>
    /// A chokepoint to make sure that all IEnumerable methods are thread safe and can handle the possibility
    /// that the collection could be changed while it is being enumerated.
    /// This a function that returns nothing, allowing us to keep the same style as the others.
    /// </summary>
    void EnumerableReadOverride( Action<IEnumerable<T>> readAction )
    {
      EnumerableReadOverride<Object?>( items =>
                                       {
                                         readAction( items );
                                         return null;
                                       } );
    }


    /// <summary>
    /// Wait on background thread in some cases.  We have seen many deadlocks while running on the UI thread
    /// in the past where two UI threads are waiting on one another and the whole process hangs
    /// </summary>
    T_RESULT ReadWithUIThreadCheck<T_RESULT>( Func<T_RESULT> readOnlyFunc )
    {
      // On the UI thread the read runs on a background task while the UI thread blocks waiting for
      // it, so the UI thread never holds the lock itself.
      if( BaseThreadHelper.IsOnUIThread() )
      {
        using var resetEvent = new ManualResetEvent( false );
        T_RESULT? operationResult = default( T_RESULT );
        BaseThreadHelper.BackgroundTaskWithExceptionLoggingAsync( () =>
                                                                  {
                                                                    try
                                                                    {
                                                                      operationResult = readOnlyFunc.Invoke();
                                                                    }
                                                                    finally
                                                                    {
                                                                      resetEvent.Set();
                                                                    }
                                                                  } );
        // Waits with no timeout; the finally block guarantees the signal even when the read
        // throws.
        resetEvent.WaitOne();
        return operationResult!;
      }
      else
      {
        return readOnlyFunc();
      }
    }


    #endregion
  }
}
