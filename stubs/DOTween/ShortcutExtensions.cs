// Stand-in for DOTween's shortcut extensions on engine objects: each makes a tween of the object's value.
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            var t = new TweenerCore<Vector3, Vector3, VectorOptions>
            {
                target = target,
                duration = duration,
                endValue = endValue,
                getter = () => target.localPosition,
                setter = x => target.localPosition = x,
                tweenPlugin = new Vector3Plugin(),
            };
            t.plugOptions.snapping = snapping;
            DOTweenComponent.Add(t);
            return t;
        }
    }
}
