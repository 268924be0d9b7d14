namespace ColoringBelvinix.Event {
    public struct GestureEvent {
        public enum State {
            Press,
            // A pinch start blocks the long-press hint like a press does.
            PinchBegan = Press,
            PinchEnded
        }

        public State state;
    }
}
