// Stand-in for CompositePresentationEvent<TPayload> and ThreadOption of
// Microsoft.Practices.Composite.Presentation.Events (Composite Application Library), which no
// package registry serves. Written from the way the tool-control parts call them: a working
// publish/subscribe with the thread choice and weak subscriber references.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Microsoft.Practices.Composite.Presentation.Events
{
    /// <summary>
    /// The thread a subscriber's action runs on when the event is published.
    /// </summary>
    public enum ThreadOption
    {
        /// <summary>Runs on the publisher's thread, before Publish returns.</summary>
        PublisherThread,
        /// <summary>Queued to the WPF application's dispatcher; runs directly when there is none.</summary>
        UIThread,
        /// <summary>Queued to the thread pool.</summary>
        BackgroundThread
    }

    /// <summary>
    /// An event with a payload of type TPayload. Subscribers are held weakly unless they ask to be
    /// kept alive, so a subscriber that is collected stops receiving and is dropped from the list.
    /// </summary>
    public class CompositePresentationEvent<TPayload>
    {
        private readonly List<Subscription> mSubscriptions = new List<Subscription>();

        public void Subscribe(Action<TPayload> action)
        {
            Subscribe(action, ThreadOption.PublisherThread, false);
        }

        public void Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive)
        {
            Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);
        }

        public void Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            Subscribe(action, threadOption, false);
        }

        public void Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            lock (mSubscriptions)
            {
                mSubscriptions.Add(new Subscription(action, threadOption, keepSubscriberReferenceAlive));
            }
        }

        /// <summary>
        /// Removes the first subscription made with the same target and method. An action that was
        /// never subscribed changes nothing.
        /// </summary>
        public void Unsubscribe(Action<TPayload> action)
        {
            lock (mSubscriptions)
            {
                int index = mSubscriptions.FindIndex(s => s.Matches(action));
                if (index >= 0)
                {
                    mSubscriptions.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Hands the payload to every live subscriber on the thread it asked for. The list is
        /// copied first, so a subscriber may subscribe or unsubscribe from inside its action.
        /// </summary>
        public void Publish(TPayload payload)
        {
            var deliveries = new List<KeyValuePair<Action<TPayload>, ThreadOption>>();
            lock (mSubscriptions)
            {
                for (int i = mSubscriptions.Count - 1; i >= 0; i--)
                {
                    Action<TPayload> action = mSubscriptions[i].GetAction();
                    if (action == null)
                    {
                        // The subscriber was collected.
                        mSubscriptions.RemoveAt(i);
                    }
                    else
                    {
                        deliveries.Insert(0, new KeyValuePair<Action<TPayload>, ThreadOption>(action, mSubscriptions[i].ThreadOption));
                    }
                }
            }

            foreach (var delivery in deliveries)
            {
                Deliver(delivery.Key, delivery.Value, payload);
            }
        }

        private static void Deliver(Action<TPayload> action, ThreadOption threadOption, TPayload payload)
        {
            switch (threadOption)
            {
                case ThreadOption.UIThread:
                    if (!TryBeginInvokeOnUIThread(action, payload))
                    {
                        action(payload);
                    }
                    break;

                case ThreadOption.BackgroundThread:
                    ThreadPool.QueueUserWorkItem(state => action(payload));
                    break;

                default:
                    action(payload);
                    break;
            }
        }

        /// <summary>
        /// False when there is no WPF application, including on a runtime without WPF (its
        /// assemblies then fail to load, which only happens inside BeginInvokeOnUIThread).
        /// </summary>
        private static bool TryBeginInvokeOnUIThread(Action<TPayload> action, TPayload payload)
        {
            try
            {
                return BeginInvokeOnUIThread(action, payload);
            }
            catch (Exception e) when (e is FileNotFoundException || e is TypeLoadException)
            {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool BeginInvokeOnUIThread(Action<TPayload> action, TPayload payload)
        {
            Dispatcher dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                return false;
            }

            dispatcher.BeginInvoke(action, payload);
            return true;
        }

        /// <summary>
        /// One subscriber's action. A kept-alive or static action is held as is; otherwise only a
        /// weak reference to its target and the method are held.
        /// </summary>
        private sealed class Subscription
        {
            private readonly Action<TPayload> mAction;
            private readonly WeakReference mTarget;
            private readonly MethodInfo mMethod;

            public Subscription(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
            {
                ThreadOption = threadOption;
                if (keepSubscriberReferenceAlive || action.Target == null)
                {
                    mAction = action;
                }
                else
                {
                    mTarget = new WeakReference(action.Target);
                    mMethod = action.Method;
                }
            }

            public ThreadOption ThreadOption { get; }

            /// <summary>
            /// The action to call, or null once a weakly held target has been collected.
            /// </summary>
            public Action<TPayload> GetAction()
            {
                if (mAction != null)
                {
                    return mAction;
                }

                object target = mTarget.Target;
                return target == null ? null : (Action<TPayload>)Delegate.CreateDelegate(typeof(Action<TPayload>), target, mMethod);
            }

            public bool Matches(Action<TPayload> action)
            {
                if (mAction != null)
                {
                    return mAction == action;
                }

                return ReferenceEquals(mTarget.Target, action.Target) && mMethod == action.Method;
            }
        }
    }
}
