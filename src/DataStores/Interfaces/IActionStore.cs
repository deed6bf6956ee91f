namespace torneTec.SetupGen.Bootstrapper.DataStores.Interfaces
{
    /// <summary>
    /// The bootstrapper's list of actions.
    /// </summary>
    public interface IActionStore
    {
    }
}
