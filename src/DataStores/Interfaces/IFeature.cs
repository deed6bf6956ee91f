namespace torneTec.SetupGen.Bootstrapper.DataStores.Interfaces
{
    /// <summary>
    /// A feature of the product that the user can select.
    /// </summary>
    public interface IFeature
    {
    }
}
