// Stand-in for UnityFx.Async's AsyncUtility (not its code): queues actions to run on the next engine frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityFx.Async
{
    public static class AsyncUtility
    {
        static List<Action> queued = new List<Action>(), due = new List<Action>();

        static AsyncUtility()
        {
            EngineHost.FrameUpdate += Update;
            EngineHost.Resetting += () => {
                queued.Clear();
                due.Clear();
            };
        }

        public static void SendToMainThread(Action action) => queued.Add(action);

        // Actions queued during a frame become due at its end and run at the end of the next frame.
        static void Update()
        {
            var run = due;
            due = queued;
            queued = new List<Action>();
            foreach (var action in run) action();
        }
    }
}
