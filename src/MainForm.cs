/*
 * Sets up an audit database by running a chosen SQL script against a SQL Server from a Windows
 * Forms window. At start it reads site settings and the database name from SiteConfig.ini, lists
 * the .sql files under the Scripts folder, and shows the settings in a grid where only the value
 * column can be edited. On Execute it checks the inputs and registers each site setting as a
 * placeholder that resolves to its current grid value. It then fills in every placeholder and
 * splits the text into batches at GO lines. Those batches run in order over one connection, and
 * each step and any error is written to the log box.
 */
using System.ComponentModel;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;

namespace AdvancedAuditDbSetup;

/// <summary>
/// The main window: takes the server, database, script and site settings, and runs the script on the server.
/// </summary>
public class MainForm : Form
{
    /// <summary>
    /// Each control's Name is what Controls.Find matches, so these names must stay unique within
    /// the form.
    /// </summary>
    private readonly TextBox _serverTextBox = new()
    {
        Name = "serverTextBox", Location = new Point(90, 12), Width = 798, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
    };

    private readonly TextBox _databaseTextBox = new()
    {
        Name = "databaseTextBox", Location = new Point(90, 42), Width = 798, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
    };

    private readonly ComboBox _scriptComboBox = new()
    {
        Name = "scriptComboBox", Location = new Point(90, 72), Width = 798, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
        DropDownStyle = ComboBoxStyle.DropDownList
    };

    private readonly DataGridView _siteSettingsGrid = new()
    {
        Name = "siteSettingsGrid", Location = new Point(12, 105), Size = new Size(876, 150), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
        AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
    };

    private readonly Button _executeButton = new() { Name = "executeButton", Text = "Execute", Location = new Point(12, 265), Size = new Size(100, 28) };
    private readonly Button _clearLogButton = new() { Name = "clearLogButton", Text = "Clear Log", Location = new Point(118, 265), Size = new Size(100, 28) };
    private readonly Button _saveLogButton = new() { Name = "saveLogButton", Text = "Save Log", Location = new Point(224, 265), Size = new Size(100, 28) };

    private readonly RichTextBox _logTextBox = new()
    {
        Name = "logTextBox", Location = new Point(12, 300), Size = new Size(876, 328), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
        ReadOnly = true, BackColor = Color.FromArgb(30, 30, 30), ForeColor = Color.White, Font = new Font(FontFamily.GenericMonospace, 9F)
    };

    /// <summary>
    /// The grid binds to this list, so edits to a DefaultValue cell write back into these
    /// SiteSetting objects, which ExecuteScriptAsync reads when it runs.
    /// </summary>
    private readonly BindingList<SiteSetting> _siteSettings = new();
    private readonly Logger _logger;
    private readonly PlaceholderReplacer _placeholderReplacer;

    /// <summary>
    /// Initializes a new instance of the <see cref="MainForm"/> class, loading the site settings and the scripts.
    /// </summary>
    public MainForm()
    {
        InitializeComponent();
        // The logger and replacer must exist before the two Load calls, since both log as they go.
        _logger = new Logger(_logTextBox);
        _placeholderReplacer = new PlaceholderReplacer(_logger);
        _logger.LogInfo($"Registered placeholders: {string.Join(", ", _placeholderReplacer.GetRegisteredPlaceholders())}");
        LoadSiteSettings();
        LoadScripts();
    }

    /// <summary>
    /// Lays out the window's controls and wires their events.
    /// </summary>
    private void InitializeComponent()
    {
        Text = "Advanced Audit Database Setup";
        ClientSize = new Size(900, 640);
        Controls.AddRange(new Control[]
        {
            new Label { Text = "Server:", Location = new Point(12, 15), AutoSize = true }, _serverTextBox,
            new Label { Text = "Database:", Location = new Point(12, 45), AutoSize = true }, _databaseTextBox,
            new Label { Text = "Script:", Location = new Point(12, 75), AutoSize = true }, _scriptComboBox,
            _siteSettingsGrid, _executeButton, _clearLogButton, _saveLogButton, _logTextBox
        });

        _siteSettingsGrid.ColumnAdded += (_, e) => e.Column.ReadOnly = e.Column.DataPropertyName != nameof(SiteSetting.DefaultValue);
        _siteSettingsGrid.DataSource = _siteSettings;

        _scriptComboBox.SelectedIndexChanged += ScriptComboBox_SelectedIndexChanged;
        _executeButton.Click += ExecuteButton_Click;
        _clearLogButton.Click += (_, _) => _logger.Clear();
        _saveLogButton.Click += SaveLogButton_Click;
    }

    /// <summary>
    /// Reads the [PlaceholderSites] settings, their [Defaults] values and the database name from SiteConfig.ini.
    /// </summary>
    private void LoadSiteSettings()
    {
        // The file is looked for beside the program, not in the current working directory.
        var iniPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SiteConfig.ini");
        try
        {
            var iniData = IniFileReader.ParseIniFile(iniPath);
            _databaseTextBox.Text = IniFileReader.GetValue(iniData, "Defaults", "NGAuditDB");
            if (iniData.TryGetValue("PlaceholderSites", out var sites))
            {
                foreach (var site in sites)
                {
                    // Each key in [PlaceholderSites] becomes a row whose placeholder text is the
                    // key wrapped in << >>, for example BranchCode gives <<BranchCode>>. Its value
                    // comes from the same key in [Defaults], and its [PlaceholderSites] value is
                    // stored as the fourth argument.
                    _siteSettings.Add(new SiteSetting(site.Key, $"<<{site.Key}>>", IniFileReader.GetValue(iniData, "Defaults", site.Key), site.Value));
                }
            }

            _logger.Log($"Loaded {_siteSettings.Count} site settings from {iniPath}");
        }
        catch (FileNotFoundException ex)
        {
            _logger.LogError(ex.Message);
        }
    }

    /// <summary>
    /// Lists every *.sql file under the Scripts folder beside the program in the script combo box.
    /// </summary>
    private void LoadScripts()
    {
        var scriptsFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts");
        if (!Directory.Exists(scriptsFolder))
        {
            _logger.LogWarning($"Scripts folder not found: {scriptsFolder}");
            return;
        }

        // The search includes subfolders, and the results are sorted by full path so the list
        // order does not depend on the file system.
        foreach (var path in Directory.GetFiles(scriptsFolder, "*.sql", SearchOption.AllDirectories).OrderBy(path => path))
        {
            _scriptComboBox.Items.Add(new ScriptFile(path));
        }

        _logger.Log($"Found {_scriptComboBox.Items.Count} scripts in {scriptsFolder}");
    }

    /// <summary>
    /// Logs the details of the chosen script.
    /// </summary>
    /// <param name="sender">Event source.</param>
    /// <param name="e">Event arguments.</param>
    private void ScriptComboBox_SelectedIndexChanged(object? sender, EventArgs e)
    {
        // SelectedItem is null when nothing is chosen, and the pattern then skips logging.
        if (_scriptComboBox.SelectedItem is ScriptFile script)
        {
            _logger.Log($"Selected script: {script.GetFileInfo()}");
        }
    }

    /// <summary>
    /// Checks the inputs, then runs the chosen script, logging any failure.
    /// </summary>
    /// <param name="sender">Event source.</param>
    /// <param name="e">Event arguments.</param>
    private async void ExecuteButton_Click(object? sender, EventArgs e)
    {
        var server = _serverTextBox.Text.Trim();
        var database = _databaseTextBox.Text.Trim();
        if (server.Length == 0)
        {
            _logger.LogError("Enter the SQL Server name.");
            return;
        }

        if (database.Length == 0)
        {
            _logger.LogError("Enter the database name.");
            return;
        }

        if (_scriptComboBox.SelectedItem is not ScriptFile script)
        {
            _logger.LogError("Choose a script to execute.");
            return;
        }

        // Disabling the button stops a second run from starting while this one awaits, and the
        // finally block re-enables it even after a failure.
        _executeButton.Enabled = false;
        try
        {
            await ExecuteScriptAsync(server, database, script, CancellationToken.None);
        }
        catch (Exception ex)
        {
            _logger.LogError($"Script execution failed: {ex.Message}");
        }
        finally
        {
            _executeButton.Enabled = true;
        }
    }

    /// <summary>
    /// Replaces the script's placeholders and runs its batches, split at GO lines, on the server.
    /// </summary>
    /// <param name="server">The SQL Server name.</param>
    /// <param name="database">The target database name, the value of &lt;&lt;NGAuditDB&gt;&gt;.</param>
    /// <param name="script">The script to run.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A task that completes when every batch has run.</returns>
    private async Task ExecuteScriptAsync(string server, string database, ScriptFile script, CancellationToken cancellationToken)
    {
        foreach (var setting in _siteSettings)
        {
            // Each resolver reads setting.DefaultValue when the script is filled in, not when it
            // is registered, so the latest grid edit is used.
            _placeholderReplacer.RegisterPlaceholder(setting.DisplayName, (_, _) => Task.FromResult(setting.DefaultValue));
        }

        _logger.LogInfo($"Executing {script.DisplayName} on {server}");
        // The connection opens on master rather than the target database, because the script
        // itself chooses the database.
        var connectionString = $"Data Source={server};Initial Catalog=master;Integrated Security=True;TrustServerCertificate=True";
        // Placeholders are filled in before any connection opens, so an unknown placeholder throws
        // here and no batch reaches the server. The connection string is passed so server-side
        // values can be queried.
        var sql = await _placeholderReplacer.ReplacePlaceholdersAsync(File.ReadAllText(script.FullPath), connectionString, database, cancellationToken);
        // Multiline makes ^ and $ match at each line, so GO must stand alone on its line in any
        // case. For example, "CREATE DATABASE X\r\nGO\r\nUSE X\r\ngo\r\n" gives two batches, and
        // the empty text after the last go is dropped.
        var batches = Regex.Split(sql, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase)
            .Select(batch => batch.Trim())
            .Where(batch => batch.Length > 0)
            .ToList();

        // All batches share one connection and run in order without a transaction. If one batch
        // throws, the later batches never run, and the earlier ones have already been applied.
        using var connection = new SqlConnection(connectionString);
        await connection.OpenAsync(cancellationToken);
        for (var i = 0; i < batches.Count; i++)
        {
            _logger.Log($"Executing batch {i + 1} of {batches.Count}");
            using var command = new SqlCommand(batches[i], connection);
            await command.ExecuteNonQueryAsync(cancellationToken);
        }

        _logger.LogInfo($"Script executed successfully ({batches.Count} batches)");
    }

    /// <summary>
    /// Asks for a file and writes the log to it.
    /// </summary>
    /// <param name="sender">Event source.</param>
    /// <param name="e">Event arguments.</param>
    private void SaveLogButton_Click(object? sender, EventArgs e)
    {
        // The suggested file name carries the local time, such as
        // AuditDbSetup_20240131_093005.log.
        using var dialog = new SaveFileDialog { Filter = "Log files (*.log)|*.log|All files (*.*)|*.*", FileName = $"AuditDbSetup_{DateTime.Now:yyyyMMdd_HHmmss}.log" };
        // Cancelling the dialog returns without writing or logging anything.
        if (dialog.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        try
        {
            File.WriteAllText(dialog.FileName, _logger.GetLogContent());
            _logger.LogInfo($"Log saved to {dialog.FileName}");
        }
        catch (Exception ex)
        {
            _logger.LogError($"Could not save the log: {ex.Message}");
        }
    }
}
