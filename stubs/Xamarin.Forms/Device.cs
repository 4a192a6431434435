// Stand-in for Xamarin.Forms: Device, MessagingCenter, and the hooks that the device stand-in drives.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Xamarin.Forms
{
    /// <summary>
    /// Imitates Device and MessagingCenter, sending main-thread work and shown URIs to Host.
    /// </summary>
    public static class Device
    {
        public static void BeginInvokeOnMainThread(Action action) => Internals.Host.MainQueue.Add(action);

        /// <summary>
        /// Records the URI as a line of screen text instead of opening it.
        /// </summary>
        public static void OpenUri(Uri uri) => Internals.Host.Shown.Enqueue("opened: " + uri);
    }

    // Delivers a message to the subscribers of that message, sender type and argument type.
    public static class MessagingCenter
    {
        /// <summary>
        /// Subscribers are held by strong references here, where Xamarin.Forms holds them weakly.
        /// </summary>
        static readonly List<(object subscriber, string message, Type sender, Type args, Action<object, object> callback)> subscriptions =
            new List<(object, string, Type, Type, Action<object, object>)>();

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback) where TSender : class =>
            Add(subscriber, message, typeof(TSender), null, (sender, args) => callback((TSender)sender));

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback) where TSender : class =>
            Add(subscriber, message, typeof(TSender), typeof(TArgs), (sender, args) => callback((TSender)sender, (TArgs)args));

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
        {
            lock (subscriptions)
                subscriptions.RemoveAll(s => s.subscriber == subscriber && s.message == message && s.sender == typeof(TSender) && s.args == null);
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class => Deliver(sender, message, typeof(TSender), null, null);

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class =>
            Deliver(sender, message, typeof(TSender), typeof(TArgs), args);

        static void Add(object subscriber, string message, Type sender, Type args, Action<object, object> callback)
        {
            lock (subscriptions)
                subscriptions.Add((subscriber, message, sender, args, callback));
        }

        static void Deliver(object sender, string message, Type senderType, Type argsType, object args)
        {
            List<Action<object, object>> callbacks;
            lock (subscriptions)
                callbacks = subscriptions.Where(s => s.message == message && s.sender == senderType && s.args == argsType).Select(s => s.callback).ToList();
            foreach (var callback in callbacks)
                callback(sender, args);
        }
    }
}

namespace Xamarin.Forms.Internals
{
    // What the platform (here the device stand-in) drives: the main thread's queue, what is shown
    // on the screen besides the page, the count of busy operations, and where Properties are kept.
    public static class Host
    {
        public static readonly BlockingCollection<Action> MainQueue = new BlockingCollection<Action>();
        public static readonly ConcurrentQueue<string> Shown = new ConcurrentQueue<string>();
        public static int Busy;
        public static string PropertiesPath;

        public class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state) => MainQueue.Add(() => callback(state));
        }
    }
}
