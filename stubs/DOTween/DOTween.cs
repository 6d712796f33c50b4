// Stand-in for DOTween: tweens that run every frame by Time.deltaTime with their delay and ease and call
// OnComplete at the end, driven by a hidden behaviour as DOTween itself does; only what the game chains.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Plugins.Options
{
    public struct ColorOptions
    {
    }

    public struct VectorOptions
    {
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T value);

    public class TweenerCore<T1, T2, TPlugOptions> : Tweener
    {
        internal TweenerCore(float duration, Func<Action<float>> start) : base(duration, start)
        {
        }
    }

    internal class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            foreach (Tween tween in DOTween.tweens.ToArray())
            {
                if (tween.killed || tween.target is UnityEngine.Object o && o == null)
                    DOTween.tweens.Remove(tween);
                else if (tween.Advance(Time.deltaTime))
                {
                    DOTween.tweens.Remove(tween);
                    tween.onComplete?.Invoke();
                }
            }
        }
    }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        OutQuad,
        InBack,
        OutBack
    }

    public abstract class Tween
    {
        internal object target;
        internal Ease ease = Ease.OutQuad;
        internal float delay;
        internal float elapsed;
        internal TweenCallback onComplete;
        internal bool killed;

        public abstract float Duration(bool includeLoops = true);

        public void Kill() => killed = true;

        /// <summary>
        /// Moves the tween on by deltaTime; true once it has reached its end.
        /// </summary>
        internal abstract bool Advance(float deltaTime);

        internal static float Evaluate(Ease ease, float t)
        {
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InBack:
                    return t * t * ((s + 1) * t - s);
                case Ease.OutBack:
                    t -= 1;
                    return t * t * ((s + 1) * t + s) + 1;
                default:
                    return -t * (t - 2);
            }
        }
    }

    public class Tweener : Tween
    {
        private readonly float duration;
        private readonly Func<Action<float>> start;
        private Action<float> apply;

        internal Tweener(float duration, Func<Action<float>> start)
        {
            this.duration = duration;
            this.start = start;
        }

        public override float Duration(bool includeLoops = true) => duration;

        internal override bool Advance(float deltaTime)
        {
            elapsed += deltaTime;
            if (elapsed < delay)
                return false;
            apply = apply ?? start();
            float t = duration <= 0 ? 1 : Math.Min(1, (elapsed - delay) / duration);
            apply(Evaluate(ease, t));
            return t >= 1;
        }
    }

    public sealed class Sequence : Tween
    {
        internal readonly List<Tween> steps = new List<Tween>();
        private int current;

        public override float Duration(bool includeLoops = true)
        {
            float total = 0;
            steps.ForEach(t => total += t.delay + t.Duration());
            return total;
        }

        internal override bool Advance(float deltaTime)
        {
            if (current < steps.Count && steps[current].Advance(deltaTime))
                steps[current++].onComplete?.Invoke();
            return current >= steps.Count;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();
        private static DOTweenComponent driver;

        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            Play(new TweenerCore<Color, Color, ColorOptions>(duration, () =>
            {
                Color from = getter();
                return t => setter(from + (endValue - from) * t);
            }));

        public static TweenerCore<Color, Color, ColorOptions> ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration) =>
            Play(new TweenerCore<Color, Color, ColorOptions>(duration, () =>
            {
                float from = getter().a;
                return t =>
                {
                    Color c = getter();
                    c.a = from + (endValue - from) * t;
                    setter(c);
                };
            }));

        public static Sequence Sequence() => Play(new Sequence());

        internal static T Play<T>(T tween) where T : Tween
        {
            if (driver == null)
                driver = new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
            tweens.Add(tween);
            return tween;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static Tweener Blendable(this TweenerCore<Color, Color, ColorOptions> t) => t;

        public static Sequence Append(this Sequence s, Tween t)
        {
            DOTween.tweens.Remove(t);
            s.steps.Add(t);
            return s;
        }
    }

    public static class ShortcutExtensions
    {
        public static int DOKill(this Component target, bool complete = false)
        {
            int count = 0;
            foreach (Tween tween in DOTween.tweens)
            {
                if (ReferenceEquals(tween.target, target) && !tween.killed)
                {
                    tween.Kill();
                    count++;
                }
            }
            return count;
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Play(new TweenerCore<Vector3, Vector3, VectorOptions>(duration, () =>
            {
                Vector3 from = target.localScale;
                return t => target.localScale = from + (endValue - from) * t;
            })).SetTarget(target);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            DOTween.Play(new TweenerCore<Vector2, Vector2, VectorOptions>(duration, () =>
            {
                float from = target.anchoredPosition.x;
                return t => target.anchoredPosition = new Vector2(from + (endValue - from) * t, target.anchoredPosition.y);
            })).SetTarget(target);
    }
}
