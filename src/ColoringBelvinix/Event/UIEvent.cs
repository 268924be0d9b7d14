namespace ColoringBelvinix.Event {
    public struct UIEvent {
        public enum Action {
            ShowColorPicker,
            ClickHint,
            ClickPaletteAdd,
            ClickPaletteAddWithDontRemind,
            SHOW_PREVIEW,
            // The move-center button eases the picture back, as the preview does.
            ClickMoveToCenter = SHOW_PREVIEW
        }

        public Action action;
    }
}
