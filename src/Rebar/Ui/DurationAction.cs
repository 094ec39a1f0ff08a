using System;
using UnityEngine;

namespace Rebar.Ui
{
    /// <summary>
    /// An action that lasts a fixed time. Subclasses apply Progress (0 to 1, eased) in Apply.
    /// </summary>
    public class DurationAction : IAction
    {
        public float Duration { get; private set; }
        public float Elapsed { get; private set; }

        private Func<float, float> ease = t => t;

        public DurationAction(float duration)
        {
            Duration = duration;
        }

        /// <summary>
        /// The eased share of the duration that has passed.
        /// </summary>
        public float Progress
        {
            get { return ease(Duration <= 0 ? 1 : Mathf.Clamp01(Elapsed / Duration)); }
        }

        public virtual bool Update(float dt)
        {
            Elapsed += dt;
            Apply(Progress);
            return Elapsed >= Duration;
        }

        public virtual void Finish()
        {
            Elapsed = Duration;
            Apply(Progress);
        }

        public virtual void Rewind()
        {
            Elapsed = 0;
        }

        protected virtual void Apply(float progress)
        {
        }

        /// <summary>
        /// Starts slowly and speeds up.
        /// </summary>
        public DurationAction EaseIn()
        {
            ease = t => t * t;
            return this;
        }

        /// <summary>
        /// Starts fast and slows down.
        /// </summary>
        public DurationAction EaseOut()
        {
            ease = t => 1 - (1 - t) * (1 - t);
            return this;
        }

        /// <summary>
        /// Runs the delegate once this action is done.
        /// </summary>
        public IAction ThenRun(RunnableAction.DoAction action)
        {
            var sequence = new SequenceAction();
            sequence.Actions.Add(this);
            sequence.Actions.Add(new RunnableAction(action));
            return sequence;
        }

        /// <summary>
        /// Groups two actions so that they run together.
        /// </summary>
        public static CompositeAction operator &(DurationAction first, IAction second)
        {
            var composite = new CompositeAction();
            if (first != null)
            {
                composite.Actions.Add(first);
            }
            if (second != null)
            {
                composite.Actions.Add(second);
            }
            return composite;
        }
    }
}
