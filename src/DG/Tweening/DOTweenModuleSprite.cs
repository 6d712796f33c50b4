using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Methods that extend SpriteRenderer and allow to directly create and control tweens from their instances.
    /// </summary>
    public static class DOTweenModuleSprite
    {
        #region Color Tweens
        /// <summary>Tweens a Sprite's color to the given value.
        /// Also stores the spriteRenderer as the tween's target so it can be used for filtered operations</summary>
        /// <param name="target">The target renderer that the tween will be applied on</param> 
        /// <param name="endValue">The end value to reach</param><param name="duration">The duration of the tween</param>
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            TweenerCore<Color, Color, ColorOptions> t = DOTween.To(() => { return target.color; }, x => { target.color = x; }, endValue, duration);
            t.SetTarget(target);
            return t;
        }

        /// <summary>Tweens a Sprite's alpha color to the given value.
        /// Also stores the image as the tween's target so it can be used for filtered operations</summary>
        /// <param name="target">The target renderer that the tween will be applied on</param>
        /// <param name="endValue">The end value to reach (0 to 1)</param><param name="duration">The duration of the tween</param>
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            TweenerCore<Color, Color, ColorOptions> t = DOTween.ToAlpha(() => target.color, x => target.color = x, endValue, duration);
            t.SetTarget(target);
            return t;
        }

        /// <summary>Tweens a Sprite's color using the given gradient
        /// (NOTE 1: only uses the colors of the gradient, not the alphas - NOTE 2: creates a Sequence, not a Tweener).
        /// Also stores the Sprite as the tween's target so it can be used for filtered operations</summary>
        /// <param name="target">The target sprite that the tween will be applied on</param>
        /// <param name="gradient">The gradient to use</param>
        /// <param name="duration">The duration of the tween</param>
        public static Sequence DOGradientColor(this SpriteRenderer target, Gradient gradient, float duration)
        {
            Sequence s = DOTween.Sequence();
            GradientColorKey[] colors = gradient.colorKeys;
            int len = colors.Length;
            for (int i = 0; i < len; i++) {
                GradientColorKey c = colors[i];
                // A first key at time 0 or earlier is applied at once and not tweened.
                if (i == 0 && c.time <= 0) {
                    target.color = c.color;
                    continue;
                }
                // Each step lasts as long as the gap to the previous key. The last step takes
                // whatever time is left, so rounding cannot change the total. For example, keys at
                // 0, 0.5 and 1 over 2 seconds give 1 second and then 1 second.
                float colDuration = i == len - 1
                    ? duration - s.Duration(false) // Verifies that total duration is correct
                    : duration * (i == 0 ? c.time : c.time - colors[i - 1].time);
                s.Append(target.DOColor(c.color, colDuration).SetEase(Ease.Linear));
            }
            return s;
        }

        /// <summary>Tweens a Sprite's color to the final value as a color addition (ColorA + (ColorB-ColorA)).
        /// The small difference with static color addition is that this one is run after all other tweens are applied,
        /// so you don't have to use DORewind on the tween to get the original color</summary>
        /// <param name="target">The target image that the tween will be applied on</param>
        /// <param name="endValue">The color to add</param><param name="duration">The duration of the tween</param>
        public static Tweener DOBlendableColor(this SpriteRenderer target, Color endValue, float duration)
        {
            // This tweens the difference from the current colour, starting at zero. Each update
            // adds only the change since the last update, so other tweens on the same colour still
            // add up.
            endValue -= target.color;
            Color to = new Color(0, 0, 0, 0);
            return DOTween.To(() => { return to; }, x => {
                Color diff = x - to;
                to = x;
                target.color += diff;
            }, endValue, duration)
                .Blendable().SetTarget(target);
        }
        #endregion
    }
}
