/*
 * Lets the player paint an SVG picture held by an SVGRenderer on the same object, in two modes:
 * numbered coloring, where a tap fills a shape only if its class matches the selected palette
 * class, and free custom coloring, where a tap fills any classed shape with the chosen colour.
 * Each frame, Update reads a press and its release and hit-tests the canvas collider with 2D
 * raycasts. It then finds the shape under the press by bounds and triangle tests, changes that
 * shape's fill, records it by fill id in the current game's saved CompletedShape table, and calls
 * UpdateRenderer. Shared AppContext fields hold the selected class and colours. Events from the
 * bus switch the guide tint, block input during gestures and tween the canvas back on preview or
 * completion. Other methods rebuild layer state from saved progress, tint hints, duplicates or
 * small pieces, and fill the picture in batches or one shape at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using BizzyBeeGames.ColorByNumbers;
using ColoringBelvinix.Event;
using pEventBus;
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

namespace ColoringBelvinix {
/// <summary>
/// Receives UI, game, gesture and palette events through EventBus once Start registers it;
/// OnDestroy unregisters it, so handlers stop after the object is destroyed.
/// </summary>
public class SVGCanvas : MonoBehaviour, IEventReceiver<UIEvent>, IEventReceiver<GameEvent>, IEventReceiver<GestureEvent>, IEventReceiver<PaletteButtonEvent> {

    /// <summary>
    /// Coloring paints only shapes of the selected class with their original colour; Custom paints
    /// any classed shape with a free colour and saves it as a "#RRGGBB" string.
    /// </summary>
    public enum Mode
    {
        Coloring,
        Custom
    }

    public Mode mode;
    public SnapScrollContainer scrollContainer;

    /// <summary>
    /// While false, Update and the palette and gesture handlers return at once, so the canvas
    /// ignores input.
    /// </summary>
    public bool active = true;

    /// <summary>
    /// True when the last press landed on this canvas with no other collider hit; release handling
    /// needs it before showing the "choose a colour" toast.
    /// </summary>
    public bool isTouchedIn = false;

    /// <summary>
    /// Set to "canvas" on a canvas press, "palette" on a palette press and "etc" on any UI event;
    /// release painting runs only while it is "canvas", so a UI or palette event between press and
    /// release cancels the tap.
    /// </summary>
    [System.NonSerialized]public string mouseAction = "";

    /// <summary>
    /// Scale that the preview and completion tweens return the canvas to, on both axes.
    /// </summary>
    public float defaultScale = 0;

    /// <summary>
    /// Replaced by the touch radius on each touch press and passed on to the bounds test in
    /// InsideShape.
    /// </summary>
    private float touchRadius = 10;
    Ray ray;
    RaycastHit hit;
    /// <summary>
    /// Screen position of the press; release handling raycasts and paints here, not at the release
    /// position, so a drag still paints the shape first touched.
    /// </summary>
    Vector2 downPosition;
    /// <summary>
    /// Time.time of the last press; the long-press check in DrawColoringCanvas measures the hold
    /// against it.
    /// </summary>
    float timePressed = 0;
    float timeLastPress = 0;

    /// <summary>
    /// True between a canvas press and its release or long press; the long-press check fires only
    /// while it is set, so it runs once per press.
    /// </summary>
    bool isMousePressed = false;
    /// <summary>
    /// Set when a long press has picked a hint class, so the release that follows doesn't also
    /// paint.
    /// </summary>
    bool isLongTouched = false;
    string foundClsName;

    /// <summary>
    /// World-space press point used by GetRegionClassName for its raycast; _localMousePosition is
    /// the same point in this transform's local space, which shape vertices and bounds use.
    /// </summary>
    Vector2 _mousePos2D;
    Vector2 _localMousePosition;

    /// <summary>
    /// Set by a gesture press and cleared when a pinch ends; while set, a long press still counts
    /// as handled but shows no hint.
    /// </summary>
    bool isBlocked = false;
    /// <summary>
    /// paintableCount is the number of classed shapes and paintedCount the number painted;
    /// InitLayers sets both, and _tick stops when they match.
    /// </summary>
    int paintableCount = 0;
    int paintedCount = 0;

    private Timer _paletteTimer;
    private Timer _timer;
    /// <summary>
    /// Guards the completion sequence in DrawRegionColor so it starts once per picture; InitLayers
    /// clears it.
    /// </summary>
    bool _isLastClicked = false;

    /// <summary>
    /// Per class name, the number of painted shapes and of all classed shapes; a palette button is
    /// marked complete when the two counts match and are above zero.
    /// </summary>
    private Dictionary<string, int> _completeLayersOfClasses = new Dictionary<string, int>();
    private Dictionary<string, int> _allLayersOfClasses = new Dictionary<string, int>();

    /// <summary>
    /// Any UI event sets mouseAction to "etc", which stops a pending canvas release from painting;
    /// only SHOW_PREVIEW also animates.
    /// </summary>
    public void OnEvent(UIEvent e)
    {
        if (e.action == UIEvent.Action.SHOW_PREVIEW)
        {
            // Scale goes to defaultScale and anchored position to (0, 250), the same targets as on
            // completion but with a duration of 350 instead of 1250.
            RectTransform rectTransform = gameObject.transform as RectTransform;

            float oriScale = rectTransform.localScale.x;
            Tween.ScaleX(rectTransform, Tween.TweenStyle.EaseOut, oriScale, defaultScale, 350, Tween.LoopType.None);

            oriScale = rectTransform.localScale.y;
            Tween.ScaleY(rectTransform, Tween.TweenStyle.EaseOut, oriScale, defaultScale, 350, Tween.LoopType.None);

            float oriPos = rectTransform.anchoredPosition.x;
            Tween.PositionX(rectTransform, Tween.TweenStyle.EaseOut, oriPos, 0, 350, true, Tween.LoopType.None);

            oriPos = rectTransform.anchoredPosition.y;
            Tween.PositionY(rectTransform, Tween.TweenStyle.EaseOut, oriPos, 250, 350, true, Tween.LoopType.None);
        }
        mouseAction = "etc";
    }

    /// <summary>
    /// On game completion, tweens the canvas to the same resting scale and position as the preview,
    /// more slowly.
    /// </summary>
    public void OnEvent(GameEvent e)
    {
        if(e.state == GameEvent.State.Completed){
            RectTransform rectTransform = gameObject.transform as RectTransform;

            float oriScale = rectTransform.localScale.x;
            Tween.ScaleX(rectTransform, Tween.TweenStyle.EaseOut, oriScale, defaultScale, 1250, Tween.LoopType.None);

            oriScale = rectTransform.localScale.y;
            Tween.ScaleY(rectTransform, Tween.TweenStyle.EaseOut, oriScale, defaultScale, 1250, Tween.LoopType.None);

            float oriPos = rectTransform.anchoredPosition.x;
            Tween.PositionX(rectTransform, Tween.TweenStyle.EaseOut, oriPos, 0, 1250, true, Tween.LoopType.None);

            oriPos = rectTransform.anchoredPosition.y;
            Tween.PositionY(rectTransform, Tween.TweenStyle.EaseOut, oriPos, 250, 1250, true, Tween.LoopType.None);
        }
    }

    /// <summary>
    /// A palette press in Coloring mode claims mouseAction, so a pending canvas release won't
    /// paint, and tints the pressed class's unpainted shapes as a guide.
    /// </summary>
    public void OnEvent(PaletteButtonEvent e)
    {
        if(!active){
            return;
        }
        if(mode == Mode.Coloring && e.state == PaletteButtonEvent.State.Press){
            mouseAction = "palette";
            UpdateGuideLayer(e.selectedClass);
        }
    }

    /// <summary>
    /// A gesture press blocks long-press hints until a pinch ends; other states leave the flag
    /// alone.
    /// </summary>
    public void OnEvent(GestureEvent e)
    {
        if(!active){
            return;
        }
        if(e.state == GestureEvent.State.Press){
            isBlocked = true;
        }else if (e.state == GestureEvent.State.PinchEnded){
            isBlocked = false;
        }
    }

    private SVGRenderer _renderer;
    /// <summary>
    /// The renderer must sit on this object; every layer method reads _renderer.vectorGraphics.
    /// </summary>
    void Awake() {
        _renderer = GetComponent<SVGRenderer>();
    }

    // Use this for initialization
    void Start() {
        // Clears any class and colour left selected from a previous picture before joining the
        // bus.
        AppContext.currentClsName = null;
        AppContext.currentColor = null;
        AppContext.currentCustomColor = null;
        EventBus.Register(this);
    }

    // Update is called once per frame
    void Update() {
        if(!active){
            return;
        }

        // Each frame handles input for the current mode; mode may change between frames.
        if(mode == Mode.Coloring){
            DrawColoringCanvas();
        }else{
            DrawCustomCanvas();
        }
    }

    private void OnDestroy() {
        EventBus.UnRegister(this);
    }

    /// <summary>
    /// True only if at least one hit has a collider and all hit colliders share this object's name;
    /// hits without a collider are ignored, and an empty array gives false.
    /// </summary>
    private bool HitCanvasCollider(RaycastHit2D[] hits){
            bool hitSVG = false;
            bool hitOther = false;
            foreach (RaycastHit2D hit in hits) {
                if(hit.collider) {
                    hitSVG = true;
                    if(!hit.collider.name.Equals(name)){
                        hitOther = true;
                        break;
                    }
                }
            }
        return hitSVG && !hitOther;
    }

    private void DrawCustomCanvas(){
        // Touch phases are read from the first touch only; positions come from Input.mousePosition
        // for both touch and mouse.
        bool isTouched = Input.touchCount >= 1 && Input.GetTouch(0).phase == TouchPhase.Began;
        bool isReleased = Input.touchCount >= 1 && Input.GetTouch(0).phase == TouchPhase.Ended;

        // A custom-mode press always claims mouseAction and records the position, even when it
        // lands outside the canvas; isTouchedIn records whether it was inside.
        if (isTouched || Input.GetMouseButtonDown(0)) {
            mouseAction = "canvas";
            isMousePressed = true;
            timePressed = Time.time;
            downPosition = Input.mousePosition;
            Vector3 pos = Camera.main.ScreenToWorldPoint(downPosition);
            _mousePos2D = new Vector2(pos.x, pos.y);
            _localMousePosition = transform.worldToLocalMatrix.MultiplyPoint(GUIPointToWorld(_mousePos2D));
            RaycastHit2D[] hits = Physics2D.RaycastAll( new Vector2( pos.x, pos.y ), Vector2.zero );
            if(HitCanvasCollider(hits)){
                isTouchedIn = true;
            }else{
                isTouchedIn = false;
            }

        }else if (isReleased || Input.GetMouseButtonUp(0)){

            // Re-tests the press point; if another collider lies there, the release is dropped
            // without clearing isMousePressed.
            Vector3 pos = Camera.main.ScreenToWorldPoint(downPosition);
            RaycastHit2D hitNoTouch = Physics2D.Raycast( new Vector2( pos.x, pos.y ), Vector2.zero );
            if (hitNoTouch.collider && !hitNoTouch.collider.name.Equals(name)) {
                return;
            }
            isMousePressed = false;

            // With no colour chosen, a press inside the canvas gives a vibration (if enabled) and
            // a toast instead of painting.
            if(AppContext.currentCustomColor == null && mouseAction.Equals("canvas") && isTouchedIn){
                if(GameHelper.gameData.Settings.Vibrator == true){
                    Vibration.Vibrate(AppContext.SHORT_VIBRATE);
                }
                ToastPlugin.ToastHelper.ShowToast(Localized.GetString("please_choose_a_color_from_pallet"), false);
            }else if(AppContext.currentCustomColor != null && mouseAction.Equals("canvas")){
                DrawCustomColor(downPosition);
            }
        }
    }

    private void DrawColoringCanvas(){
        bool isTouched = Input.touchCount >= 1 && Input.GetTouch(0).phase == TouchPhase.Began;
        bool isReleased = Input.touchCount >= 1 && Input.GetTouch(0).phase == TouchPhase.Ended;

        // Unlike custom mode, the press state is recorded only when the canvas alone is hit; a
        // press elsewhere just clears isTouchedIn and leaves mouseAction as it was.
        if (isTouched || Input.GetMouseButtonDown(0)) {
            timePressed = Time.time;
            if(isTouched){
                touchRadius = Input.GetTouch(0).radius;
            }

            Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            RaycastHit2D[] hits = Physics2D.RaycastAll( new Vector2( pos.x, pos.y ), Vector2.zero );
            if(HitCanvasCollider(hits)){
                isTouchedIn = true;
                mouseAction = "canvas";
                isLongTouched = false;
                isMousePressed = true;
                downPosition = Input.mousePosition;
                _mousePos2D = new Vector2(pos.x, pos.y);
                _localMousePosition = transform.worldToLocalMatrix.MultiplyPoint(GUIPointToWorld(_mousePos2D));
            }else{
                isTouchedIn = false;
            }
        }else if (isReleased || Input.GetMouseButtonUp(0)){
            isMousePressed = false;
            // Raycasts at the press point, not the release point; another collider there drops the
            // release.
            Vector3 pos = Camera.main.ScreenToWorldPoint(downPosition);
            RaycastHit2D hitNoTouch = Physics2D.Raycast( new Vector2( pos.x, pos.y ), Vector2.zero );
            if (hitNoTouch.collider && !hitNoTouch.collider.name.Equals(name)) {
                return;
            }
            isMousePressed = false;

            // With no class selected yet, a canvas tap only warns, and nothing else runs this
            // frame, including the long-press check below.
            if(AppContext.currentClsName == null){
                if(isTouchedIn && mouseAction.Equals("canvas")){
                    if(GameHelper.gameData.Settings.Vibrator == true){
                        Vibration.Vibrate(AppContext.SHORT_VIBRATE);
                    }
                    ToastPlugin.ToastHelper.ShowToast(Localized.GetString("please_choose_a_color_from_pallet"), false);
                }
                return;
            }
            // A release after a long press was already used for the hint, so it doesn't paint.
            if(!isLongTouched && mouseAction.Equals("canvas")){
                DrawRegionColor(downPosition);
            }
        }

        // The long press runs only when the press-and-hold setting allows it, and fires once per
        // press after 0.16 seconds held on the canvas.
        if(! GameHelper.IsPressAndHold())return;
        float interval = Time.time - timePressed;
        // Example: a press at Time.time 10.00 gives an interval of 0.16 at 10.16, so the class
        // under the original press point is looked up and hinted, and isMousePressed is cleared so
        // later frames don't repeat it.
        if (isTouchedIn && mouseAction.Equals("canvas") && isMousePressed && interval >= 0.16f) {
            string cls = GetRegionClassName(_mousePos2D, _localMousePosition);
            // isLongTouched is set before the block check, so a long press during a gesture still
            // suppresses the release tap.
            isLongTouched = true;
            isMousePressed = false;
            if(isBlocked){
                return;
            }
            if(cls.Length > 0){
                DrawHintLayer(cls);
            }
        }
    }

    /// <summary>
    /// Custom mode ignores class matching: the first classed shape under the point, in layer then
    /// shape order, takes the chosen colour even if already painted, and the colour is saved as
    /// "#RRGGBB" under its fill id.
    /// </summary>
    private void DrawCustomColor(Vector3 pos) {
        Vector3 worldPos = Camera.main.ScreenToWorldPoint(pos);
        Vector2 touch = new Vector2( worldPos.x, worldPos.y );
        RaycastHit2D hit = Physics2D.Raycast( touch, Vector2.zero );
        if (hit.collider) {
            if(!hit.collider.name.Equals(name)){
                return;
            }
            Vector2 localPosition = transform.worldToLocalMatrix.MultiplyPoint(GUIPointToWorld(touch));

            SVGLayer[] layers = _renderer.vectorGraphics.layers;
            int length = layers.Length;
            bool hitShape = false;

            for (int i = 0; i < length; i++) {
                if (layers[i].shapes != null){
                    for (int j = 0, l = layers[i].shapes.Length ; j < l; ++j) {
                        if (InsideShape(layers[i].shapes[j], localPosition) && layers[i].shapes[j].fill.className.Length > 0) {

                            // paintedCount rises only on a shape's first paint, so recolouring
                            // doesn't count twice.
                            if(!layers[i].shapes[j].fill.isPainted){
                                ++paintedCount;
                            }
                            layers[i].shapes[j].fill.isPainted = true;
                            // Value needs a chosen colour, which DrawCustomCanvas checks before
                            // calling.
                            layers[i].shapes[j].fill.color = AppContext.currentCustomColor.Value;
                            string htmlColor = "#" + ColorUtility.ToHtmlStringRGB(layers[i].shapes[j].fill.color);
                            GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Custom.CompletedShape[layers[i].shapes[j].fill.id] = htmlColor;
                            hitShape = true;
                            break;
                        }
                    }
                    if (hitShape)
                        break;
                }
            }
            // Rendering is refreshed even when no shape was hit.
            _renderer.UpdateRenderer();
        }
    }

    /// <summary>
    /// Handles a tap in Coloring mode. It paints the first shape under the point that has a class,
    /// belongs to the selected class and isn't black in RGB, using AppContext.currentColor, then
    /// checks for a finished class or picture.
    /// </summary>
    private void DrawRegionColor(Vector3 pos){
        if(_timer != null){
            _timer.Cancel();
        }
        Vector3 worldPos = Camera.main.ScreenToWorldPoint(pos);
        Vector2 touch = new Vector2( worldPos.x, worldPos.y );
        RaycastHit2D hit = Physics2D.Raycast( new Vector2( worldPos.x, worldPos.y ), Vector2.zero );

        if (hit.collider) {
            if(!hit.collider.name.Equals(name)){
                return;
            }
            Vector2 localPosition = transform.worldToLocalMatrix.MultiplyPoint(GUIPointToWorld(touch));

            // Shapes whose fill matches this opaque black in RGB are skipped, so black shapes
            // can't be painted over.
            Color32 colorTemp = new Color32(0, 0, 0, 255);
            SVGLayer[] layers = _renderer.vectorGraphics.layers;
            int length = layers.Length;
            bool hitShape = false;
            for (int i = 0; i < length; i++) {
                if (layers[i].shapes != null){
                    for (int j = 0, l = layers[i].shapes.Length ; j < l; ++j) {
                        if (InsideShape(layers[i].shapes[j], localPosition) && !layers[i].shapes[j].fill.color.CompareRGB(colorTemp) && layers[i].shapes[j].fill.className.Length > 0 && AppContext.currentClsName.Equals(layers[i].shapes[j].fill.className)) {

                            if(!layers[i].shapes[j].fill.isPainted){
                                ++paintedCount;
                            }

                            // The per-class completed count rises only on a shape's first paint,
                            // matching the counts InitPalettesStatus builds.
                            if(!_completeLayersOfClasses.ContainsKey(layers[i].shapes[j].fill.className) && !layers[i].shapes[j].fill.isPainted){
                                _completeLayersOfClasses[layers[i].shapes[j].fill.className] = 1;
                            }else if(_completeLayersOfClasses.ContainsKey(layers[i].shapes[j].fill.className) && !layers[i].shapes[j].fill.isPainted){
                                _completeLayersOfClasses[layers[i].shapes[j].fill.className] += 1;
                            }

                            layers[i].shapes[j].fill.isPainted = true;
                            layers[i].shapes[j].fill.color = AppContext.currentColor.Value;
                            // Saved progress stores "1"; InitLayers later restores the original
                            // colour for every saved id instead of reading this value.
                            GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Coloring.CompletedShape[layers[i].shapes[j].fill.id] = "1";
                            hitShape = true;
                            break;
                        }
                    }
                    if (hitShape)
                        break;
                }
            }
            // A tap that hit the canvas but no matching shape gives a vibration if enabled.
            if(!hitShape){
                if(GameHelper.gameData.Settings.Vibrator == true){
                    Vibration.Vibrate(AppContext.SHORT_VIBRATE);
                }
            }else{
                // When CountUnPaintedLayers reaches zero, the pulse, the sound and a Completed
                // event delayed by 1.15 seconds start once.
                if(CountUnPaintedLayers() == 0 && !_isLastClicked){
                    _isLastClicked = true;
                    GetComponent<ClickedPulseAnimation>().CreateChildWave(transform.parent);
                    if(GameHelper.gameData.Settings.Sound){
                        GameObject.Find("GameSound").GetComponent<AudioSource>().Play();
                    }
                    Timer.Register(1.150f, () => {
                        EventBus<GameEvent>.Raise(new GameEvent { state = GameEvent.State.Completed });
                    });
                }
                // FinishCurrentLayers is true once no unpainted shape of the selected class
                // remains, so that palette button is marked complete.
                if(FinishCurrentLayers()){
                    scrollContainer.paletteButtons[AppContext.currentClsName].CompletePalette();
                }
                _renderer.UpdateRenderer();
            }
        }
    }

    /// <summary>
    /// Counts shapes that have both a class and an id and aren't painted; shapes without a class
    /// never count.
    /// </summary>
    int CountUnPaintedLayers(){
        SVGLayer[] layers = _renderer.vectorGraphics.layers;
        int length = layers.Length;
        int cnt = 0;

        for (int i = 0; i < length; i++) {
            if (layers[i].shapes != null){
                for (int j = 0, l = layers[i].shapes.Length ; j < l; ++j) {
                    if (layers[i].shapes[j].fill.className.Length > 0 && layers[i].shapes[j].fill.id.Length > 0 && !layers[i].shapes[j].fill.isPainted) {
                        cnt++;
                    }
                }
            }
        }
        return cnt;
    }

    /// <summary>
    /// Finds the bounds of the first unpainted shape of the selected class and returns true when
    /// those bounds equal an all-zero Rect, which is what happens when none remains.
    /// </summary>
    bool FinishCurrentLayers(){
        SVGLayer[] layers = _renderer.vectorGraphics.layers;
        int length = layers.Length;
        bool hitShape = false;
        Rect rect = new Rect();

        for (int i = 0; i < length; i++) {
            if (layers[i].shapes != null){
                for (int j = 0, l = layers[i].shapes.Length ; j < l; ++j) {
                    if (layers[i].shapes[j].fill.className.Equals(AppContext.currentClsName) && !layers[i].shapes[j].fill.isPainted) {
                        rect = layers[i].shapes[j].bounds;
                        hitShape = true;
                        break;
                    }
                }
                if (hitShape)
                    break;
            }
        }
        return rect.Equals(new Rect());
    }

    /// <summary>
    /// Returns the class of the first classed shape under the local point, or "" when the raycast
    /// hits no collider or no classed shape contains the point; any collider counts here, not only
    /// this canvas.
    /// </summary>
    private string GetRegionClassName(Vector2 mousePos2D , Vector2 localMousePosition){
        RaycastHit2D hit = Physics2D.Raycast(mousePos2D, Vector2.zero);

        string foundClsName = "";
        if (hit.collider) {
            SVGLayer[] layers = _renderer.vectorGraphics.layers;
            int length = layers.Length;
            bool hitShape = false;
            for (int i = 0; i < length; i++) {
                if (layers[i].shapes != null){
                    for (int j = 0, l = layers[i].shapes.Length ; j < l; ++j) {
                        if (InsideShape(layers[i].shapes[j], localMousePosition) && layers[i].shapes[j].fill.className.Length > 0) {
                            foundClsName = layers[i].shapes[j].fill.className;
                            hitShape = true;
                            break;
                        }
                    }
                    if (hitShape)
                        break;
                }
            }
        }

        return foundClsName;
    }

    /// <summary>
    /// Handles a long-press hint. Choosing the class that is already selected does nothing;
    /// otherwise the class becomes current, its palette button is selected and scrolled into view,
    /// and its unpainted shapes get the hint colour.
    /// </summary>
    public void DrawHintLayer(string className){
        if(className.Equals(AppContext.currentClsName)){
            isMousePressed = false;
            return;
        }
        // ResetUnsavedLayers first clears the previous hint colour from unpainted shapes. Then only
        // the new class is tinted.
        ResetUnsavedLayers();
        AppContext.currentClsName = className;
        scrollContainer.paletteButtons[className].OnSelected();
        AppContext.currentColor = scrollContainer.paletteButtons[className].color;
        
        // The palette index is the first run of digits in the class name, so a name containing 12
        // gives 12; a name without digits gives an empty match, and int.Parse throws.
        int paletteIndex = int.Parse(Regex.Match(className, @"\d+").Value);
        scrollContainer.FitPositionAtIndex(paletteIndex);

        SVGLayer[] layers = _renderer.vectorGraphics.layers;
        for (int i = 0, count = layers.Length; i < count; i++) {
            if (layers[i].shapes != null){
                for (int j = 0, l = layers[i].shapes.Length ; j < l; ++j) {
                    if(layers[i].shapes[j].fill.className.Equals(className) && !layers[i].shapes[j].fill.isPainted){
                        layers[i].shapes[j].fill.color = AppContext.hintColor;
                    }
                }
            }
        }
        _renderer.UpdateRenderer();
        isMousePressed = false;
    }

    /// <summary>
    /// Compares the first shape of every ordered pair of layers and tints layer j when the two
    /// share a class, have different ids, contain each other's centres, and j's bounds are at most
    /// slightly larger.
    /// </summary>
    public void DrawDuplicateLayer(){
        ResetUnsavedLayers();

        SVGLayer[] layers = _renderer.vectorGraphics.layers;
        for (int i = 0, count = layers.Length; i < count; i++) {
            for (int j = 0 ; j < count; ++j) {
                if (layers[i].shapes == null || layers[i].shapes.Length == 0 || layers[j].shapes == null || layers[j].shapes.Length == 0)
                    continue;
                // Ratios are i over j and must lie in [sqrt(0.96) ≈ 0.98, 1] for width and height
                // and in [0.96, 1] for area, so j is the larger or equal one. Example: widths 98
                // and 100 and heights 98 and 100 give 0.98, 0.98 and 0.9604, all accepted. A
                // zero-size j gives infinity or NaN, which fail the range tests. Equal-sized pairs
                // pass in both orders, so both layers get tinted.
                float widthPercent = layers[i].shapes[0].bounds.width / layers[j].shapes[0].bounds.width;
                float heightPercent = layers[i].shapes[0].bounds.height / layers[j].shapes[0].bounds.height;
                float areaPercent = layers[i].shapes[0].bounds.width * layers[i].shapes[0].bounds.height / (layers[j].shapes[0].bounds.width * layers[j].shapes[0].bounds.height);
                if( layers[i].shapes[0].fill.className.Equals(layers[j].shapes[0].fill.className) 
                && !layers[i].shapes[0].fill.id.Equals(layers[j].shapes[0].fill.id)
                && Contains(layers[i].shapes[0].bounds , layers[j].shapes[0].bounds.center)
                && Contains(layers[j].shapes[0].bounds , layers[i].shapes[0].bounds.center)
                && widthPercent >= Mathf.Sqrt(0.96f) && widthPercent <= 1
                && heightPercent >= Mathf.Sqrt(0.96f) && heightPercent <= 1
                && areaPercent >= 0.96 && areaPercent <= 1
                ){
                    layers[j].shapes[0].fill.color = AppContext.duplicateColor;
                }
            }
        }

        _renderer.UpdateRenderer();
        isMousePressed = false;

    }

    /// <summary>
    /// After clearing tints, every shape whose bounds area is below 50 local units squared gets the
    /// piece colour, whatever its class or painted state; isPainted is not changed.
    /// </summary>
    public void DrawPieceLayer(){
        ResetUnsavedLayers();

        SVGLayer[] layers = _renderer.vectorGraphics.layers;
        for (int i = 0, count = layers.Length; i < count; i++) {
            if (layers[i].shapes != null){
                for (int j = 0, l = layers[i].shapes.Length ; j < l; ++j) {
                    if(layers[i].shapes[j].bounds.size.x * layers[i].shapes[j].bounds.size.y < 50){
                        layers[i].shapes[j].fill.color = AppContext.pieceColor;
                    }
                }
            }
        }
        _renderer.UpdateRenderer();
        isMousePressed = false;
    }

    /// <summary>
    /// Returns the unpainted shapes of the selected class to white; skipped in Custom mode, with no
    /// selected class, or before vector graphics exist.
    /// </summary>
    public void RemoveHintLayer(){
        if(mode == Mode.Custom){
            return;
        }
        if(string.IsNullOrEmpty(AppContext.currentClsName)){
            return;
        }
        
        if(_renderer.vectorGraphics == null){
            return;
        }
        SVGLayer[] layers = _renderer.vectorGraphics.layers;
        for (int i = 0, count = layers.Length; i < count; i++) {
            if (layers[i].shapes != null){
                for (int j = 0, l = layers[i].shapes.Length ; j < l; ++j) {
                    if(layers[i].shapes[j].fill.className.Equals(AppContext.currentClsName) && !layers[i].shapes[j].fill.isPainted){
                        layers[i].shapes[j].fill.color = Color.white;
                    }
                }
            }
        }
        _renderer.UpdateRenderer();
        isMousePressed = false;
    }

    /// <summary>
    /// Resets every palette button, rebuilds both per-class counts from the current isPainted
    /// flags, and marks complete each class whose shapes are all painted. It expects isPainted to
    /// already reflect saved progress, as InitLayers sets it.
    /// </summary>
    public void InitPalettesStatus(){
        foreach(PaletteButton pb in scrollContainer.paletteButtons.Values){
            pb.InitPalette();
        }

        _completeLayersOfClasses = new Dictionary<string, int>();
        _allLayersOfClasses = new Dictionary<string, int>();
        var layers = _renderer.vectorGraphics.layers;
        int length = layers.Length;
        for (int i = 0; i < length; i++) {
            if (layers[i].shapes != null){
                for (int j = 0, l = layers[i].shapes.Length ; j < l; ++j) {

                    // all layers by class
                    if(!_allLayersOfClasses.ContainsKey(layers[i].shapes[j].fill.className)){
                        if(layers[i].shapes[j].fill.className.Length > 0){
                            _allLayersOfClasses[layers[i].shapes[j].fill.className] = 1;
                        }
                    }else{
                        _allLayersOfClasses[layers[i].shapes[j].fill.className] += 1;
                    }

                    if(layers[i].shapes[j].fill.isPainted && layers[i].shapes[j].fill.className.Length != 0){
                        if(!_completeLayersOfClasses.ContainsKey(layers[i].shapes[j].fill.className)){
                            _completeLayersOfClasses[layers[i].shapes[j].fill.className] = 1;
                        }else{
                            _completeLayersOfClasses[layers[i].shapes[j].fill.className] += 1;
                        }
                    }
                }
            }
        }

        foreach(string cls in _allLayersOfClasses.Keys){
            if(_completeLayersOfClasses.ContainsKey(cls) && _completeLayersOfClasses[cls] > 0 && _allLayersOfClasses[cls] == _completeLayersOfClasses[cls]){
                // Each class in the art must have a palette button, or the dictionary lookup
                // throws.
                scrollContainer.paletteButtons[cls].CompletePalette();
            }
        }
    }

    /// <summary>
    /// Re-applies completion using the counts as they stand, which DrawRegionColor keeps up to
    /// date, without rescanning shapes.
    /// </summary>
    public void UpdatePaletteStatus(){
        foreach(string cls in _allLayersOfClasses.Keys){
            if(_completeLayersOfClasses.ContainsKey(cls) && _completeLayersOfClasses[cls] > 0 && _allLayersOfClasses[cls] == _completeLayersOfClasses[cls]){
                scrollContainer.paletteButtons[cls].CompletePalette();
            }
        }
    } 

    /// <summary>
    /// Rebuilds the picture from saved progress; CleanLayers first whitens every classed shape and
    /// clears its painted flag, so only saved ids end up painted.
    /// </summary>
    public void InitLayers(){
        CleanLayers();

        paintedCount = 0;
        paintableCount = 0;
        _isLastClicked = false;

        if(mode == Mode.Coloring){
            
            SVGLayer[] layers = _renderer.vectorGraphics.layers;
            for (int i = 0, count = layers.Length; i < count; i++) {
                if (layers[i].shapes != null){
                    for (int j = 0, l = layers[i].shapes.Length ; j < l; ++j) {
                        // A saved id in Coloring mode gets its original colour from orgLayers; the
                        // stored value isn't read.
                        if(GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Coloring.CompletedShape.ContainsKey(layers[i].shapes[j].fill.id)){
                            layers[i].shapes[j].fill.color = _renderer.vectorGraphics.orgLayers[i].shapes[j].fill.color;
                            layers[i].shapes[j].fill.isPainted = true;
                            paintedCount++;
                        }
                        if(layers[i].shapes[j].fill.className.Length > 0){
                            paintableCount++;
                        }
                    }
                }
            }
        }else{
            
            SVGLayer[] layers = _renderer.vectorGraphics.layers;
            for (int i = 0, count = layers.Length; i < count; i++) {
                if (layers[i].shapes != null){
                    for (int j = 0, l = layers[i].shapes.Length ; j < l; ++j) {
                        // Custom mode restores the saved hex colour for classed shapes; a saved
                        // unclassed shape is drawn black and marked painted but isn't counted in
                        // paintedCount.
                        if(GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Custom.CompletedShape.ContainsKey(layers[i].shapes[j].fill.id)){
                            
                            if(layers[i].shapes[j].fill.className.Length > 0){
                                string orgColor;
                                GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Custom.CompletedShape.TryGetValue(layers[i].shapes[j].fill.id, out orgColor);
                                
                                Color c = Color.white;
                                ColorUtility.TryParseHtmlString(orgColor, out c);
                                layers[i].shapes[j].fill.color = c;

                                layers[i].shapes[j].fill.isPainted = true;
                                paintedCount++;
                            }else{
                                layers[i].shapes[j].fill.color = Color.black;
                                layers[i].shapes[j].fill.isPainted = true;
                            }
                        }
                        if(layers[i].shapes[j].fill.className.Length > 0){
                            paintableCount++;
                        }
                    }
                }
            }
        }
        _renderer.UpdateRenderer();
    }

    /// <summary>
    /// ResetUnsavedLayers resets every unsaved classed shape to white and unpainted, and marks all
    /// others painted. This wipes hint and guide tints without touching saved progress. Shapes
    /// without a class are marked painted here, so the first-unfinished search skips them.
    /// </summary>
    private void ResetUnsavedLayers(){
            
            SVGLayer[] layers = _renderer.vectorGraphics.layers;
            for (int i = 0, count = layers.Length; i < count; i++) {
                if (layers[i].shapes != null){
                    for (int j = 0, l = layers[i].shapes.Length ; j < l; ++j) {
                        // Saved progress is read from the Coloring table here in both modes.
                        if(layers[i].shapes[j].fill.className.Length > 0 && !GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Coloring.CompletedShape.ContainsKey(layers[i].shapes[j].fill.id)){
                            layers[i].shapes[j].fill.isPainted = false;
                            layers[i].shapes[j].fill.color = new Color32(255, 255, 255, 255);
                        }else{
                            layers[i].shapes[j].fill.isPainted = true;
                        }
                    }
                }
            }
        _renderer.UpdateRenderer();
    }

    /// <summary>
    /// Whitens and unpaints classed shapes regardless of saved progress; unclassed shapes keep
    /// their fill and flag.
    /// </summary>
    public void CleanLayers(){
            
            SVGLayer[] layers = _renderer.vectorGraphics.layers;
            for (int i = 0, count = layers.Length; i < count; i++) {
                if (layers[i].shapes != null){
                    for (int j = 0, l = layers[i].shapes.Length ; j < l; ++j) {
                        if(layers[i].shapes[j].fill.className.Length > 0){
                           layers[i].shapes[j].fill.color = Color.white;
                           layers[i].shapes[j].fill.isPainted = false;
                        }
                    }
                }
            }
        _renderer.UpdateRenderer();
    }

    private delegate void BuildLayerFunc(SVGLayer layers, SVGLayer orgLayers, int i);

    /// <summary>
    /// Shows the finished picture at once: every shape, classed or not, takes its original colour,
    /// is marked painted and is saved under its id; paintedCount isn't changed.
    /// </summary>
    public void DrawOrgLayers(){
        var orgLayers = _renderer.vectorGraphics.orgLayers;
        var layers = _renderer.vectorGraphics.layers;
        for (int i = 0, count = layers.Length; i < count; i++) {
            if (layers[i].shapes != null){
                for (int j = 0, l = layers[i].shapes.Length ; j < l; ++j) {
                    layers[i].shapes[j].fill.color = orgLayers[i].shapes[j].fill.color;
                    layers[i].shapes[j].fill.isPainted = true;
                    GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Coloring.CompletedShape[layers[i].shapes[j].fill.id] = "1";
                }
            }
        }
        _renderer.UpdateRenderer();
    }

    /// <summary>
    /// Coroutine that fills the picture over several frames, touching only the first shape of each
    /// layer, and calls callback after the last frame.
    /// </summary>
    public IEnumerator DrawColoringCompleteLayers(Action callback){
        var orgLayers = _renderer.vectorGraphics.orgLayers;
        var layers = _renderer.vectorGraphics.layers;
        int totalLayers = layers.Length;
        // size is the step per frame. With 300 layers, size is 300 / 75 = 4, so each frame fills
        // layers i to i + 40, the next starts 4 later, and about 75 frames run in all. With fewer
        // than 150 layers, size is 1 and each frame fills layers i and i + 1. Layers filled twice
        // simply get the same values again.
        int size = Math.Max(totalLayers / 75, 1);
        for (var i = 0 ; i < totalLayers ; i += size) {
            // Each call passes batchEnd as index plus size, which is always above the index, so
            // only the layers.Length bound stops calls past the end.
            BuildColoringLayer(layers, orgLayers, i, i + size);
            BuildColoringLayer(layers, orgLayers, i + 1, i + 1 + size);
            // With size 1 or 2 only two calls run per frame, which still covers every layer
            // because the step is at most 2.
            if (size > 2) {
                BuildColoringLayer(layers, orgLayers, i + 2, i + 2 + size);
                BuildColoringLayer(layers, orgLayers, i + 3, i + 3 + size);
                BuildColoringLayer(layers, orgLayers, i + 4, i + 4 + size);
                BuildColoringLayer(layers, orgLayers, i + 5, i + 5 + size);
                BuildColoringLayer(layers, orgLayers, i + 6, i + 6 + size);
                BuildColoringLayer(layers, orgLayers, i + 7, i + 7 + size);
                BuildColoringLayer(layers, orgLayers, i + 8, i + 8 + size);
                BuildColoringLayer(layers, orgLayers, i + 9, i + 9 + size);
                BuildColoringLayer(layers, orgLayers, i + 10, i + 10 + size);
                BuildColoringLayer(layers, orgLayers, i + 11, i + 11 + size);
                BuildColoringLayer(layers, orgLayers, i + 12, i + 12 + size);
                BuildColoringLayer(layers, orgLayers, i + 13, i + 13 + size);
                BuildColoringLayer(layers, orgLayers, i + 14, i + 14 + size);
                BuildColoringLayer(layers, orgLayers, i + 15, i + 15 + size);
                BuildColoringLayer(layers, orgLayers, i + 16, i + 16 + size);
                BuildColoringLayer(layers, orgLayers, i + 17, i + 17 + size);
                BuildColoringLayer(layers, orgLayers, i + 18, i + 18 + size);
                BuildColoringLayer(layers, orgLayers, i + 19, i + 19 + size);
                BuildColoringLayer(layers, orgLayers, i + 20, i + 20 + size);
                BuildColoringLayer(layers, orgLayers, i + 21, i + 21 + size);
                BuildColoringLayer(layers, orgLayers, i + 22, i + 22 + size);
                BuildColoringLayer(layers, orgLayers, i + 23, i + 23 + size);
                BuildColoringLayer(layers, orgLayers, i + 24, i + 24 + size);
                BuildColoringLayer(layers, orgLayers, i + 25, i + 25 + size);
                BuildColoringLayer(layers, orgLayers, i + 26, i + 26 + size);
                BuildColoringLayer(layers, orgLayers, i + 27, i + 27 + size);
                BuildColoringLayer(layers, orgLayers, i + 28, i + 28 + size);
                BuildColoringLayer(layers, orgLayers, i + 29, i + 29 + size);
                BuildColoringLayer(layers, orgLayers, i + 30, i + 30 + size);
                BuildColoringLayer(layers, orgLayers, i + 31, i + 31 + size);
                BuildColoringLayer(layers, orgLayers, i + 32, i + 32 + size);
                BuildColoringLayer(layers, orgLayers, i + 33, i + 33 + size);
                BuildColoringLayer(layers, orgLayers, i + 34, i + 34 + size);
                BuildColoringLayer(layers, orgLayers, i + 35, i + 35 + size);
                BuildColoringLayer(layers, orgLayers, i + 36, i + 36 + size);
                BuildColoringLayer(layers, orgLayers, i + 37, i + 37 + size);
                BuildColoringLayer(layers, orgLayers, i + 38, i + 38 + size);
                BuildColoringLayer(layers, orgLayers, i + 39, i + 39 + size);
                BuildColoringLayer(layers, orgLayers, i + 40, i + 40 + size);
            }
            _renderer.UpdateRenderer();
            yield return null;
        }
        callback();
    }

    /// <summary>
    /// Uses the same batching as DrawColoringCompleteLayers but restores saved custom colours
    /// instead of original ones, and saves nothing.
    /// </summary>
    public IEnumerator DrawCustomCompleteLayers(Action callback){
        var orgLayers = _renderer.vectorGraphics.orgLayers;
        var layers = _renderer.vectorGraphics.layers;
        int totalLayers = layers.Length;
        int size = Math.Max(totalLayers / 75, 1);
        for (var i = 0 ; i < totalLayers ; i += size) {
            BuildCustomLayer(layers, orgLayers, i, i + size);
            BuildCustomLayer(layers, orgLayers, i + 1, i + 1 + size);
            if (size > 2) {
                BuildCustomLayer(layers, orgLayers, i + 2, i + 2 + size);
                BuildCustomLayer(layers, orgLayers, i + 3, i + 3 + size);
                BuildCustomLayer(layers, orgLayers, i + 4, i + 4 + size);
                BuildCustomLayer(layers, orgLayers, i + 5, i + 5 + size);
                BuildCustomLayer(layers, orgLayers, i + 6, i + 6 + size);
                BuildCustomLayer(layers, orgLayers, i + 7, i + 7 + size);
                BuildCustomLayer(layers, orgLayers, i + 8, i + 8 + size);
                BuildCustomLayer(layers, orgLayers, i + 9, i + 9 + size);
                BuildCustomLayer(layers, orgLayers, i + 10, i + 10 + size);
                BuildCustomLayer(layers, orgLayers, i + 11, i + 11 + size);
                BuildCustomLayer(layers, orgLayers, i + 12, i + 12 + size);
                BuildCustomLayer(layers, orgLayers, i + 13, i + 13 + size);
                BuildCustomLayer(layers, orgLayers, i + 14, i + 14 + size);
                BuildCustomLayer(layers, orgLayers, i + 15, i + 15 + size);
                BuildCustomLayer(layers, orgLayers, i + 16, i + 16 + size);
                BuildCustomLayer(layers, orgLayers, i + 17, i + 17 + size);
                BuildCustomLayer(layers, orgLayers, i + 18, i + 18 + size);
                BuildCustomLayer(layers, orgLayers, i + 19, i + 19 + size);
                BuildCustomLayer(layers, orgLayers, i + 20, i + 20 + size);
                BuildCustomLayer(layers, orgLayers, i + 21, i + 21 + size);
                BuildCustomLayer(layers, orgLayers, i + 22, i + 22 + size);
                BuildCustomLayer(layers, orgLayers, i + 23, i + 23 + size);
                BuildCustomLayer(layers, orgLayers, i + 24, i + 24 + size);
                BuildCustomLayer(layers, orgLayers, i + 25, i + 25 + size);
                BuildCustomLayer(layers, orgLayers, i + 26, i + 26 + size);
                BuildCustomLayer(layers, orgLayers, i + 27, i + 27 + size);
                BuildCustomLayer(layers, orgLayers, i + 28, i + 28 + size);
                BuildCustomLayer(layers, orgLayers, i + 29, i + 29 + size);
                BuildCustomLayer(layers, orgLayers, i + 30, i + 30 + size);
                BuildCustomLayer(layers, orgLayers, i + 31, i + 31 + size);
                BuildCustomLayer(layers, orgLayers, i + 32, i + 32 + size);
                BuildCustomLayer(layers, orgLayers, i + 33, i + 33 + size);
                BuildCustomLayer(layers, orgLayers, i + 34, i + 34 + size);
                BuildCustomLayer(layers, orgLayers, i + 35, i + 35 + size);
                BuildCustomLayer(layers, orgLayers, i + 36, i + 36 + size);
                BuildCustomLayer(layers, orgLayers, i + 37, i + 37 + size);
                BuildCustomLayer(layers, orgLayers, i + 38, i + 38 + size);
                BuildCustomLayer(layers, orgLayers, i + 39, i + 39 + size);
                BuildCustomLayer(layers, orgLayers, i + 40, i + 40 + size);
            }
            _renderer.UpdateRenderer();
            yield return null;
        }
        callback();
    }

    /// <summary>
    /// Starts a chain of _tick calls, each scheduled 0.001 seconds after the previous one, that
    /// paints one shape per call.
    /// </summary>
    public void DrawColoringRandLayers(){
        Invoke("_tick", 0.001f);
    }

    /// <summary>
    /// Each call paints the first unfinished shape found by GetRandUnfinishedLayerIndex, and once
    /// paintedCount equals paintableCount it raises Completed instead of scheduling again.
    /// </summary>
    void _tick(){
        var orgLayers = _renderer.vectorGraphics.orgLayers;
        var layers = _renderer.vectorGraphics.layers;
        int randIndex = GetRandUnfinishedLayerIndex();

        BuildColoringRandLayer(layers, orgLayers, randIndex);
        _renderer.UpdateRenderer();
        Debug.Log("paintedCount: " + paintedCount + " paintableCount: " + paintableCount);

        // The chain stops only on equality, so it depends on paintedCount and paintableCount
        // having been set together by InitLayers.
        if(paintedCount == paintableCount){
            EventBus<GameEvent>.Raise(new GameEvent { state = GameEvent.State.Completed });
        }else{
            Invoke("_tick", 0.001f);
        }
    }

    void BuildCustomLayer(SVGLayer[] layers, SVGLayer[] orgLayers, int i, int batchEnd){
        // Only layers with index i < batchEnd are touched. Layers without a class, or
        // without a saved custom colour, keep what they have.
        if (i < 0 || i >= batchEnd || i >= layers.Length || layers[i].shapes == null || layers[i].shapes.Length == 0){
                return;
        }
        if(layers[i].shapes[0].fill.className.Length == 0){
            return;
        }

        // TryParseHtmlString reads the "#RRGGBB" text written by DrawCustomColor or
        // DrawRandColorLayers.
        if(GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Custom.CompletedShape.ContainsKey(layers[i].shapes[0].fill.id)){
            
            string orgColor;
            GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Custom.CompletedShape.TryGetValue(layers[i].shapes[0].fill.id, out orgColor);
            
            Color c = Color.white;
            ColorUtility.TryParseHtmlString(orgColor, out c);
            layers[i].shapes[0].fill.color = c;
            
            layers[i].shapes[0].fill.isPainted = true;
        }
    }

    /// <summary>
    /// Sets the first shape of layer i to its original colour, marks it painted and saves it;
    /// paintedCount isn't changed.
    /// </summary>
    void BuildColoringLayer(SVGLayer[] layers, SVGLayer[] orgLayers, int i, int batchEnd){
        if (i >= batchEnd || i >= layers.Length || layers[i].shapes == null || layers[i].shapes.Length == 0){
                return;
        }
        layers[i].shapes[0].fill.color = orgLayers[i].shapes[0].fill.color;
        layers[i].shapes[0].fill.isPainted = true;
        GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Coloring.CompletedShape[layers[i].shapes[0].fill.id] = "1";
    }

    void BuildColoringRandLayer(SVGLayer[] layers, SVGLayer[] orgLayers, int i){
        // Unlike BuildColoringLayer, this paints the layer's first unpainted numbered shape and
        // counts it in paintedCount, which the _tick stop condition depends on.
        if (i < 0 || i >= layers.Length || layers[i].shapes == null || layers[i].shapes.Length == 0){
                return;
        }
        // In Coloring mode the index comes from GetRandUnfinishedLayerIndex, which only returns a
        // layer holding such a shape, so j is found there.
        int j = Array.FindIndex(layers[i].shapes, shape => !shape.fill.isPainted && shape.fill.className.Length > 0);
        layers[i].shapes[j].fill.color = orgLayers[i].shapes[j].fill.color;
        layers[i].shapes[j].fill.isPainted = true;
        paintedCount++;
        GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Coloring.CompletedShape[layers[i].shapes[j].fill.id] = "1";
    }

    /// <summary>
    /// Gives every classed, non-dark shape a random colour and every other shape black, marks all
    /// shapes painted, and saves each colour as "#RRGGBB" under its fill id.
    /// </summary>
    public void DrawRandColorLayers(){
        SVGLayer[] layers = _renderer.vectorGraphics.layers;
        for (int i = 0, count = layers.Length; i < count; i++) {
            if (layers[i].shapes != null){
                for (int j = 0, l = layers[i].shapes.Length ; j < l; ++j) {
                    // Shapes with a red, green and blue channel sum at or below 19, and shapes
                    // without a class, go to black.
                    if(layers[i].shapes[j].fill.className.Length > 0 && layers[i].shapes[j].fill.color.r + layers[i].shapes[j].fill.color.g + layers[i].shapes[j].fill.color.b > 19){

                        float H, S, V;
                        // Hue is drawn between half and all of the original hue of the layer's
                        // first shape, keeping its saturation and value; an original hue of 0.6
                        // gives a hue in [0.3, 0.6].
                        Color.RGBToHSV(_renderer.vectorGraphics.orgLayers[i].shapes[0].fill.color, out H, out S, out V);
                        Color randColor = UnityEngine.Random.ColorHSV(H * 0.5f, H, S, S, V, V);
                        
                        layers[i].shapes[j].fill.color = randColor;

                        string color = "#" + ColorUtility.ToHtmlStringRGB(randColor);
                        GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Custom.CompletedShape[layers[i].shapes[j].fill.id] = color;
                    }else{
                        layers[i].shapes[j].fill.color = Color.black;
                        string color = "#" + ColorUtility.ToHtmlStringRGB(layers[i].shapes[j].fill.color);
                        GameHelper.gameData.Games[AppContext.currentGameIdx].Asset.Custom.CompletedShape[layers[i].shapes[j].fill.id] = color;
                    }
                    layers[i].shapes[j].fill.isPainted = true;
                }
            }
        }
        _renderer.UpdateRenderer();
    }

    /// <summary>
    /// Twice the signed area of triangle p1, p2, p3; its sign tells which side of the line through
    /// p2 and p3 the point p1 lies on. Example: (0,1), (1,0), (0,0) gives 0*0 - 1*1 = -1.
    /// </summary>
    public float Sign(Vector2 p1, Vector2 p2, Vector2 p3){
        return (p1.x - p3.x) * (p2.y - p3.y) - (p2.x - p3.x) * (p1.y - p3.y);
    }

    /// <summary>
    /// The point is inside when it lies on the same side of all three edges, which holds for either
    /// winding; a triangle collapsed to one vertex contains only that vertex.
    /// </summary>
    public bool PointInTriangle(Vector2 pt, Vector2 v1, Vector2 v2, Vector2 v3){
        if(v1 == v2 && v1 == v3){ // collapsed points
            return pt == v1;
        }
        
        bool b1, b2, b3;

        b1 = Sign(pt, v1, v2) < 0.0f;
        b2 = Sign(pt, v2, v3) < 0.0f;
        b3 = Sign(pt, v3, v1) < 0.0f;

        return ((b1 == b2) && (b2 == b3));
    }

    /// <summary>
    /// Barycentric test: u and v weigh the point along v1→v3 and v1→v2, and the point is inside or
    /// on an edge when both are non-negative and sum to at most 1. Example: v1 (0,0), v2 (0,1), v3
    /// (1,0) and point (0.25,0.25) give dot00 1, dot01 0, dot02 0.25, dot11 1, dot12 0.25, invDenom
    /// 1, u 0.25 and v 0.25, so the point is inside.
    /// </summary>
    public bool TriangleContains(Vector2 pt, Vector2 v1, Vector2 v2, Vector2 v3){
        if(v1 == v2 && v1 == v3){ // collapsed points
            return pt == v1;
        }

        Vector2 edge0 = v3 - v1;
        Vector2 edge1 = v2 - v1;
        Vector2 edge2 = pt - v1;

        float dot00 = Vector2.Dot(edge0, edge0);
        float dot01 = Vector2.Dot(edge0, edge1);
        float dot02 = Vector2.Dot(edge0, edge2);
        float dot11 = Vector2.Dot(edge1, edge1);
        float dot12 = Vector2.Dot(edge1, edge2);

        float invDenom = 1 / (dot00 * dot11 - dot01 * dot01); //Compute barycentric coordinates
        float u = (dot11 * dot02 - dot01 * dot12) * invDenom;
        float v = (dot00 * dot12 - dot01 * dot02) * invDenom;

        return u >= 0 && v >= 0 && u + v <= 1;
    }

    /// <summary>
    /// Orientation test with tolerance. Each cross product is multiplied by d1, the triangle's own
    /// doubled signed area, so the sign check works for either winding, and values above -10000 *
    /// (50 * 0.5) = -250000 still count as inside.
    /// </summary>
    public bool TriangleContainsPoint(Vector2 pt, Vector2 v1, Vector2 v2, Vector2 v3, float _radius){
        if(v1 == v2 && v1 == v3){ // collapsed points
            return pt == v1;
        }
        float d = 50;
        var d1 = (v2.x - v1.x) * (v3.y - v1.y) - (v2.y - v1.y) * (v3.x - v1.x);
        var c1 = d1 * ((v2.x - v1.x) * (pt.y - v1.y) - (v2.y - v1.y) * (pt.x - v1.x));
        if(!(c1 > -10000 * (d * 0.5))) return false;
        var c2 = d1 * ((v3.x - v2.x) * (pt.y - v2.y) - (v3.y - v2.y) * (pt.x - v2.x));
        if(!(c2 > -10000 * (d * 0.5))) return false;
        var c3 = d1 * ((v1.x - v3.x) * (pt.y - v3.y) - (v1.y - v3.y) * (pt.x - v3.x));
        if(!(c3 > -10000 * (d * 0.5))) return false;
        return true;
    }

    /// <summary>
    /// Rejects early by the widened bounds, then tests each triangle of the shape's mesh with
    /// PointInTriangle; the first containing triangle returns true.
    /// </summary>
    public bool InsideShape( SVGShape shape, Vector2 position ) {
        Rect bounds = shape.bounds;
        if ( !Contains( bounds, position, touchRadius ) )
            return false;

        int[] triangles = shape.triangles;
        for (var i = 0; i < triangles.Length; i += 3) {
            Vector2 v1 = shape.vertices[triangles[i]];
            Vector2 v2 = shape.vertices[triangles[i + 1]];
            Vector2 v3 = shape.vertices[triangles[i + 2]];
            if(PointInTriangle(position, v1, v2, v3))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Works like the other InsideShape but tests triangles with TriangleContains and takes the
    /// radius as an argument.
    /// </summary>
    public bool InsideShape( SVGShape shape, Vector2 position, float touchRadius ) {
        Rect bounds = shape.bounds;
        if ( !Contains( bounds, position, touchRadius ) )
            return false;

        int[] triangles = shape.triangles;
        for (var i = 0; i < triangles.Length; i += 3) {
            Vector2 v1 = shape.vertices[triangles[i]];
            Vector2 v2 = shape.vertices[triangles[i + 1]];
            Vector2 v3 = shape.vertices[triangles[i + 2]];
            if(TriangleContains(position, v1, v2, v3))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Half-open rectangle test: the minimum edges are inside, the maximum edges are not.
    /// </summary>
    public bool Contains( Rect rect, Vector2 point ) {
        return point.x >= rect.xMin && point.x < rect.xMax && point.y >= rect.yMin && point.y < rect.yMax;
    }

    /// <summary>
    /// Widens the rectangle by 15 units (half of 30) on each side and includes the edges, so taps
    /// just outside a shape's bounds still reach the triangle test.
    /// </summary>
    public bool Contains( Rect rect, Vector2 point, float _radius ) {
        var d = 30f;
        return point.x >= (rect.xMin - d * 0.5) && point.x <= (rect.xMax + d * 0.5) && point.y >= (rect.yMin - d * 0.5) && point.y <= (rect.yMax + d * 0.5);
    }

    /// <summary>
    /// Returns the point unchanged, so world and GUI coordinates are treated as the same here.
    /// </summary>
    public static Vector2 GUIPointToWorld( Vector2 gui ) {
        return gui;
    }
    /// <summary>
    /// Draws the palette guide: it clears earlier tints through ResetUnsavedLayers and gives the
    /// hint colour to the unpainted shapes of clsName, without changing the selected class.
    /// </summary>
    public void UpdateGuideLayer(string clsName){
        ResetUnsavedLayers();

        SVGLayer[] layers = _renderer.vectorGraphics.layers;
        for (int i = 0, count = layers.Length; i < count; i++) {
            if (layers[i].shapes != null){
                for (int j = 0, l = layers[i].shapes.Length ; j < l; ++j) {
                    if(layers[i].shapes[j].fill.className.Equals(clsName) && !layers[i].shapes[j].fill.isPainted){
                        layers[i].shapes[j].fill.color = AppContext.hintColor;
                    }
                }
            }
        }
        _renderer.UpdateRenderer();
    }

    /// <summary>
    /// Returns the bounds of the first unpainted shape of the selected class in Coloring mode, or
    /// of any class in Custom mode, scanning layers in order; gives an all-zero Rect when none
    /// remains.
    /// </summary>
    public Rect GetRandCurrentClsLayerBounds(){
        if(mode == Mode.Coloring){
            SVGLayer[] layers = _renderer.vectorGraphics.layers;
            int length = layers.Length;
            bool hitShape = false;
            Rect rect = new Rect();

            for (int i = 0; i < length; i++) {
                if (layers[i].shapes != null){
                    for (int j = 0, l = layers[i].shapes.Length ; j < l; ++j) {
                        if (layers[i].shapes[j].fill.className.Equals(AppContext.currentClsName) && !layers[i].shapes[j].fill.isPainted) {
                            rect = layers[i].shapes[j].bounds;
                            hitShape = true;
                            break;
                        }
                    }
                    if (hitShape)
                        break;
                }
            }
            
            return rect;
        }else{
            SVGLayer[] layers = _renderer.vectorGraphics.layers;
            int length = layers.Length;
            bool hitShape = false;
            Rect rect = new Rect();

            for (int i = 0; i < length; i++) {
                if (layers[i].shapes != null){
                    for (int j = 0, l = layers[i].shapes.Length ; j < l; ++j) {
                        if (layers[i].shapes[j].fill.className.Length > 0 && !layers[i].shapes[j].fill.isPainted) {
                            rect = layers[i].shapes[j].bounds;
                            hitShape = true;
                            break;
                        }
                    }
                    if (hitShape)
                        break;
                }
            }
            
            return rect;
        }
    }

    /// <summary>
    /// Returns the first layer index holding an unpainted shape, or -1 if none; in Coloring mode
    /// only classed shapes count, while in Custom mode any unpainted shape does.
    /// </summary>
    public int GetRandUnfinishedLayerIndex(){
        if(mode == Mode.Coloring){
            SVGLayer[] layers = _renderer.vectorGraphics.layers;
            int length = layers.Length;
            bool hitShape = false;
            int n = -1;

            for (int i = 0; i < length; i++) {
                if (layers[i].shapes != null){
                    for (int j = 0, l = layers[i].shapes.Length ; j < l; ++j) {
                        if (!layers[i].shapes[j].fill.isPainted && layers[i].shapes[j].fill.className.Length > 0) {
                            n = i;
                            hitShape = true;
                            break;
                        }
                    }
                    if (hitShape){
                        n = i;
                        break;
                    }
                }
            }
            return n;
        }else{
            SVGLayer[] layers = _renderer.vectorGraphics.layers;
            int length = layers.Length;
            bool hitShape = false;
            int n = -1;

            for (int i = 0; i < length; i++) {
                if (layers[i].shapes != null){
                    for (int j = 0, l = layers[i].shapes.Length ; j < l; ++j) {
                        if (!layers[i].shapes[j].fill.isPainted) {
                            hitShape = true;
                            break;
                        }
                    }
                    if (hitShape){
                        n = i;
                        break;
                    }
                }
            }
            return n;
        }
    }
}
}
