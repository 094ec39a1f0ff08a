using UnityEngine;

namespace Rebar.Ui
{
    /// <summary>
    /// Moves a value through the given points. With one point it starts from the value the target
    /// has when the action starts.
    /// </summary>
    public abstract class PathAction : DurationAction
    {
        private readonly Vector3[] points;
        private Vector3[] path;

        protected PathAction(float duration, Vector3[] points) : base(duration)
        {
            this.points = points;
        }

        protected abstract bool HasTarget { get; }
        protected abstract Vector3 Value { get; set; }

        protected override void Apply(float progress)
        {
            if (!HasTarget)
            {
                return;
            }
            if (path == null)
            {
                path = points.Length == 1 ? new[] { Value, points[0] } : points;
            }
            Value = PathPoint.Along(path, progress);
        }

        public override void Rewind()
        {
            base.Rewind();
            path = null;
        }
    }

    /// <summary>
    /// Scales a transform through the given points.
    /// </summary>
    public class ScaleAction : PathAction
    {
        private readonly Transform target;

        public ScaleAction(Transform target, float duration, params Vector3[] points) : base(duration, points)
        {
            this.target = target;
        }

        protected override bool HasTarget { get { return target; } }
        protected override Vector3 Value
        {
            get { return target.localScale; }
            set { target.localScale = value; }
        }
    }

    /// <summary>
    /// Moves a RectTransform's anchored position through the given points.
    /// </summary>
    public class Move2DAction : PathAction
    {
        private readonly RectTransform target;

        public Move2DAction(RectTransform target, float duration, params Vector2[] points)
            : base(duration, System.Array.ConvertAll(points, p => (Vector3)p))
        {
            this.target = target;
        }

        protected override bool HasTarget { get { return target; } }
        protected override Vector3 Value
        {
            get { return target.anchoredPosition; }
            set { target.anchoredPosition = value; }
        }
    }

    internal static class PathPoint
    {
        /// <summary>
        /// The point at t (0 to 1) along straight segments of equal time between the points.
        /// </summary>
        public static Vector3 Along(Vector3[] points, float t)
        {
            if (points.Length == 1)
            {
                return points[0];
            }
            float scaled = Mathf.Clamp01(t) * (points.Length - 1);
            int index = Mathf.Min((int)scaled, points.Length - 2);
            return Vector3.Lerp(points[index], points[index + 1], scaled - index);
        }
    }
}
