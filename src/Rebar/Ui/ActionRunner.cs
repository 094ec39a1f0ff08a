/*
 * Keeps a queue of actions and advances it from Unity's per-frame Update. Without RunInParallel it
 * runs them in order and removes each one that finishes. With RunInParallel it runs every action
 * before the first break point at once. AddAction can fold a new action into the last one, and the
 * runner can destroy itself once the queue is empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rebar.Ui
{
    /// <summary>
    /// Advances its actions every frame, one after another or, with RunInParallel, all together up to
    /// the next break point.
    /// </summary>
    public class ActionRunner : MonoBehaviour
    {
        /// <summary>
        /// When set, the runner removes itself once it has nothing left to run.
        /// </summary>
        public bool DisposeOnFinish;
        public bool RunInParallel;
        public bool Destroyed { get; private set; }

        private readonly List<IAction> actions = new List<IAction>();
        /// <summary>
        /// Every break point is this one shared instance, found with IndexOf and compared with !=;
        /// it is never updated, only removed.
        /// </summary>
        private static readonly IAction BreakPoint = new RunnableAction(null);

        public void AddAction(IAction action, bool compositeWithLastAction = false)
        {
            if (compositeWithLastAction && actions.Count > 0 && actions[actions.Count - 1] != BreakPoint)
            {
                var last = actions[actions.Count - 1];
                // A CompositeAction already at the end is extended in place; any other action is
                // wrapped so that the two run together.
                var composite = last as CompositeAction ?? new CompositeAction(new[] { last });
                composite.Actions.Add(action);
                actions[actions.Count - 1] = composite;
            }
            else
            {
                actions.Add(action);
            }
        }

        public void AddWait(float duration)
        {
            AddAction(new RunnableAction(null, duration));
        }

        /// <summary>
        /// Actions added after a break point start only when those before it are done.
        /// </summary>
        public void AddBreakPoint()
        {
            actions.Add(BreakPoint);
        }

        public void RemoveAllActions()
        {
            actions.Clear();
        }

        void Update()
        {
            float dt = Time.deltaTime;
            if (RunInParallel)
            {
                int end = actions.IndexOf(BreakPoint);
                var running = actions.GetRange(0, end < 0 ? actions.Count : end);
                foreach (var action in running)
                {
                    if (action.Update(dt))
                    {
                        actions.Remove(action);
                    }
                }
                // running is the list taken before the updates, so a break point at the front is
                // dropped only on a frame that began with nothing before it; the next segment then
                // starts one frame after the last action ended.
                if (running.Count == 0 && end == 0)
                {
                    actions.RemoveAt(0);
                }
            }
            else
            {
                while (actions.Count > 0)
                {
                    var action = actions[0];
                    // In sequence a break point at the front is simply dropped, so it separates
                    // nothing here.
                    if (action != BreakPoint && !action.Update(dt))
                    {
                        break;
                    }
                    actions.Remove(action);
                    // Later actions start in this same frame but get none of its time; a
                    // DurationAction of length 0 still finishes at once, since 0 >= 0.
                    dt = 0;
                }
            }

            // Destroyed makes this self-removal happen once.
            if (DisposeOnFinish && actions.Count == 0 && !Destroyed)
            {
                Destroyed = true;
                Destroy(this);
            }
        }
    }
}
