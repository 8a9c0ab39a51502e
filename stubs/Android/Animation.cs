// Stand-in for Android.Animation (Mono.Android): animations end at once, telling their listeners.
using System.Collections.Generic;

namespace Android.Animation
{
    public enum ValueAnimatorRepeatMode
    {
        Restart = 1,
        Reverse = 2
    }

    public enum LayoutTransitionType
    {
        ChangeAppearing = 0,
        ChangeDisappearing = 1,
        Appearing = 2,
        Disappearing = 3,
        Changing = 4
    }

    public interface ITypeEvaluator
    {
        Java.Lang.Object Evaluate(float fraction, Java.Lang.Object startValue, Java.Lang.Object endValue);
    }

    public abstract class Animator : Java.Lang.Object
    {
        readonly List<IAnimatorListener> listeners = new List<IAnimatorListener>();

        public void AddListener(IAnimatorListener listener) { listeners.Add(listener); }

        /// <summary>
        /// Listeners hear OnAnimationStart and OnAnimationEnd synchronously inside Start, one after
        /// the other, whereas Android calls OnAnimationEnd later, after the duration has run on the
        /// animation thread.
        /// </summary>
        public virtual void Start()
        {
            foreach (var l in listeners.ToArray())
                l.OnAnimationStart(this);
            foreach (var l in listeners.ToArray())
                l.OnAnimationEnd(this);
        }

        public interface IAnimatorListener
        {
            void OnAnimationCancel(Animator animation);
            void OnAnimationEnd(Animator animation);
            void OnAnimationRepeat(Animator animation);
            void OnAnimationStart(Animator animation);
        }
    }

    public class ArgbEvaluator : Java.Lang.Object, ITypeEvaluator
    {
        public ArgbEvaluator()
        {
        }

        public Java.Lang.Object Evaluate(float fraction, Java.Lang.Object startValue, Java.Lang.Object endValue)
        {
            // Android's ArgbEvaluator blends each colour channel by the fraction; this stub blends
            // nothing, giving startValue below 1 and endValue at 1 or above.
            return fraction < 1 ? startValue : endValue;
        }
    }

    public class PropertyValuesHolder : Java.Lang.Object
    {
        PropertyValuesHolder(string propertyName, ITypeEvaluator evaluator, Java.Lang.Object[] values)
        {
            PropertyName = propertyName;
            Evaluator = evaluator;
            Values = values;
        }

        public string PropertyName { get; }
        internal ITypeEvaluator Evaluator { get; }
        internal Java.Lang.Object[] Values { get; }

        public static PropertyValuesHolder OfObject(string propertyName, ITypeEvaluator evaluator, params Java.Lang.Object[] values)
        {
            return new PropertyValuesHolder(propertyName, evaluator, values);
        }
    }

    /// <summary>Start() jumps to the final values: one update, then the end.</summary>
    public class ValueAnimator : Animator
    {
        readonly List<IAnimatorUpdateListener> updateListeners = new List<IAnimatorUpdateListener>();
        PropertyValuesHolder[] values = new PropertyValuesHolder[0];

        public ValueAnimator()
        {
        }

        public int RepeatCount { get; set; }
        public ValueAnimatorRepeatMode RepeatMode { get; set; } = ValueAnimatorRepeatMode.Restart;
        public long Duration { get; private set; } = 300;

        public ValueAnimator SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        public void SetValues(params PropertyValuesHolder[] values) { this.values = values; }

        public void AddUpdateListener(IAnimatorUpdateListener listener) { updateListeners.Add(listener); }

        /// <summary>The value at the end: after an odd number of reversed repeats it is back at the start.</summary>
        public Java.Lang.Object GetAnimatedValue(string propertyName)
        {
            foreach (var h in values)
            {
                if (h.PropertyName != propertyName || h.Values.Length == 0)
                    continue;
                bool backAtStart = RepeatMode == ValueAnimatorRepeatMode.Reverse && RepeatCount > 0 && RepeatCount % 2 == 1;
                return h.Evaluator.Evaluate(1, h.Values[0], backAtStart ? h.Values[0] : h.Values[h.Values.Length - 1]);
            }
            return null;
        }

        public override void Start()
        {
            foreach (var l in updateListeners.ToArray())
                l.OnAnimationUpdate(this);
            base.Start();
        }

        public interface IAnimatorUpdateListener
        {
            void OnAnimationUpdate(ValueAnimator animation);
        }
    }

    public class LayoutTransition : Java.Lang.Object
    {
        public LayoutTransition()
        {
        }

        /// <summary>
        /// The body is empty, so no transition type is ever enabled, unlike Android, where this
        /// turns the given type of layout change animation on.
        /// </summary>
        public void EnableTransitionType(LayoutTransitionType transitionType) { }
    }
}
