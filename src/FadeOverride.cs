/*
 * Fade durations in seconds, matched by index to their display labels.
 */
using System.Collections.Generic;

public static class FadeOverride
{
    public static List<int> FadeTimes { get; } = new List<int> { 30, 60, 120, 180, 300, 600 };
    public static List<string> FadeLabels { get; } = new List<string> { "30 sec", "1 min", "2 min", "3 min", "5 min", "10 min" };

}
