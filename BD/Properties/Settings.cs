namespace BD.Properties
{
    /// <summary>
    /// Settings of the data layer. ConexionBD is the connection string of the database that the program opens
    /// (BDDataContext), which the client PCs are given.
    /// </summary>
    public sealed class Settings
    {
        public static Settings Default { get; } = new Settings();

        public string ConexionBD => "Data Source=" + BDDataContext.FicheroBD();
    }
}
