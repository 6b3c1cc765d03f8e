/*
 * Profiles named code sections by wall-clock milliseconds and draws the results as an on-screen
 * table, doing nothing unless the build is a debug build. Callers wrap code in the static Begin
 * and End with the same mark; End adds the elapsed time to lifetime and current-window totals. A
 * coroutine calls Compute every half second to turn the window totals into percentages and
 * per-call averages, sort the mark names and reset the window. Update and FixedUpdate count frames
 * for the FPS readouts. OnGUI reads those static tables and instance rates each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Benchmarker : MonoBehaviour
{
    /// <summary>
    /// Applied to GUI.skin only when assigned; otherwise the current skin is kept.
    /// </summary>
    public GUISkin mySkin;
    /// <summary>
    /// Caps the rows drawn in each of OnGUI's two passes.
    /// </summary>
    public int showMaxItems = 8;
    public static Benchmark sortBy = Benchmark.Percent;
    /// <summary>
    /// These tables are static, so every instance and every caller of Begin/End shares one set of
    /// timings.
    /// </summary>
    public static Dictionary<string, double> totals = new Dictionary<string, double>();
    public static Dictionary<string, double> currentTotals = new Dictionary<string, double>();
    public static Dictionary<string, double> currentCounts = new Dictionary<string, double>();
    public static Dictionary<string, int> counts = new Dictionary<string, int>();
    public static Dictionary<string, double> avgs = new Dictionary<string, double>();
    public static Dictionary<string, double> pcts = new Dictionary<string, double>();
    /// <summary>
    /// Sorted snapshot of mark names, rebuilt by Compute; it stays null until the first Compute,
    /// and OnGUI draws nothing until then.
    /// </summary>
    private static string[] marks;
    private static Dictionary<string, double> startTimes = new Dictionary<string, double>();
    /// <summary>
    /// Scales milliseconds to seconds, and in CountLabel scales counts to thousands (applied twice
    /// for millions).
    /// </summary>
    private static double multi = 0.001f;
    private static Color highlightColor = Color.yellow;
    private static Color dimColor = Color.white * 0.9f;
    /// <summary>
    /// Only used in Compute as a flag that Awake ran: while it is zero, every percentage stays 0.
    /// </summary>
    private double awakeTime;
    private double lastSlowUpdate;
    private double updates; // per second
    private double updateRate;
    private double updateTime;
    private double fixedUpdates; // per second
    private double fixedUpdateRate;
    private double fixedUpdateTime;

    /// <summary>
    /// Sets awakeTime, which Compute checks before computing percentages.
    /// </summary>
    public virtual void Awake() {
        if (!Debug.isDebugBuild)
            return;
        awakeTime = Now();
    }

    public static void Begin(string mark) {
        if (!Debug.isDebugBuild)
            return;

        // A mark cannot be nested inside itself: a second Begin before End is ignored and does not
        // bump the count.
        if (startTimes.ContainsKey(mark))        // assert wether benchmark was already started
            Debug.LogWarning("Already recording benchmark \'" + mark + "\', ignoring Begin()");
        else {
            // The lifetime count is taken at Begin, so a Begin with no matching End still counts.
            if (counts.ContainsKey(mark))        // how many time benchmark was called overall
                counts[mark] += 1;
            else
                counts[mark] = 1;

            startTimes[mark] = Now();            // record current (start time) in ticks
        }
    }

    public static void End(string mark) {
        if (!Debug.isDebugBuild)
            return;

        // Without a start time there is nothing to measure, so the call is logged and ignored.
        if (!startTimes.ContainsKey(mark)) {      // assert wether benchmark was started
            Debug.LogError("Benchmark \'" + mark + "\' called End() without Begin()");
            return;
        }
        var begin = startTimes[mark];
        double ticks = (Now() - begin);
        // Removing the start time lets the same mark Begin again.
        startTimes.Remove(mark);

        if (totals.ContainsKey(mark))
            totals[mark] = totals[mark] + ticks;
        else
            totals[mark] = ticks;

        // currentTotals and currentCounts hold only the half-second window since the last Compute,
        // which clears them.
        if (currentTotals.ContainsKey(mark)) {
            currentTotals[mark] = currentTotals[mark] + ticks;
            currentCounts[mark] = currentCounts[mark] + 1;
        }
        else {
            currentTotals[mark] = ticks;
            currentCounts[mark] = 1;
        }

    }

    public virtual void OnEnable() {
        if (!Debug.isDebugBuild)
            return;
        StartCoroutine(SlowUpdate());
    }

    /// <summary>
    /// The interval comes from WaitForSeconds, but Compute measures dt with the wall clock through
    /// Now, so percentages are shares of real elapsed time.
    /// </summary>
    IEnumerator SlowUpdate() {
        if (!Debug.isDebugBuild)
            yield break;

        lastSlowUpdate = Now();
        while (true) {
            yield return new WaitForSeconds(0.5f);
            Compute();
        }
    }

    private void Compute() {
        if (!Debug.isDebugBuild)
            return;

        double now = Now();
        double dt = now - lastSlowUpdate;
        List<string> names = new List<string>();
        // Only marks that have completed at least one End are in totals, so a mark still waiting
        // for its first End is not listed.
        foreach (var mark in totals.Keys) {
            names.Add(mark);
            double count = counts[mark];
            double total = totals[mark];
            double current = 0;
            double countCurrent = 0;
            if (currentTotals.ContainsKey(mark)) {
                current = currentTotals[mark];
                countCurrent = currentCounts[mark];
            }
            else {
                // A mark with no End in this window gets zero entries, so it shows 0% and a zero
                // average.
                currentTotals[mark] = current;
                currentCounts[mark] = countCurrent;
            }

            // Percent of the window spent in the mark: 50 ms inside it over a 500 ms window gives
            // 50 / 500 * 100 = 10.
            var tmp = 0.0;
            if (awakeTime > 0)
                tmp = current / dt;
            pcts[mark] = tmp * 100;

            // Average per call in this window: 50 ms over 5 calls gives 10 ms; with no calls it
            // stays 0.
            var tmp2 = 0.0;
            if (countCurrent > 0)
                tmp2 = current / countCurrent;

            avgs[mark] = tmp2;
        }

        marks = names.ToArray();
        // Ordering is decided by CompareBenchmarks.
        Array.Sort(marks, new CompareBenchmarks());

        // dt is in milliseconds, so dt * multi is seconds: 30 updates over 500 ms gives 60 per
        // second and a frame time of 1000 / 60 ≈ 16.67 ms. With zero updates the rate is 0 and
        // double division makes the time infinite.
        updateRate = updates / (dt * multi);
        updateTime = 1000 / updateRate;
        fixedUpdateRate = fixedUpdates / (dt * multi);
        fixedUpdateTime = 1000 / fixedUpdateRate;
        updates = 0;
        fixedUpdates = 0;

        // Clearing starts a fresh window; lifetime totals and counts are kept.
        currentTotals.Clear();
        currentCounts.Clear();

        lastSlowUpdate = Now();
    }

    public virtual void Update() {
        if (!Debug.isDebugBuild)
            return;
        updates += 1;
    }

    public virtual void FixedUpdate() {
        if (!Debug.isDebugBuild)
            return;
        fixedUpdates += 1;
    }

    /// <summary>
    /// Milliseconds since the Unix epoch, from UTC; only differences between two calls are used.
    /// </summary>
    public static double Now() {
        return (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalMilliseconds;
    }

    public virtual void OnGUI() {
        if (!Debug.isDebugBuild)
            return;
        if (marks == null)
            return;
        var visible = 0;

        if (mySkin)
            GUI.skin = mySkin;

        // First pass is drawn in black one pixel right and down from the second pass, giving the
        // text a drop shadow; its headers are plain labels.
        GUI.color = Color.black;
        GUILayout.BeginArea(new Rect((Screen.width * 0.5f) - 299, 6, 600, Screen.height));
        GUILayout.BeginHorizontal();
        GUILayout.Label("Runtime: " + TimeLabel(Time.realtimeSinceStartup * 1000f), GUILayout.Width(300));
        GUILayout.Label("FPS: " + Mathf.Floor((float) updateRate) + " (" + TimeLabel(updateTime) + ")", GUILayout.Width(150));
        GUILayout.Label("Physics FPS: " + Mathf.Floor((float) fixedUpdateRate) + " (" + TimeLabel(fixedUpdateTime) + ")",
            GUILayout.Width(150));
        GUILayout.EndHorizontal();
        GUILayout.Space(10);
        if (marks.Length > 0) {
            var width = 0;
            GUILayout.BeginHorizontal();
            // Header columns follow the enum's declaration order; Name is 300 wide and every other
            // column 75.
            foreach (Benchmark b in Enum.GetValues(typeof(Benchmark))) {
                width = (b == Benchmark.Name) ? 300 : 75;
                GUILayout.Label(b + "", GUILayout.Width(width));
            }

            GUILayout.EndHorizontal();
        }

        GUILayout.Space(4);

        // Data rows are written in a fixed order: name, percent, average, count, total.
        foreach (var s in marks) {
            GUILayout.BeginHorizontal();
            GUILayout.Label(s, GUILayout.Width(300));
            GUILayout.Label(string.Format("{0:0.00}%", pcts[s]), GUILayout.Width(75));
            GUILayout.Label(TimeLabel(avgs[s]), GUILayout.Width(75));
            GUILayout.Label(CountLabel(counts[s]), GUILayout.Width(75));
            GUILayout.Label(TimeLabel(totals[s]), GUILayout.Width(75));
            GUILayout.EndHorizontal();
            visible += 1;
            if (visible >= showMaxItems)
                break;
        }

        GUILayout.EndArea();

        // Second pass draws the same layout in colour, reusing the row limit after resetting the
        // counter.
        visible = 0;
        GUI.color = Color.cyan;
        GUILayout.BeginArea(new Rect((Screen.width * 0.5f) - 300, 5, 600, Screen.height));
        GUILayout.BeginHorizontal();
        GUILayout.Label("Runtime: " + TimeLabel(Time.realtimeSinceStartup * 1000f), GUILayout.Width(300));
        GUILayout.Label("FPS: " + Mathf.Floor((float) updateRate) + " (" + TimeLabel(updateTime) + ")", GUILayout.Width(150));
        GUILayout.Label("Physics FPS: " + Mathf.Floor((float) fixedUpdateRate) + " (" + TimeLabel(fixedUpdateTime) + ")",
            GUILayout.Width(150));
        GUILayout.EndHorizontal();
        GUILayout.Space(10);
        GUI.color = Color.white;

        if (marks.Length > 0) {
            GUILayout.BeginHorizontal();
            var width = 0;
            foreach (Benchmark b in Enum.GetValues(typeof(Benchmark))) {
                width = (b == Benchmark.Name) ? 300 : 75;
                // The active sort column is shown in green as a plain label; every other header is
                // a button styled as a label, and clicking it changes sortBy.
                if (sortBy == b) {
                    GUI.color = Color.green;
                    GUILayout.Label(b + "", GUILayout.Width(width));
                    GUI.color = Color.white;
                }
                else if (GUILayout.Button(b + "", "Label", GUILayout.Width(width)))
                    sortBy = b;
            }

            GUILayout.EndHorizontal();
        }

        GUILayout.Space(4);
        // Each cell in the active sort column is switched to highlightColor and then back to
        // dimColor, so only that column stands out.
        GUI.color = dimColor;
        foreach (var s in marks) {
            GUILayout.BeginHorizontal();
            if (sortBy == Benchmark.Name)
                GUI.color = highlightColor;
            GUILayout.Label(s, GUILayout.Width(300));
            if (sortBy == Benchmark.Name)
                GUI.color = dimColor;
            if (sortBy == Benchmark.Percent)
                GUI.color = highlightColor;
            GUILayout.Label(string.Format("{0:0.00}%", pcts[s]), GUILayout.Width(75));
            if (sortBy == Benchmark.Percent)
                GUI.color = dimColor;
            if (sortBy == Benchmark.Average)
                GUI.color = highlightColor;
            GUILayout.Label(TimeLabel(avgs[s]), GUILayout.Width(75));
            if (sortBy == Benchmark.Average)
                GUI.color = dimColor;
            if (sortBy == Benchmark.Count)
                GUI.color = highlightColor;
            GUILayout.Label(CountLabel(counts[s]), GUILayout.Width(75));
            if (sortBy == Benchmark.Count)
                GUI.color = dimColor;
            if (sortBy == Benchmark.Total)
                GUI.color = highlightColor;
            GUILayout.Label(TimeLabel(totals[s]), GUILayout.Width(75));
            if (sortBy == Benchmark.Total)
                GUI.color = dimColor;
            GUILayout.EndHorizontal();

            visible += 1;
            if (visible >= showMaxItems)
                break;
        }

        GUILayout.EndArea();
        // Restores the default colour so later GUI code is not tinted.
        GUI.color = Color.white;
    }

    /// <summary>
    /// Truncates rather than rounds: 1500 gives "1K", 2500000 gives "2M"; exactly 1000 stays
    /// "1000".
    /// </summary>
    public static string CountLabel(int count) {
        if (count > 1000000)
            return Mathf.Floor((float) (count * multi * multi)) + "M";
        if (count > 1000)
            return Mathf.Floor((float) (count * multi)) + "K";
        return count + "";
    }

    /// <summary>
    /// Input is in milliseconds: 12.5 gives "12.50ms", 1500 gives "1.500s".
    /// </summary>
    public static string TimeLabel(double amount) {
        if (amount < 1000)
            return string.Format("{0:0.00}ms", amount);
        else
            amount = amount * multi;
        if (amount < 60)
            return string.Format("{0:0.000}s", amount);
        else {
            // TimeSpan counts 10,000,000 ticks per second, so 125000 ms becomes 125 s and formats
            // as "2m 5s"; the checked cast throws OverflowException if the tick count does not fit
            // in a long.
            var time = new TimeSpan(checked((long) (amount * 10000000L)));
            if (time.TotalHours < 1)
                return string.Format("{0:0}m {1:0}s", time.Minutes, time.Seconds);
            else
                return string.Format("{0:N0}h", time.TotalHours);
        }
    }
}
