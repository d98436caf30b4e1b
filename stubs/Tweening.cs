// Stand-in for the DOTween library (DG.Tweening): the shortcuts the scripts call. Tweens really run,
// each frame, from the value they find when they start to their end, driven by one hidden runner.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public enum Ease { OutQuad, OutBack }

    public enum RotateMode { Fast }

    public class Tweener
    {
        internal Object target;
        internal Func<bool, Action<float>> begin;
        Action<float> apply;
        float duration, delay, elapsed;
        int loops = 1, loopsDone;
        bool relative;
        Ease ease = Ease.OutQuad;

        internal Tweener(Object target, float duration, Func<bool, Action<float>> begin)
        {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
        }

        public Tweener SetDelay(float delay) { this.delay = delay; return this; }
        public Tweener SetEase(Ease ease) { this.ease = ease; return this; }
        // -1 loops forever, each loop from the start value again.
        public Tweener SetLoops(int loops) { this.loops = loops; return this; }
        public Tweener SetRelative() { relative = true; return this; }

        float Eased(float t)
        {
            switch (ease)
            {
                case Ease.OutBack:
                    const float c1 = 1.70158f;
                    return 1f + (c1 + 1f) * (t - 1f) * (t - 1f) * (t - 1f) + c1 * (t - 1f) * (t - 1f);
                default: return 1f - (1f - t) * (1f - t);
            }
        }

        // Advances by dt; true once the tween is over.
        internal bool Step(float dt)
        {
            elapsed += dt;
            if (elapsed < delay)
                return false;
            apply ??= begin(relative);
            float t = duration > 0f ? (elapsed - delay) / duration : 1f;
            if (t < 1f)
            {
                apply(Eased(t));
                return false;
            }
            apply(1f);
            loopsDone++;
            if (loops >= 0 && loopsDone >= loops)
                return true;
            elapsed = delay;
            return false;
        }

        internal void Complete()
        {
            apply ??= begin(relative);
            apply(1f);
        }
    }

    class TweenRunner : MonoBehaviour
    {
        internal static List<Tweener> tweens = new List<Tweener>();
        static TweenRunner runner;

        internal static Tweener Add(Object target, float duration, Func<bool, Action<float>> begin)
        {
            if (!runner)
            {
                var holder = new GameObject("[DOTween]");
                DontDestroyOnLoad(holder);
                runner = holder.AddComponent<TweenRunner>();
            }
            var tween = new Tweener(target, duration, begin);
            tweens.Add(tween);
            return tween;
        }

        // A tween whose target is gone is dropped.
        void Update()
        {
            foreach (var tween in tweens.ToArray())
                if (!tween.target || tween.Step(Time.deltaTime))
                    tweens.Remove(tween);
        }

        internal static int Kill(Object target, bool complete)
        {
            var mine = tweens.FindAll(t => ReferenceEquals(t.target, target));
            foreach (var tween in mine)
            {
                tweens.Remove(tween);
                if (complete)
                    tween.Complete();
            }
            return mine.Count;
        }
    }

    public static class ShortcutExtensions
    {
        static Tweener Float(Object target, Func<float> get, Action<float> set, float end, float duration) =>
            TweenRunner.Add(target, duration, relative =>
            {
                float from = get(), to = relative ? from + end : end;
                return k => set(from + (to - from) * k);
            });

        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration) =>
            Float(t, () => t.localPosition.x, x => t.localPosition = new Vector3(x, t.localPosition.y, t.localPosition.z), endValue, duration);

        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration) =>
            Float(t, () => t.localPosition.y, y => t.localPosition = new Vector3(t.localPosition.x, y, t.localPosition.z), endValue, duration);

        public static Tweener DOScale(this Transform t, float endValue, float duration) =>
            Float(t, () => t.localScale.x, s => t.localScale = new Vector3(s, s, s), endValue, duration);

        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration) =>
            TweenRunner.Add(t, duration, relative =>
            {
                Vector3 from = t.position, to = relative ? from + endValue : endValue;
                return k => t.position = Vector3.Lerp(from, to, k);
            });

        // Each axis turns the short way round.
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            TweenRunner.Add(t, duration, relative =>
            {
                Vector3 from = t.localEulerAngles, to = relative ? from + endValue : endValue;
                var by = new Vector3(Mathf.DeltaAngle(from.x, to.x), Mathf.DeltaAngle(from.y, to.y), Mathf.DeltaAngle(from.z, to.z));
                return k => t.localEulerAngles = from + by * k;
            });

        // Moves to the end while hopping numJumps times, jumpPower high.
        public static Tweener DOLocalJump(this Transform t, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false) =>
            TweenRunner.Add(t, duration, relative =>
            {
                Vector3 from = t.localPosition, to = relative ? from + endValue : endValue;
                return k =>
                {
                    float hop = k * numJumps - Mathf.FloorToInt(k * numJumps);
                    // The snapping argument is ignored in this stub, unlike DOTween, which rounds
                    // the values to whole numbers when it is true.
                    t.localPosition = Vector3.Lerp(from, to, k) + Vector3.up * (4f * jumpPower * hop * (1f - hop));
                };
            });

        public static Tweener DOFade(this Text target, float endValue, float duration) =>
            Float(target, () => target.color.a, a => target.color = new Color(target.color.r, target.color.g, target.color.b, a), endValue, duration);

        public static Tweener DOFillAmount(this Image target, float endValue, float duration) =>
            Float(target, () => target.fillAmount, f => target.fillAmount = f, endValue, duration);

        public static Tweener DOColor(this Material target, Color endValue, float duration) =>
            TweenRunner.Add(target, duration, relative =>
            {
                Color from = target.color;
                // SetRelative has no effect on this tween, unlike DOTween, where a relative colour
                // tween adds the end colour to the starting one.
                return k => target.color = Color.Lerp(from, endValue, k);
            });

        public static int DOKill(this Component target, bool complete = false) => TweenRunner.Kill(target, complete);

        public static int DOComplete(this Component target) => TweenRunner.Kill(target, true);
    }
}
