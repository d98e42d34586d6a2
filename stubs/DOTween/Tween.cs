// Stand-in for DOTween's tweens: a tween runs over the engine's simulated time, through a hidden driver,
// eases its value from the start (read when it starts) to the end, and stops if its target is destroyed.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Only Linear and OutQuad exist here, while DOTween's Ease offers many more curves; OutQuad is
    /// the default in both.
    /// </summary>
    public enum Ease { Linear, OutQuad }

    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal Ease easeType = Ease.OutQuad;
        internal float elapsed;
        internal bool started;
        internal bool killed;

        internal abstract void Startup();
        internal abstract void Apply(float easedPosition);

        internal bool TargetGone()
        {
            var obj = target as UnityEngine.Object;
            return !ReferenceEquals(obj, null) && obj == null;
        }

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                // Every ease other than Linear falls to OutQuad, -t(t-2): t = 0.5 gives 0.75.
                default: return -t * (t - 2f);
            }
        }
    }

    public abstract class Tweener : Tween
    {
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.easeType = ease;
            return t;
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct, Plugins.Options.IPlugOptions
    {
        public T2 startValue;
        public T2 endValue;
        public TPlugOptions plugOptions;
        public DOGetter<T1> getter;
        public DOSetter<T1> setter;
        internal Plugins.Core.ABSTweenPlugin<T1, T2, TPlugOptions> tweenPlugin;

        internal override void Startup() { startValue = tweenPlugin.ConvertToStartValue(getter()); }
        internal override void Apply(float easedPosition) { setter(tweenPlugin.Evaluate(plugOptions, startValue, endValue, easedPosition)); }
    }

    /// <summary>
    /// This driver advances tweens only in Update by Time.deltaTime, whereas DOTween's component
    /// also drives late, fixed and manual update types.
    /// </summary>
    public class DOTweenComponent : MonoBehaviour
    {
        static DOTweenComponent instance;
        static readonly List<Tween> tweens = new List<Tween>();

        internal static void Add(Tween t)
        {
            if (instance == null || instance.transform.GetSiblingIndex() < 0)
            {
                tweens.Clear();
                var go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<DOTweenComponent>();
            }
            tweens.Add(t);
        }

        void Update()
        {
            float dt = Time.deltaTime;
            foreach (Tween t in tweens.ToArray())
            {
                if (t.killed || t.TargetGone()) { t.killed = true; tweens.Remove(t); continue; }
                if (!t.started) { t.started = true; t.Startup(); }
                t.elapsed += dt;
                float pos = t.duration <= 0f ? 1f : Mathf.Clamp01(t.elapsed / t.duration);
                t.Apply(Tween.Evaluate(t.easeType, pos));
                if (pos >= 1f) { t.killed = true; tweens.Remove(t); }
            }
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public interface IPlugOptions
    {
    }

    public struct VectorOptions : IPlugOptions
    {
        public bool snapping;
    }
}

namespace DG.Tweening.Plugins.Core
{
    public abstract class ABSTweenPlugin<T1, T2, TPlugOptions> where TPlugOptions : struct, Options.IPlugOptions
    {
        public abstract T2 ConvertToStartValue(T1 value);
        public abstract T1 Evaluate(TPlugOptions options, T2 startValue, T2 endValue, float easedPosition);
    }
}

namespace DG.Tweening.Plugins
{
    public class Vector3Plugin : Core.ABSTweenPlugin<Vector3, Vector3, Options.VectorOptions>
    {
        public override Vector3 ConvertToStartValue(Vector3 value) { return value; }

        public override Vector3 Evaluate(Options.VectorOptions options, Vector3 startValue, Vector3 endValue, float easedPosition)
        {
            Vector3 v = startValue + (endValue - startValue) * easedPosition;
            if (options.snapping) v = new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z));
            return v;
        }
    }
}
