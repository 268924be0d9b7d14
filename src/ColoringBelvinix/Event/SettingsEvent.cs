/*
 * Carries a settings state, either Show or Close.
 */
namespace ColoringBelvinix.Event {
    public struct SettingsEvent {
        public enum State {
            Show,
            Close
        }

        public State state;
    }
}
