// Windows Forms under Mono is not safe to use from several test threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdvancedAuditDbSetup.Tests;

/// <summary>
/// Runs the main window's jobs through its controls, as its user does.
/// </summary>
public class MainFormTests
{
    /// <summary>
    /// Gets the folder of SiteConfig.ini and Scripts, as the program finds them.
    /// </summary>
    private static string BaseDirectory => AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>
    /// At start the window lists the site settings, with only the value editable, the database name, the scripts and the registered placeholders.
    /// </summary>
    [Fact]
    public void Start_ListsSiteSettingsAndScripts()
    {
        using var form = ShowMainForm();

        var row = Find<DataGridView>(form, "siteSettingsGrid").Rows.Cast<DataGridViewRow>().Single();
        Assert.Equal("DefaultBranchCode", row.Cells["DisplayName"].Value);
        Assert.Equal("1", row.Cells["DefaultValue"].Value);
        Assert.True(row.Cells["Type"].ReadOnly);
        Assert.False(row.Cells["DefaultValue"].ReadOnly);
        Assert.Equal("AuditDB", Find<TextBox>(form, "databaseTextBox").Text);
        Assert.Equal(@"Setup\CreateAuditDatabase.sql", Find<ComboBox>(form, "scriptComboBox").Items.Cast<ScriptFile>().Single().DisplayName);
        Assert.Contains("SQLDataPath", Find<RichTextBox>(form, "logTextBox").Text);
    }

    /// <summary>
    /// Without SiteConfig.ini the window logs an error and still opens, with no settings.
    /// </summary>
    [Fact]
    public void Start_WithoutSiteConfig_LogsErrorAndOpens()
    {
        var iniPath = Path.Combine(BaseDirectory, "SiteConfig.ini");
        File.Move(iniPath, iniPath + ".away");
        try
        {
            using var form = ShowMainForm();

            Assert.Contains("ERROR: INI file not found", Find<RichTextBox>(form, "logTextBox").Text);
            Assert.Empty(Find<DataGridView>(form, "siteSettingsGrid").Rows);
        }
        finally
        {
            File.Move(iniPath + ".away", iniPath);
        }
    }

    /// <summary>
    /// Execute sends the server each batch of the script, every placeholder replaced, a site setting with its grid value.
    /// </summary>
    [Fact]
    public void Execute_SendsBatchesWithEveryPlaceholderReplaced()
    {
        using var form = ShowMainForm();
        var server = "Execute" + Guid.NewGuid().ToString("N");
        Find<DataGridView>(form, "siteSettingsGrid").Rows[0].Cells["DefaultValue"].Value = "42";

        Find<TextBox>(form, "serverTextBox").Text = server;
        Find<ComboBox>(form, "scriptComboBox").SelectedIndex = 0;
        Find<Button>(form, "executeButton").PerformClick();

        var batches = File.ReadAllText(Path.Combine(Path.GetTempPath(), "SqlServerStandIn", server, "batches.sql"));
        Assert.Equal(4, batches.Split(new[] { Environment.NewLine + "GO" + Environment.NewLine }, StringSplitOptions.None).Length - 1);
        Assert.DoesNotContain("<<", batches);
        Assert.Contains("USE [AuditDB]", batches);
        Assert.Contains("VALUES (42, ", batches);
        Assert.Contains("INFO: Script executed successfully", Find<RichTextBox>(form, "logTextBox").Text);
    }

    /// <summary>
    /// Execute without a server, or on a script with an unknown placeholder, logs an error and sends the server nothing.
    /// </summary>
    [Fact]
    public void Execute_WithoutServerOrWithUnknownPlaceholder_LogsErrorAndRunsNothing()
    {
        var scriptPath = Path.Combine(BaseDirectory, "Scripts", "Unknown.sql");
        File.WriteAllText(scriptPath, "SELECT '<<NoSuchPlaceholder>>'");
        try
        {
            using var form = ShowMainForm();
            var log = Find<RichTextBox>(form, "logTextBox");
            var scripts = Find<ComboBox>(form, "scriptComboBox");
            scripts.SelectedItem = scripts.Items.Cast<ScriptFile>().Single(script => script.FileName == "Unknown.sql");

            Find<Button>(form, "executeButton").PerformClick();
            Assert.Contains("ERROR: Enter the SQL Server name.", log.Text);

            var server = "Unknown" + Guid.NewGuid().ToString("N");
            Find<TextBox>(form, "serverTextBox").Text = server;
            Find<Button>(form, "executeButton").PerformClick();
            Assert.Contains("ERROR: Script execution failed: Unknown placeholder: <<NoSuchPlaceholder>>", log.Text);
            Assert.False(Directory.Exists(Path.Combine(Path.GetTempPath(), "SqlServerStandIn", server)));
        }
        finally
        {
            File.Delete(scriptPath);
        }
    }

    /// <summary>
    /// Clear Log empties the log.
    /// </summary>
    [Fact]
    public void ClearLog_EmptiesTheLog()
    {
        using var form = ShowMainForm();

        Find<Button>(form, "clearLogButton").PerformClick();

        Assert.Empty(Find<RichTextBox>(form, "logTextBox").Text);
    }

    /// <summary>
    /// Creates and shows the main window as Program does.
    /// </summary>
    /// <returns>The shown window.</returns>
    private static MainForm ShowMainForm()
    {
        var form = new MainForm();
        form.Show();
        return form;
    }

    /// <summary>
    /// Finds one of the window's controls by its name.
    /// </summary>
    /// <typeparam name="T">The control's type.</typeparam>
    /// <param name="form">The window.</param>
    /// <param name="name">The control's name.</param>
    /// <returns>The control.</returns>
    private static T Find<T>(Form form, string name)
        where T : Control
    {
        return (T)form.Controls.Find(name, true).Single();
    }
}
