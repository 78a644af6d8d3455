namespace CarePlanApp
{
  internal static class ApplicationConfiguration
  {
    /// <summary>
    /// Initialize WinForms application configuration.
    /// </summary>
    public static void Initialize()
    {
      Application.EnableVisualStyles();
      // Must run before the first window is created, or WinForms throws.
      Application.SetCompatibleTextRenderingDefault(false);
      // Application.SetHighDpiMode(HighDpiMode.SystemAware); (net48 にはない)
    }
  }
}
