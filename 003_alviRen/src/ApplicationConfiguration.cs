namespace alviRen
{
    /// <summary>
    /// net48 has no generated ApplicationConfiguration (it comes with .NET 6+): the same start settings.
    /// </summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
