// Stand-in for the Vibration plug-in (not the plug-in's code): no device; records each call.
using UnityEngine;

public static class Vibration {
    public static int Count { get; private set; }
    public static long LastMilliseconds { get; private set; }
    static Vibration() { EngineHost.Resetting += () => { Count = 0; LastMilliseconds = 0; }; }

    public static void Vibrate(long milliseconds) {
        Count++;
        LastMilliseconds = milliseconds;
    }
}
