using System;
using System.Text;

public static class NumberUtils {
    private static readonly int[] romanValues = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
    private static readonly string[] romanSymbols = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

    // Maps value from [inMin, inMax] onto [outMin, outMax] linearly, without clamping.
    public static float LerpRange(float value, float inMin, float inMax, float outMin, float outMax) {
        return outMin + (value - inMin) * (outMax - outMin) / (inMax - inMin);
    }

    public static double LerpRange(double value, double inMin, double inMax, double outMin, double outMax) {
        return outMin + (value - inMin) * (outMax - outMin) / (inMax - inMin);
    }

    // Circular ease-out from start to end for t in 0..1.
    public static float EaseOutCirc(float start, float end, float t) {
        t -= 1f;
        return start + (end - start) * (float)Math.Sqrt(1f - t * t);
    }

    // Zero and negative numbers have no Roman form and give "".
    public static string ToRomanNumber(this int number) {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < romanValues.Length && number > 0; i++) {
            while (number >= romanValues[i]) {
                sb.Append(romanSymbols[i]);
                number -= romanValues[i];
            }
        }
        return sb.ToString();
    }
}
