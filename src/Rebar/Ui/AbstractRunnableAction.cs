/*
 * Base for timed actions that call Run when they complete. Update calls Run the first time
 * base.Update returns true, and the done flag stops later updates from calling it again. Finish
 * calls Run after base.Finish.
 */
namespace Rebar.Ui
{
    public abstract class AbstractRunnableAction : DurationAction
    {
        public AbstractRunnableAction(float duration = 0) : base(duration)
        {
        }

        bool done;

        public override void Finish()
        {
            base.Finish();
            Run();
        }

        public override bool Update(float dt)
        {
            if (base.Update(dt))
            {
                if (!done)
                {
                    done = true;
                    Run();
                }
                return true;
            }
            return false;
        }

        public override void Rewind()
        {
            base.Rewind();
            // Clearing done lets a rewound action call Run again when it next completes.
            done = false;
        }

        protected abstract void Run();
    }
}
