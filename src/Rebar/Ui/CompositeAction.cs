/*
 * Two ways to combine IActions: CompositeAction updates every unfinished child on each call and is
 * done when all of them are, while SequenceAction updates its children one at a time by index.
 * Finish ends only the children not yet done, and Rewind resets the kept progress and every child
 * so the group can run again.
 */
using System.Collections.Generic;

namespace Rebar.Ui
{
    /// <summary>
    /// Runs its actions together and is done when all of them are.
    /// </summary>
    public class CompositeAction : DurationAction
    {
        public readonly List<IAction> Actions = new List<IAction>();
        /// <summary>
        /// Children that have returned true from Update; they are never updated again.
        /// </summary>
        private readonly HashSet<IAction> done = new HashSet<IAction>();

        public CompositeAction() : base(0)
        {
        }

        public CompositeAction(IEnumerable<IAction> actions) : base(0)
        {
            Actions.AddRange(actions);
        }

        public override bool Update(float dt)
        {
            // A copy is iterated so Actions may change during the loop. With no actions the result
            // is 0 >= 0, so the group is done at once.
            foreach (var action in Actions.ToArray())
            {
                if (!done.Contains(action) && action.Update(dt))
                {
                    done.Add(action);
                }
            }
            return done.Count >= Actions.Count;
        }

        public override void Finish()
        {
            foreach (var action in Actions.ToArray())
            {
                if (done.Add(action))
                {
                    action.Finish();
                }
            }
        }

        public override void Rewind()
        {
            done.Clear();
            foreach (var action in Actions)
            {
                action.Rewind();
            }
        }
    }

    /// <summary>
    /// Runs its actions one after another.
    /// </summary>
    internal class SequenceAction : IAction
    {
        public readonly List<IAction> Actions = new List<IAction>();
        private int current;

        public bool Update(float dt)
        {
            while (current < Actions.Count && Actions[current].Update(dt))
            {
                current++;
                // A child that starts in the same call gets a zero step, so dt is not spent twice;
                // it begins at elapsed 0.
                dt = 0;
            }
            return current >= Actions.Count;
        }

        public void Finish()
        {
            for (; current < Actions.Count; current++)
            {
                Actions[current].Finish();
            }
        }

        public void Rewind()
        {
            current = 0;
            foreach (var action in Actions)
            {
                action.Rewind();
            }
        }
    }
}
