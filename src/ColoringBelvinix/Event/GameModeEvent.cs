namespace ColoringBelvinix.Event {
    public struct GameModeEvent {
        public enum Mode {
            Coloring,
            // Color-by-number mode, named Normal in the game view.
            Normal = Coloring,
            Custom
        }
    }
}
