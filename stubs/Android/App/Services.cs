// Stand-in plumbing, not an Android API: the phone's side of started services (what Android's
// ActivityManager does): one instance per service class, created on the first start.
using System;
using System.Collections.Generic;
using Android.Content;
using Xamarin.Essentials;

namespace Android.App
{
    static class Services
    {
        static readonly Dictionary<Type, Service> running = new Dictionary<Type, Service>();
        static int startId;

        /// <summary>Like Android: later on the main thread, OnCreate once, then OnStartCommand.</summary>
        public static void Start(Intent intent) => Android.Stand.Phone.OnMain(() =>
        {
            var type = intent.Component ?? throw new ArgumentException("Service Intent must be explicit: " + intent.Action);
            if (!running.TryGetValue(type, out var service))
            {
                service = (Service)Activator.CreateInstance(type);
                running[type] = service;
                PhoneState.Show($"[service] {type.Name} started");
                service.OnCreate();
            }
            service.OnStartCommand(intent, 0, ++startId);
        }, later: true);

        /// <summary>StopSelf: a running service is destroyed afterwards, once.</summary>
        public static void Stop(Service service)
        {
            var type = service.GetType();
            if (!running.TryGetValue(type, out var s) || s != service) return;
            running.Remove(type);
            Android.Stand.Phone.OnMain(() =>
            {
                PhoneState.Show($"[service] {type.Name} stopped");
                service.OnDestroy();
            }, later: true);
        }
    }
}
