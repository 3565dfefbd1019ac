using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;


namespace ToolControlSystem
{
  public static class BaseThreadHelper
  {
    private static bool sWpfMissing;


    /// <summary>
    /// Whether a WPF application is running. Where WPF itself is missing (a host without it, e.g.
    /// Mono) there is none; the calls into WPF stay in the methods marked NoInlining, which are
    /// then never compiled.
    /// </summary>
    private static bool HasApplication
    {
      get
      {
        if( sWpfMissing )
        {
          return false;
        }

        try
        {
          return ApplicationIsRunning();
        }
        catch( Exception e ) when( e is FileNotFoundException || e is TypeLoadException )
        {
          sWpfMissing = true;
          return false;
        }
      }
    }


    [MethodImpl( MethodImplOptions.NoInlining )]
    private static bool ApplicationIsRunning()
    {
      return Application.Current != null;
    }


    [MethodImpl( MethodImplOptions.NoInlining )]
    private static bool IsOnApplicationThread()
    {
      return Application.Current?.Dispatcher.CheckAccess() == true;
    }

    /// <summary>
    /// On desktop mode, this determines if it is on the UI thread.
    /// Without an application, this always returns false.
    /// </summary>
    public static bool IsOnUIThread()
    {
      // Returns false when there is no WPF Application, for example in a service host.
      return HasApplication && IsOnApplicationThread();
    }


    /// <summary>
    /// If the application is using the UI thread for execution, launch the action in a Dispatcher.BeginInvoke on the UI thread
    /// If there is no UI thread, run the action directly.
    /// </summary>
    /// <param name="action">Task to perform.</param>
    public static void LaunchOnUIThreadNoExceptionHandlingAsync( Action action )
    {
      if( HasApplication )
      {
        BeginInvokeOnApplicationThread( action );

        return;
      }

      action.Invoke();
    }


    [MethodImpl( MethodImplOptions.NoInlining )]
    private static void BeginInvokeOnApplicationThread( Action action )
    {
      // Queued at Background priority, so it runs after input and render work already waiting on
      // the dispatcher.
      Application.Current.Dispatcher.BeginInvoke( DispatcherPriority.Background, action );
    }


    /// <summary>
    /// Launches the action asynchronously on the UI thread and logs any exception.
    /// Implementation:
    /// UI calls LaunchOnUIThreadWithExceptionLoggingAsync().
    /// It launches execution of action to the UI thread with LaunchOnUiThreadNoExceptionHandling
    /// LaunchOnUiThreadNoExceptionHandling simply goes to the UI thread and executes the Action.
    /// </summary>
    public static void LaunchOnUIThreadWithExceptionLoggingAsync( Action action )
    {
      LaunchOnUIThreadNoExceptionHandlingAsync( () =>
                                                {
                                                  BaseExceptionHelper.ExceptionCatchAndLog( action );
                                                } );
    }


    public static void LaunchOnUIThreadWithExceptionsOnCallingThread( Action action,
                                                                      TimeSpan? timeout = null )
    {
      if( HasApplication )
      {
        InvokeOnApplicationThread( action, timeout );
      }
      else
      {
        action();
      }
    }


    [MethodImpl( MethodImplOptions.NoInlining )]
    private static void InvokeOnApplicationThread( Action action,
                                                   TimeSpan? timeout )
    {
      if( Application.Current != null )
      {
        Exception? exception = null;
        // Set to false as the first thing the dispatched delegate does, so it only tells whether
        // the UI thread started the action within the timeout, not whether it finished.
        bool timedOut = true;

        if( timeout == null )
        {
          Application.Current.Dispatcher.Invoke( () =>
                                                 {
                                                   try
                                                   {
                                                     timedOut = false;
                                                     action();
                                                   }
                                                   catch( Exception e )
                                                   {
                                                     exception = e;
                                                   }
                                                 } );
        }
        else
        {
          Application.Current.Dispatcher.Invoke( new Action( () =>
                                                 {
                                                   try
                                                   {
                                                     timedOut = false;
                                                     action();
                                                   }
                                                   catch( Exception e )
                                                   {
                                                     exception = e;
                                                   }
                                                 } ),
                                                 (TimeSpan)timeout );
          if( timedOut )
          {
            throw new TimeoutException( "Timed-out waiting for UI thread." );
          }
        }

        // A ToolControlException is rewrapped with the same Condition so callers can still filter
        // on it; anything else is wrapped in a plain Exception.
        if( exception is ToolControlException knowTCException )
        {
          throw new ToolControlException( knowTCException.Condition, knowTCException );
        }

        if( exception != null )
        {
          throw new Exception( "UI Thread Exception", exception );
        }
      }
      else
      {
        // With no Application the action runs inline and its exceptions propagate unwrapped.
        action();
      }
    }


    public static T LaunchOnUIThreadWithExceptionsOnCallingThread<T>( Func<T> action )
    {
      T? result = default( T );
      LaunchOnUIThreadWithExceptionsOnCallingThread( () => { result = action(); } );
      return result!;
    }


    /// <summary>
    /// Either launches the action on or off the UI thread.
    /// In either case, it performs it with the normal exception handling logging infrastructure.
    /// </summary>
    public static void LaunchOnUIThread( bool isAsync,
                                         Action theAction )
    {
      if( isAsync )
      {
        LaunchOnUIThreadWithExceptionLoggingAsync( theAction );
      }
      else
      {
        LaunchOnUIThreadWithExceptionsOnCallingThread( theAction );
      }
    }


    public static void RefreshOnUIThread( this System.ComponentModel.ICollectionView view,
                                          bool isAsync = true,
                                          Action? callback = null )
    {
      LaunchOnUIThread( isAsync, () =>
                                 {
                                   view.Refresh();
                                   // The callback runs off the UI thread after Refresh; a null
                                   // callback is ignored.
                                   BackgroundTaskWithExceptionLoggingAsync( callback );
                                 } );
    }


    /// <summary>
    /// Launches a task that will always be off the UI thread.
    /// </summary>
    public static void BackgroundTaskWithExceptionLoggingAsync( Action? action )
    {
      if( action != null )
      {
        Task.Run( () =>
                  {
                    BaseExceptionHelper.ExceptionCatchAndLog( action );
                  } );
      }
    }
  }
}
