using UnityEngine;

namespace Rebar.Ui
{
    /// <summary>
    /// Scales a transform through the given points. With one point it scales from the scale the
    /// transform has when the action starts.
    /// </summary>
    public class ScaleAction : DurationAction
    {
        private readonly Transform target;
        private readonly Vector3[] points;
        private Vector3[] path;

        public ScaleAction(Transform target, float duration, params Vector3[] points) : base(duration)
        {
            this.target = target;
            this.points = points;
        }

        protected override void Apply(float progress)
        {
            if (!target)
            {
                return;
            }
            if (path == null)
            {
                path = points.Length == 1 ? new[] { target.localScale, points[0] } : points;
            }
            target.localScale = PathPoint.Along(path, progress);
        }

        public override void Rewind()
        {
            base.Rewind();
            path = null;
        }
    }

    /// <summary>
    /// Moves a RectTransform's anchored position through the given points. With one point it moves
    /// from where the transform is when the action starts.
    /// </summary>
    public class Move2DAction : DurationAction
    {
        private readonly RectTransform target;
        private readonly Vector2[] points;
        private Vector3[] path;

        public Move2DAction(RectTransform target, float duration, params Vector2[] points) : base(duration)
        {
            this.target = target;
            this.points = points;
        }

        protected override void Apply(float progress)
        {
            if (!target)
            {
                return;
            }
            if (path == null)
            {
                path = new Vector3[points.Length == 1 ? 2 : points.Length];
                for (int i = 0; i < points.Length; i++)
                {
                    path[path.Length - points.Length + i] = points[i];
                }
                if (points.Length == 1)
                {
                    path[0] = target.anchoredPosition;
                }
            }
            target.anchoredPosition = PathPoint.Along(path, progress);
        }

        public override void Rewind()
        {
            base.Rewind();
            path = null;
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
