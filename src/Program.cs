namespace AdvancedAuditDbSetup;

static class Program
{
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main()
    {
        // Add assembly resolving handler to ensure Microsoft.Data.SqlClient.dll is found
        AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;

        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new MainForm());
    }

    /// <summary>
    /// Custom assembly resolver to locate missing assemblies in the application directory
    /// </summary>
    /// <param name="sender">Event source</param>
    /// <param name="args">Event arguments containing the assembly name</param>
    /// <returns>The loaded assembly if found, otherwise null</returns>
    private static System.Reflection.Assembly? OnAssemblyResolve(object? sender, ResolveEventArgs args)
    {
        if (args.Name.StartsWith("Microsoft.Data.SqlClient,"))
        {
            string assemblyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Microsoft.Data.SqlClient.dll");
            if (File.Exists(assemblyPath))
            {
                return System.Reflection.Assembly.LoadFrom(assemblyPath);
            }
        }
        return null;
    }
}
