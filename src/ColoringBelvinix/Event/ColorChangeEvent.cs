/*
 * Carries a colour change: its mode, a colour bar index, a colour and separate h, s, v values.
 */
using UnityEngine;

namespace ColoringBelvinix.Event {
    public struct ColorChangeEvent {
        public enum Mode {
            ColorPicker,
            ColorBar,
            ColorHBar,
            Init
        }

        public Mode mode;
        public int colorBarIndex;
        public Color color;
        public float h;
        public float s;
        public float v;
    }
}
