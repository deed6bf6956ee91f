namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    /// <summary>
    /// When the actions of an action list run: before or after the MSI packages are installed.
    /// </summary>
    public enum ActionExecutePoint
    {
        PreMsi,
        PostMsi
    }
}
