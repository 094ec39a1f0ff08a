namespace Rebar.Ui
{
    /// <summary>
    /// A step of animation or work that an ActionRunner advances every frame.
    /// </summary>
    public interface IAction
    {
        /// <summary>
        /// Advances the action by dt seconds and returns true once it is done.
        /// </summary>
        bool Update(float dt);

        /// <summary>
        /// Jumps to the end state at once.
        /// </summary>
        void Finish();

        /// <summary>
        /// Puts the action back to its start so it can run again.
        /// </summary>
        void Rewind();
    }
}
