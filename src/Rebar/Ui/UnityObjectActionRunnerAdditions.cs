/*
 * Extension methods that give a GameObject or Component a usable ActionRunner and forward queueing
 * calls to it. GetActionRunner reuses a runner not marked Destroyed, or adds a new one with
 * DisposeOnFinish set. Every AddAction, AddWait and AddBreakPoint overload goes through
 * GetActionRunner, so the first call on an object without a runner creates one.
 */
using UnityEngine;

namespace Rebar.Ui
{
    public static class UnityObjectActionRunnerAdditions
    {
        public static ActionRunner GetActionRunner(this GameObject obj)
        {
            var found = obj.GetComponents<ActionRunner>();
            ActionRunner runner = null;
            // Filter out destroyed objects.
            foreach (var comp in found)
            {
                // If several live runners exist, the last one returned by GetComponents is used,
                // because each later match overwrites runner.
                if (!comp.Destroyed)
                {
                    runner = comp;
                }
            }
            if (runner == null)
            {
                // Then add runner.
                runner = obj.AddComponent<ActionRunner>();
                // Only a runner created here gets DisposeOnFinish; a runner already on the object
                // keeps its own setting.
                runner.DisposeOnFinish = true;
            }
            return runner;
        }

        public static ActionRunner GetActionRunner(this Component obj)
        {
            var found = obj.GetComponents<ActionRunner>();
            ActionRunner runner = null;
            // Filter out destroyed objects.
            foreach (var comp in found)
            {
                if (!comp.Destroyed)
                {
                    runner = comp;
                }
            }
            if (runner == null)
            {
                // Then add runner.
                runner = obj.gameObject.AddComponent<ActionRunner>();
                runner.DisposeOnFinish = true;
            }
            return runner;
        }

        public static void AddAction(this GameObject obj, IAction action, bool compositeWithLastAction = false)
        {
            obj.GetActionRunner().AddAction(action, compositeWithLastAction);
        }

        public static void AddAction(this Component obj, IAction action, bool compositeWithLastAction = false)
        {
            obj.GetActionRunner().AddAction(action, compositeWithLastAction);
        }

        /// <summary>
        /// Wraps the DoAction delegate in a RunnableAction and queues it, leaving
        /// compositeWithLastAction at its false default.
        /// </summary>
        public static void AddAction(this GameObject obj, RunnableAction.DoAction action)
        {
            obj.AddAction(new RunnableAction(action));
        }

        public static void AddAction(this Component obj, RunnableAction.DoAction action)
        {
            obj.AddAction(new RunnableAction(action));
        }
        
        public static void AddWait(this GameObject obj, float duration)
        {
            obj.GetActionRunner().AddWait(duration);
        }

        public static void AddWait(this Component obj, float duration)
        {
            obj.GetActionRunner().AddWait(duration);
        }
        
        public static void AddBreakPoint(this GameObject obj)
        {
            obj.GetActionRunner().AddBreakPoint();
        }

        public static void AddBreakPoint(this Component obj)
        {
            obj.GetActionRunner().AddBreakPoint();
        }
    }
}
