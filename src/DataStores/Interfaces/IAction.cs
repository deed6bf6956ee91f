namespace torneTec.SetupGen.Bootstrapper.DataStores.Interfaces
{
    /// <summary>
    /// An action of the bootstrapper's action list.
    /// </summary>
    public interface IAction
    {
    }
}
