/*
 * Fades the alpha of all Graphic components under a game object, inactive ones included, from a
 * start alpha to a target alpha as the eased progress runs. The start alpha is fixed on the first
 * Apply, taken from the given value or else from the first graphic's current alpha, and Rewind
 * clears it so the next run takes it again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rebar.Ui
{
    /// <summary>
    /// Fades the alpha of every UI graphic under an object.
    /// </summary>
    public class FadeAction : DurationAction
    {
        private readonly GameObject target;
        private readonly float? from;
        private readonly float to;
        private float start;
        private bool started;

        public FadeAction(GameObject target, float duration, float? from, float to) : base(duration)
        {
            this.target = target;
            this.from = from;
            this.to = to;
        }

        protected override void Apply(float progress)
        {
            // A destroyed target tests false in Unity, so nothing is drawn for it.
            if (!target)
            {
                return;
            }
            var graphics = target.GetComponentsInChildren<Graphic>(true);
            if (!started)
            {
                started = true;
                start = from ?? (graphics.Length > 0 ? graphics[0].color.a : 1);
            }
            foreach (var graphic in graphics)
            {
                var color = graphic.color;
                // Every graphic gets the same alpha; for example start 0.2, to 1 and progress 0.5
                // give 0.6.
                color.a = Mathf.Lerp(start, to, progress);
                graphic.color = color;
            }
        }

        public override void Rewind()
        {
            base.Rewind();
            started = false;
        }
    }

    public static class FadeActionAdditions
    {
        public static DurationAction Fade(this GameObject obj, float duration, float from, float to)
        {
            return new FadeAction(obj, duration, from, to);
        }

        /// <summary>
        /// Fades from the alpha the object has when the action starts.
        /// </summary>
        public static DurationAction FadeTo(this GameObject obj, float duration, float to)
        {
            return new FadeAction(obj, duration, null, to);
        }
    }
}
