// Stand-in of the device: Android.App.Service and the device's service manager (started and bound services of the app).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.App
{
    /// <summary>
    /// A component of the app that runs without a screen. The device creates it with its
    /// parameterless constructor when it is first started or bound, and calls its lifecycle on
    /// the main thread: OnCreate once, OnStartCommand per start, OnBind once for all bindings,
    /// OnDestroy when it is neither started nor bound any more.
    /// </summary>
    public abstract class Service : ContextWrapper
    {
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnCreate() { }
        [return: Android.Runtime.GeneratedEnum]
        public virtual StartCommandResult OnStartCommand(Intent intent, [Android.Runtime.GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnDestroy() { }
        public void StopSelf() => StopService(new Intent(this, GetType()));
    }

    public enum StartCommandResult
    {
        Sticky = 1,
        NotSticky = 2,
    }

    [Flags]
    public enum StartCommandFlags
    {
        None = 0,
    }

    /// <summary>Declares a service of the app (its manifest entry); the device starts and binds only declared services.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    /// <summary>
    /// The device's record of the app's running services. Requests are booked at once (so a stop
    /// followed by a start makes a new instance, as on a phone); the service's own methods and the
    /// connections' callbacks run later on the main thread, in the order they were asked for.
    /// </summary>
    internal static class ServiceManager
    {
        private sealed class Record
        {
            public Type Type;
            public ComponentName Name;
            public Service Instance;
            public bool Started;
            public int LastStartId;
            public bool BinderAsked;
            public IBinder Binder;
            public readonly List<IServiceConnection> Connections = new List<IServiceConnection>();
        }

        private static readonly object Gate = new object();
        private static readonly Dictionary<Type, Record> Running = new Dictionary<Type, Record>();

        /// <summary>True while any service of the app is started or bound.</summary>
        public static bool AnyRunning
        {
            get { lock (Gate) return Running.Count > 0; }
        }

        private static Type Resolve(Intent intent, string verb)
        {
            if (intent?.ComponentType == null)
                throw new Java.Lang.IllegalArgumentException("Service Intent must be explicit: " + intent?.Action);
            var type = intent.ComponentType;
            if (!typeof(Service).IsAssignableFrom(type) || type.IsAbstract || !type.IsDefined(typeof(ServiceAttribute), false))
            {
                StandIn.Device.Report("log", $"W/ActivityManager: Unable to {verb} service {type.FullName}: not found");
                return null;
            }
            return type;
        }

        private static Record GetOrAdd(Type type)
        {
            if (!Running.TryGetValue(type, out var record))
            {
                record = new Record { Type = type, Name = new ComponentName(Application.Context?.PackageName, type.FullName) };
                Running.Add(type, record);
            }
            return record;
        }

        /// <summary>Main thread: creates the instance on first use.</summary>
        private static void EnsureCreated(Record record)
        {
            if (record.Instance != null)
                return;
            var service = (Service)Activator.CreateInstance(record.Type);
            record.Instance = service;
            service.OnCreate();
        }

        /// <summary>Under the lock: ends the service if it is neither started nor bound.</summary>
        private static void EndIfUnused(Record record)
        {
            if (record.Started || record.Connections.Count > 0)
                return;
            Running.Remove(record.Type);
            StandIn.Device.Post(() => record.Instance?.OnDestroy());
        }

        public static ComponentName Start(Intent intent)
        {
            var type = Resolve(intent, "start");
            if (type == null)
                return null;
            Record record;
            int startId;
            lock (Gate)
            {
                record = GetOrAdd(type);
                record.Started = true;
                startId = ++record.LastStartId;
            }
            StandIn.Device.Post(() =>
            {
                EnsureCreated(record);
                record.Instance.OnStartCommand(intent, StartCommandFlags.None, startId);
            });
            return record.Name;
        }

        public static bool Stop(Intent intent)
        {
            var type = Resolve(intent, "stop");
            if (type == null)
                return false;
            lock (Gate)
            {
                if (!Running.TryGetValue(type, out var record) || !record.Started)
                    return false;
                record.Started = false;
                EndIfUnused(record);
                return true;
            }
        }

        /// <summary>Every binding creates the service if needed (the app binds with AutoCreate only).</summary>
        public static bool Bind(Intent intent, IServiceConnection connection)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));
            var type = Resolve(intent, "bind");
            if (type == null)
                return false;
            Record record;
            lock (Gate)
            {
                record = GetOrAdd(type);
                if (record.Connections.Contains(connection))
                    return true;
                record.Connections.Add(connection);
            }
            StandIn.Device.Post(() =>
            {
                EnsureCreated(record);
                if (!record.BinderAsked)
                {
                    record.BinderAsked = true;
                    record.Binder = record.Instance.OnBind(intent);
                }
                bool stillBound;
                lock (Gate)
                    stillBound = record.Connections.Contains(connection);
                // A service whose OnBind gives no binder never connects.
                if (stillBound && record.Binder != null)
                    connection.OnServiceConnected(record.Name, record.Binder);
            });
            return true;
        }

        /// <summary>Ends the bindings of this connection; OnServiceDisconnected is not called (that is only for a service that dies).</summary>
        public static void Unbind(IServiceConnection connection)
        {
            lock (Gate)
            {
                var records = Running.Values.Where(r => r.Connections.Contains(connection)).ToList();
                if (records.Count == 0)
                    throw new Java.Lang.IllegalArgumentException("Service not registered: " + connection);
                foreach (var record in records)
                {
                    record.Connections.Remove(connection);
                    EndIfUnused(record);
                }
            }
        }
    }
}
