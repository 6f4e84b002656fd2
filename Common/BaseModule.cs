namespace Common
{
    /// <summary>
    /// A part of the program that puts its views into the shell's regions.
    /// </summary>
    public abstract class BaseModule
    {
        public void Initialize()
        {
            AddModuleViewsToRegions();
        }

        protected abstract void AddModuleViewsToRegions();
    }
}
