namespace ColoringBelvinix.Event {
    public struct GameEvent {
        public enum State {
            Init,
            Completed,
            End,
            EndHowToPlay,
            Reset,
            // The reset button asks for the ad step that GameController handles as Reset.
            InitReadyAd = Reset,
            Retouch,
            RetouchReadyAd
        }

        public State state;
        public bool isSandbox;
    }
}
