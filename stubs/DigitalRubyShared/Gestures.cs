// Stand-in for the DigitalRubyShared touch gesture library (not its code): pan and pinch recognised each engine frame from Input touches.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DigitalRubyShared
{
    /// <summary>
    /// Only pan and pinch are recognised here, by polling the live touch list once per engine frame
    /// through one FingersScript that is not a MonoBehaviour. This state enum lacks the Cancelled
    /// and Failed states of Fingers, so a gesture only goes from Possible through Began and
    /// Executing to Ended. It then drops back to Possible without raising StateUpdated.
    /// </summary>
    public enum GestureRecognizerState { Possible, Began, Executing, Ended }

    public delegate void GestureRecognizerStateUpdatedDelegate(GestureRecognizer gesture);

    public abstract class GestureRecognizer
    {
        /// <summary>
        /// This is a fixed 160 pixels per threshold unit on every screen. Fingers converts
        /// ThresholdUnits using the device's screen density instead.
        /// </summary>
        const float PixelsPerUnit = 160f;

        readonly HashSet<GestureRecognizer> simultaneous = new HashSet<GestureRecognizer>();
        int lastCount;
        Vector2 startFocus, prevFocus;
        float startDistance, prevDistance;

        public event GestureRecognizerStateUpdatedDelegate StateUpdated;
        public GestureRecognizerState State { get; private set; }
        public float FocusX { get; private set; }
        public float FocusY { get; private set; }
        public float DeltaX { get; private set; }
        public float DeltaY { get; private set; }
        public float ThresholdUnits { get; set; }
        public int MinimumNumberOfTouchesToTrack { get; set; } = 1;
        public int MaximumNumberOfTouchesToTrack { get; set; } = 1;

        public void AllowSimultaneousExecution(GestureRecognizer other)
        {
            simultaneous.Add(other);
            other.simultaneous.Add(this);
        }

        internal bool Active => State == GestureRecognizerState.Began || State == GestureRecognizerState.Executing;

        internal bool OwnerDestroyed => StateUpdated != null
            && StateUpdated.GetInvocationList().Any(d => d.Target is UnityEngine.Object o && o == null);

        protected float Threshold => ThresholdUnits * PixelsPerUnit;

        // Whether the touches have moved far enough from where they went down to begin.
        protected virtual bool Exceeded(Vector2 moved, float distanceChange) => false;

        // Reads this frame's change; false when nothing changed.
        protected virtual bool Changed(float distance, float prevDistance) => false;

        protected virtual void Clear() { }

        void Set(GestureRecognizerState state)
        {
            State = state;
            StateUpdated?.Invoke(this);
        }

        internal void Process(List<Vector2> touches, IEnumerable<GestureRecognizer> others)
        {
            int n = Math.Min(touches.Count, MaximumNumberOfTouchesToTrack);
            if (n < MinimumNumberOfTouchesToTrack) {
                if (Active) {
                    DeltaX = DeltaY = 0;
                    Clear();
                    Set(GestureRecognizerState.Ended);
                }
                State = GestureRecognizerState.Possible;
                lastCount = 0;
                return;
            }
            var focus = Vector2.zero;
            for (int i = 0; i < n; i++) focus += touches[i];
            focus /= n;
            float distance = n > 1 ? (touches[0] - touches[1]).magnitude : 0;
            FocusX = focus.x;
            FocusY = focus.y;
            if (n != lastCount) {
                prevFocus = focus;
                prevDistance = distance;
                if (!Active) {
                    startFocus = focus;
                    startDistance = distance;
                }
                lastCount = n;
            }
            if (!Active) {
                if (!Exceeded(focus - startFocus, Math.Abs(distance - startDistance))) return;
                if (others.Any(g => g != this && g.Active && !simultaneous.Contains(g))) return;
                prevFocus = focus;
                prevDistance = distance;
                Set(GestureRecognizerState.Began);
                return;
            }
            DeltaX = focus.x - prevFocus.x;
            DeltaY = focus.y - prevFocus.y;
            bool changed = Changed(distance, prevDistance) || DeltaX != 0 || DeltaY != 0;
            prevFocus = focus;
            prevDistance = distance;
            if (changed) Set(GestureRecognizerState.Executing);
        }
    }

    public class PanGestureRecognizer : GestureRecognizer
    {
        protected override bool Exceeded(Vector2 moved, float distanceChange) => moved.magnitude >= Threshold;
    }

    public class ScaleGestureRecognizer : GestureRecognizer
    {
        public float ZoomSpeed { get; set; } = 1f;
        public float ScaleMultiplier { get; private set; } = 1f;

        public ScaleGestureRecognizer()
        {
            MinimumNumberOfTouchesToTrack = MaximumNumberOfTouchesToTrack = 2;
        }

        protected override bool Exceeded(Vector2 moved, float distanceChange) => distanceChange >= Threshold;

        protected override bool Changed(float distance, float prevDistance)
        {
            ScaleMultiplier = prevDistance > 0 ? 1 + (distance / prevDistance - 1) * ZoomSpeed : 1f;
            return distance != prevDistance;
        }

        protected override void Clear() => ScaleMultiplier = 1f;
    }

    // Declared by the caller but never created or recognised here.
    public class TapGestureRecognizer : GestureRecognizer { }
    public class SwipeGestureRecognizer : GestureRecognizer { }
    public class RotateGestureRecognizer : GestureRecognizer { }
    public class LongPressGestureRecognizer : GestureRecognizer { }

    public class FingersScript
    {
        static FingersScript instance;
        readonly List<GestureRecognizer> gestures = new List<GestureRecognizer>();

        static FingersScript()
        {
            EngineHost.FrameUpdate += () => instance?.Update();
            EngineHost.Resetting += () => instance = null;
        }

        public static FingersScript Instance => instance ?? (instance = new FingersScript());

        public void AddGesture(GestureRecognizer gesture)
        {
            if (!gestures.Contains(gesture)) gestures.Add(gesture);
        }

        void Update()
        {
            gestures.RemoveAll(g => g.OwnerDestroyed);
            var touches = new List<Vector2>();
            // Only Input touches are read here and mouse input is never added, although Fingers
            // can treat the mouse pointer as a finger.
            for (int i = 0; i < Input.touchCount; i++) {
                var touch = Input.GetTouch(i);
                if (touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled) touches.Add(touch.position);
            }
            foreach (var g in gestures.ToArray()) g.Process(touches, gestures);
        }
    }
}
