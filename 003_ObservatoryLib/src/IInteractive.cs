namespace ObservatoryLib
{
    public interface IInteractive
    {
        /// <summary>
        /// Called every time the figure is dirty and actions need to be (re)created
        /// </summary>
        InteractionManager Actions { get; }
    }
}
