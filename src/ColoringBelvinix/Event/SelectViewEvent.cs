namespace ColoringBelvinix.Event {
    public struct SelectViewEvent {
        public enum State {
            ClickStage
        }

        // A stage tap launches the game view.
        public const State LAUNCH = State.ClickStage;

        public State state;
    }
}
