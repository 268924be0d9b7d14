// Stand-in for the pEventBus library (not its code): a static, type-keyed event bus of IEventReceiver<T> objects.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace pEventBus
{
    public interface IEventReceiver<T>
    {
        void OnEvent(T e);
    }

    public static class EventBus
    {
        static readonly Dictionary<Type, List<object>> receivers = new Dictionary<Type, List<object>>();

        static EventBus()
        {
            EngineHost.Resetting += receivers.Clear;
        }

        public static void Register(object receiver)
        {
            foreach (var i in receiver.GetType().GetInterfaces()) {
                if (!i.IsGenericType || i.GetGenericTypeDefinition() != typeof(IEventReceiver<>)) continue;
                var list = For(i.GetGenericArguments()[0]);
                if (!list.Contains(receiver)) list.Add(receiver);
            }
        }

        public static void UnRegister(object receiver)
        {
            foreach (var list in receivers.Values) list.Remove(receiver);
        }

        internal static List<object> For(Type type)
        {
            if (!receivers.TryGetValue(type, out var list)) receivers[type] = list = new List<object>();
            return list;
        }
    }

    public static class EventBus<T>
    {
        public static void Raise(T e)
        {
            foreach (var r in EventBus.For(typeof(T)).ToArray()) {
                if (r is UnityEngine.Object o && o == null) continue;
                ((IEventReceiver<T>)r).OnEvent(e);
            }
        }
    }
}
