/*
 * Moves and zooms the target canvas from touch gestures registered with FingersScript. Start
 * builds a pan recognizer that tracks one or two touches and a scale recognizer, and lets them run
 * together so a pinch can also drag. Both callbacks act at Began and Executing only while the
 * target's SVGCanvas reports isTouchedIn. Pan writes a clamped world position. Scale multiplies
 * the local scale, clamps it and calls ScaleAround so the canvas grows about the pinch point, and
 * pinch start and end are raised on the EventBus as GestureEvent values.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using pEventBus;
using DigitalRubyShared;
using ColoringBelvinix.Event;

/// <summary>
/// Drives pan and pinch on target, which must carry a ColoringBelvinix.SVGCanvas. Each handled gesture
/// state sets that canvas's mouseAction to "gesture".
/// </summary>
public class SVGController : MonoBehaviour
{
    public GameObject target;

    private TapGestureRecognizer tapGesture;
    private TapGestureRecognizer doubleTapGesture;
    private TapGestureRecognizer tripleTapGesture;
    private SwipeGestureRecognizer swipeGesture;
    private PanGestureRecognizer panGesture;
    private ScaleGestureRecognizer scaleGesture;
    private RotateGestureRecognizer rotateGesture;
    private LongPressGestureRecognizer longPressGesture;

    private float xVelocity;
    private float yVelocity;

    /// <summary>
    /// Runs on every state change of panGesture; states other than Began, Executing and Ended do
    /// nothing.
    /// </summary>
    private void PanGestureCallback(GestureRecognizer gesture)
    {
        if (panGesture.State == GestureRecognizerState.Began)
        {
            if (!target.GetComponent<ColoringBelvinix.SVGCanvas>().isTouchedIn) return;

            target.GetComponent<ColoringBelvinix.SVGCanvas>().mouseAction = "gesture";

            return;
        }
        else if (panGesture.State == GestureRecognizerState.Executing)
        {
            if (!target.GetComponent<ColoringBelvinix.SVGCanvas>().isTouchedIn) return;

            target.GetComponent<ColoringBelvinix.SVGCanvas>().mouseAction = "gesture";

            // Screen-unit deltas are divided by 70 to give world units: a DeltaX of 140 moves the
            // canvas 2 units right.
            float dividingFactor = 70f;
            float xMove = panGesture.DeltaX / dividingFactor;
            float yMove = panGesture.DeltaY / dividingFactor;
            Vector3 pos = target.transform.position;
            pos.x += xMove;
            pos.y += yMove;

            // The clamps below allow 6·scale^e sideways and 7·scale^e vertically, and these values
            // choose e; newZoomFactor and newYZoomFactor are capped at 0.826 and 0.796.
            float zoomFactor = 0.826f;
            float yZoomFactor = 0.796f;
            float normalizedScale = NumberUtils.LerpRange(target.transform.localScale.x, AppContext.DefaultCanvasScale, AppContext.MaxCanvasScale, 0f, 1.0f);
            float lowerYZoomFactor = NumberUtils.EaseOutCirc(0.5f, 0.786f, normalizedScale);
            float newZoomFactor = Mathf.Min(zoomFactor, NumberUtils.LerpRange(target.transform.localScale.x, 1.0f, AppContext.MaxCanvasScale * 0.7f, 0.732f, 0.812f));
            float newYZoomFactor = Mathf.Min(yZoomFactor, NumberUtils.LerpRange(target.transform.localScale.x, 1.0f, AppContext.MaxCanvasScale * 0.85f, 0.705f, 0.790f));


            // Each side is clamped on its own. At scale 1 any exponent gives 1, so x stays within
            // ±6 and y within ±7. Below scale 1, x uses exponent 1, so scale 0.5 limits x to ±3.
            // At or below DefaultCanvasScale the top edge uses exponent 1.2 and the bottom edge
            // 0.1.
            if (pos.x < 0)
                if (pos.x < -6 * Mathf.Pow(target.transform.localScale.x, target.transform.localScale.x < 1 ? 1 : newZoomFactor)) pos.x = -6 * Mathf.Pow(target.transform.localScale.x, target.transform.localScale.x < 1 ? 1 : newZoomFactor);
            if (pos.x > 0)
                if (pos.x > 6 * Mathf.Pow(target.transform.localScale.x, target.transform.localScale.x < 1 ? 1 : newZoomFactor)) pos.x = 6 * Mathf.Pow(target.transform.localScale.x, target.transform.localScale.x < 1 ? 1 : newZoomFactor);
            if (pos.y > 0)
                if (pos.y > 7 * Mathf.Pow(target.transform.localScale.x, target.transform.localScale.x <= AppContext.DefaultCanvasScale ? 1.2f : newYZoomFactor)) pos.y = 7 * Mathf.Pow(target.transform.localScale.x, target.transform.localScale.x <= AppContext.DefaultCanvasScale ? 1.2f : newYZoomFactor);
            if (pos.y < 0)
                if (pos.y < -7 * Mathf.Pow(target.transform.localScale.x, target.transform.localScale.x <= AppContext.DefaultCanvasScale ? 0.1f : lowerYZoomFactor)) pos.y = -7 * Mathf.Pow(target.transform.localScale.x, target.transform.localScale.x <= AppContext.DefaultCanvasScale ? 0.1f : lowerYZoomFactor);


            target.transform.position = pos;
        }
        else if (panGesture.State == GestureRecognizerState.Ended)
        {
            // Ended is not gated by isTouchedIn.
            target.GetComponent<ColoringBelvinix.SVGCanvas>().mouseAction = "gesture";
        }
    }

    private void CreatePanGesture()
    {
        // there is no reset necessary for pan gesture, it happens automatically when ended or failed
        panGesture = new PanGestureRecognizer();
        // Two touches are allowed so a pinch also pans; 0.065 units of travel are needed before
        // Began.
        panGesture.MinimumNumberOfTouchesToTrack = 1;
        panGesture.MaximumNumberOfTouchesToTrack = 2;
        panGesture.ThresholdUnits = 0.065f;
        panGesture.StateUpdated += PanGestureCallback;
        FingersScript.Instance.AddGesture(panGesture);
    }

    private void ScaleGestureCallback(GestureRecognizer gesture)
    {
        if (scaleGesture.State == GestureRecognizerState.Began)
        {
            if (!target.GetComponent<ColoringBelvinix.SVGCanvas>().isTouchedIn) return;

            target.GetComponent<ColoringBelvinix.SVGCanvas>().mouseAction = "gesture";

            // Send Event
            EventBus<GestureEvent>.Raise(new GestureEvent { state = GestureEvent.State.PinchBegan });

            return;
        }
        else if (scaleGesture.State == GestureRecognizerState.Executing)
        {
            if (!target.GetComponent<ColoringBelvinix.SVGCanvas>().isTouchedIn) return;

            target.GetComponent<ColoringBelvinix.SVGCanvas>().mouseAction = "gesture";

            // The main camera turns the screen focus into a world point, which is then expressed
            // in the parent's local space, the space ScaleAround expects for its pivot.
            Vector2 focus = Camera.main.ScreenToWorldPoint(new Vector2(gesture.FocusX, gesture.FocusY));
            Vector2 localPoint = target.transform.worldToLocalMatrix.MultiplyPoint(focus);
            Vector2 localPointWithoutTransform = target.transform.parent.transform.worldToLocalMatrix.MultiplyPoint(focus);
            RectTransform rect = (RectTransform)target.transform;
            Vector3 prevAnchor = new Vector3(localPoint.x * 1.0f / rect.GetWidth(), -localPoint.y * 1.0f / rect.GetHeight(), 1f);

            // ScaleMultiplier is this update's step, applied to the current scale. The result is
            // held between SVGCanvas.defaultScale and AppContext.MaxCanvasScale, and a clamped
            // value is given to both axes.
            float xScale = target.transform.localScale.x * scaleGesture.ScaleMultiplier;
            float yScale = target.transform.localScale.y * scaleGesture.ScaleMultiplier;

            if (xScale < target.GetComponent<ColoringBelvinix.SVGCanvas>().defaultScale)  xScale = yScale = target.GetComponent<ColoringBelvinix.SVGCanvas>().defaultScale;
            else if (xScale > AppContext.MaxCanvasScale) xScale = yScale = AppContext.MaxCanvasScale;
            
            // The pivot is the parent-space focus times the same step.
            prevAnchor = localPointWithoutTransform * scaleGesture.ScaleMultiplier;
            ScaleAround(target, prevAnchor, new Vector3(xScale, yScale, 1f));
            return;
        }
        else if (scaleGesture.State == GestureRecognizerState.Ended)
        {
            target.GetComponent<ColoringBelvinix.SVGCanvas>().mouseAction = "gesture";
            // Send Event
            EventBus<GestureEvent>.Raise(new GestureEvent { state = GestureEvent.State.PinchEnded });
        }
    }

    /// <summary>
    /// Sets newScale and moves localPosition so the pivot, in parent-local space, keeps its place:
    /// final = pivot + (position − pivot)·ratio. Only the x ratio is used, so the scale is taken as
    /// uniform. Example: position (4,0), pivot (2,0) and scale 1 to 2 give ratio 2 and position
    /// (6,0).
    /// </summary>
    public void ScaleAround(GameObject target, Vector3 pivot, Vector3 newScale)
    {
        GameObject go = target;
        Vector3 A = go.transform.localPosition;
        Vector3 B = pivot;
        Vector3 C = A - B; // diff from object pivot to desired pivot/origin

        float RS = newScale.x / go.transform.localScale.x; // relative scale factor

        // calc final position post-scale
        Vector3 FP = B + C * RS;

        // finally, actually perform the scale/translation
        go.transform.localScale = newScale;
        go.transform.localPosition = FP;

        return;
    }

    private void CreateScaleGesture()
    {
        scaleGesture = new ScaleGestureRecognizer();
        scaleGesture.StateUpdated += ScaleGestureCallback;
        scaleGesture.ThresholdUnits = 0.01f;
        scaleGesture.ZoomSpeed = 0.85f;
        FingersScript.Instance.AddGesture(scaleGesture);
    }

    private static bool? CaptureGestureHandler(GameObject obj)
    {
        if (obj.name.StartsWith("PassThrough"))
        {
            return false;
        }
        else if (obj.name.StartsWith("NoPass"))
        {
            return true;
        }
        return null;    // don't allow or disallow the object, just pass it on up the chain to potentially
                        // the next parent, game object, etc. Basically the same as returning false for every object
    }

    void Start()
    {
        CreatePanGesture();
        CreateScaleGesture();

        // Runs after both Create calls because both recognizers must exist to be linked; it lets
        // pan and pinch execute at the same time.
        panGesture.AllowSimultaneousExecution(scaleGesture);
    }
}
