// Stand-in for the global Timer utility (not its code): one-shot callbacks after a delay on the engine's frame clock.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Timer
{
    static readonly List<Timer> timers = new List<Timer>();

    static Timer()
    {
        EngineHost.FrameUpdate += Update;
        EngineHost.Resetting += timers.Clear;
    }

    readonly float startTime, duration;
    readonly Action onComplete;
    bool isDone, isCancelled;

    Timer(float duration, Action onComplete)
    {
        startTime = Time.time;
        this.duration = duration;
        this.onComplete = onComplete;
    }

    public static Timer Register(float duration, Action onComplete)
    {
        var timer = new Timer(duration, onComplete);
        timers.Add(timer);
        return timer;
    }

    public void Cancel()
    {
        if (isDone) return;
        isCancelled = true;
        timers.Remove(this);
    }

    static void Update()
    {
        foreach (var timer in timers.ToArray()) {
            if (timer.isCancelled || Time.time - timer.startTime < timer.duration) continue;
            timer.isDone = true;
            timers.Remove(timer);
            timer.onComplete?.Invoke();
        }
    }
}
