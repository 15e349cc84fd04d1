namespace ZaldaDor.Framework
{
    /// <summary>
    /// Game logic without a GameObject of its own; the logic root calls DoUpdate once a frame
    /// for each one added to it.
    /// </summary>
    public abstract class ILogicBase
    {
        public void DoUpdate()
        {
            OnUpdate();
        }

        protected abstract void OnUpdate();
    }
}
