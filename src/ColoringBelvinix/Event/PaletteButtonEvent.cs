/*
 * Carries a palette button state, only Press, and a class name.
 */
namespace ColoringBelvinix.Event {
    public struct PaletteButtonEvent {
        public enum State {
            Press
        }

        public State state;
        public string selectedClass;
    }
}
