// Stand-in for iTween: each tween is a component on its object that, after its delay, moves the value over
// the simulated clock with its ease and sends onstart/onupdate/oncomplete to their targets by name.
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Each MoveTo, ScaleTo, ShakePosition or ValueTo call adds one iTween component whose lower-cased
/// hash keys set time, delay, ease and time scale. Update waits out the delay, then disposes a
/// running tween of the same type on the object whose arguments differ, or disposes itself if they
/// match. It then eases the value each frame until percentage reaches one and destroys the
/// component. Unlike iTween, only these four tweens, Stop and PointOnPath exist, and keys such as
/// speed, looptype, x, y and z are ignored.
/// </summary>
public class iTween : MonoBehaviour
{
    /// <summary>
    /// Only five ease types exist here, where iTween defines many more, so an ease name outside
    /// these makes Enum.Parse in Launch throw.
    /// </summary>
    public enum EaseType { easeInExpo, easeOutExpo, easeOutSine, linear, spring }

    [NonSerialized] string type;
    [NonSerialized] Hashtable args;
    [NonSerialized] EaseType ease = EaseType.easeOutExpo;
    [NonSerialized] float time = 1f;
    [NonSerialized] float delay;
    [NonSerialized] bool ignoreTimeScale;
    [NonSerialized] float waited;
    [NonSerialized] float runningTime;
    [NonSerialized] float percentage;
    [NonSerialized] bool running;
    [NonSerialized] bool disposed;
    [NonSerialized] Vector3 startVector;
    [NonSerialized] Vector3 endVector;
    [NonSerialized] Vector3[] pathPoints;
    [NonSerialized] float fromValue;
    [NonSerialized] float toValue;

    public static Hashtable Hash(params object[] args)
    {
        if (args.Length % 2 != 0)
        {
            Debug.LogError("Tween Error: Hash requires an even number of arguments!");
            return null;
        }
        var table = new Hashtable(args.Length / 2);
        for (int i = 0; i < args.Length - 1; i += 2) table.Add(args[i], args[i + 1]);
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, "move"); }
    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, "scale"); }
    public static void ScaleTo(GameObject target, Vector3 scale, float time) { ScaleTo(target, Hash("scale", scale, "time", time)); }
    public static void ShakePosition(GameObject target, Hashtable args) { Launch(target, args, "shake"); }
    public static void ShakePosition(GameObject target, Vector3 amount, float time) { ShakePosition(target, Hash("amount", amount, "time", time)); }
    public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, "value"); }

    public static void Stop(GameObject target)
    {
        foreach (iTween t in target.GetComponents<iTween>()) t.Dispose();
    }

    public static Vector3 PointOnPath(Transform[] path, float percent)
    {
        return Interp(ControlPoints(path.Select(t => t.position).ToArray()), percent);
    }

    static void Launch(GameObject target, Hashtable args, string type)
    {
        var clean = new Hashtable();
        foreach (DictionaryEntry e in args) clean[e.Key.ToString().ToLowerInvariant()] = e.Value;
        var t = target.AddComponent<iTween>();
        t.type = type;
        t.args = clean;
        if (clean.Contains("time")) t.time = Convert.ToSingle(clean["time"]);
        if (clean.Contains("delay")) t.delay = Convert.ToSingle(clean["delay"]);
        if (clean.Contains("ignoretimescale")) t.ignoreTimeScale = (bool)clean["ignoretimescale"];
        object e2 = clean["easetype"];
        if (e2 is EaseType) t.ease = (EaseType)e2;
        else if (e2 is string) t.ease = (EaseType)Enum.Parse(typeof(EaseType), (string)e2, true);
    }

    void Update()
    {
        if (type == null) { Destroy(this); return; }
        if (disposed) return;
        if (!running)
        {
            waited += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
            if (waited < delay) return;
            CallBack("onstart");
            ConflictCheck();
            if (disposed) return;
            GenerateTargets();
            running = true;
        }
        if (percentage < 1f)
        {
            Apply();
            if (type == "value") CallBack("onupdate", EaseValue(fromValue, toValue, percentage));
            else CallBack("onupdate");
            runningTime += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
            percentage = time > 0f ? runningTime / time : 1f;
            return;
        }
        percentage = 1f;
        Apply();
        if (type == "value") CallBack("onupdate", EaseValue(fromValue, toValue, 1f));
        Dispose();
        CallBack("oncomplete");
    }

    void GenerateTargets()
    {
        bool local = args.Contains("islocal") && (bool)args["islocal"];
        switch (type)
        {
            case "move":
                startVector = local ? transform.localPosition : transform.position;
                object path = args["path"];
                if (path != null)
                {
                    Vector3[] points = path is Transform[] ? ((Transform[])path).Select(p => local ? p.localPosition : p.position).ToArray() : (Vector3[])path;
                    bool moveToPath = !args.Contains("movetopath") || (bool)args["movetopath"];
                    if (moveToPath && points.Length > 0 && points[0] != startVector) points = new[] { startVector }.Concat(points).ToArray();
                    if (points.Length == 1) points = new[] { points[0], points[0] };
                    pathPoints = ControlPoints(points);
                }
                else
                {
                    object p = args["position"];
                    endVector = p is Transform ? (local ? ((Transform)p).localPosition : ((Transform)p).position) : (Vector3)p;
                }
                break;
            case "scale":
                startVector = transform.localScale;
                object s = args["scale"];
                endVector = s is Transform ? ((Transform)s).localScale : (Vector3)s;
                break;
            case "shake":
                startVector = transform.position;
                endVector = (Vector3)args["amount"];
                break;
            case "value":
                fromValue = Convert.ToSingle(args["from"]);
                toValue = Convert.ToSingle(args["to"]);
                break;
        }
    }

    void Apply()
    {
        bool local = args.Contains("islocal") && (bool)args["islocal"];
        switch (type)
        {
            case "move":
                Vector3 pos = pathPoints != null ? Interp(pathPoints, EaseValue(0f, 1f, percentage)) : EaseVector(startVector, endVector, percentage);
                if (local) transform.localPosition = pos; else transform.position = pos;
                break;
            case "scale":
                transform.localScale = EaseVector(startVector, endVector, percentage);
                break;
            case "shake":
                float d = 1f - percentage;
                transform.position = startVector + new Vector3(
                    UnityEngine.Random.Range(-endVector.x * d, endVector.x * d),
                    UnityEngine.Random.Range(-endVector.y * d, endVector.y * d),
                    UnityEngine.Random.Range(-endVector.z * d, endVector.z * d));
                break;
        }
    }

    void ConflictCheck()
    {
        foreach (iTween item in GetComponents<iTween>())
        {
            if (item.type == "value") return;
            if (item == this || item.disposed || !item.running || item.type != type) continue;
            if (item.args.Count != args.Count) { item.Dispose(); return; }
            foreach (DictionaryEntry e in args)
            {
                if (!item.args.Contains(e.Key) || !Equals(item.args[e.Key], e.Value)) { item.Dispose(); return; }
            }
            Dispose();
        }
    }

    void CallBack(string which) { CallBack(which, args[which + "params"]); }

    void CallBack(string which, object param)
    {
        var method = args[which] as string;
        if (string.IsNullOrEmpty(method)) return;
        GameObject target = args[which + "target"] as GameObject;
        if (target == null) target = gameObject;
        if (target != null) target.SendMessage(method, param, SendMessageOptions.DontRequireReceiver);
    }

    void Dispose()
    {
        if (disposed) return;
        disposed = true;
        running = false;
        Destroy(this);
    }

    float EaseValue(float start, float end, float value)
    {
        switch (ease)
        {
            case EaseType.linear: return Mathf.Lerp(start, end, value);
            case EaseType.easeInExpo: return (end - start) * Mathf.Pow(2f, 10f * (value - 1f)) + start;
            case EaseType.easeOutSine: return (end - start) * Mathf.Sin(value * (Mathf.PI * 0.5f)) + start;
            case EaseType.spring:
                value = Mathf.Clamp01(value);
                value = (Mathf.Sin(value * Mathf.PI * (0.2f + 2.5f * value * value * value)) * Mathf.Pow(1f - value, 2.2f) + value) * (1f + 1.2f * (1f - value));
                return start + (end - start) * value;
            default: return (end - start) * (-Mathf.Pow(2f, -10f * value) + 1f) + start;
        }
    }

    Vector3 EaseVector(Vector3 a, Vector3 b, float value)
    {
        return new Vector3(EaseValue(a.x, b.x, value), EaseValue(a.y, b.y, value), EaseValue(a.z, b.z, value));
    }

    static Vector3[] ControlPoints(Vector3[] path)
    {
        var pts = new Vector3[path.Length + 2];
        Array.Copy(path, 0, pts, 1, path.Length);
        pts[0] = pts[1] + (pts[1] - pts[2]);
        pts[pts.Length - 1] = pts[pts.Length - 2] + (pts[pts.Length - 2] - pts[pts.Length - 3]);
        return pts;
    }

    static Vector3 Interp(Vector3[] pts, float t)
    {
        int numSections = pts.Length - 3;
        int currPt = Mathf.Max(0, Mathf.Min(Mathf.FloorToInt(t * numSections), numSections - 1));
        float u = t * numSections - currPt;
        Vector3 a = pts[currPt], b = pts[currPt + 1], c = pts[currPt + 2], d = pts[currPt + 3];
        return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (-a + c) * u + 2f * b);
    }
}
