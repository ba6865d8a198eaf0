// A stand-in for SQL Server and its client, Microsoft.Data.SqlClient. No SQL Server runs on these
// machines, and the real package's .NET Framework build needs Windows' native SNI library, which
// Mono cannot load. Its server is a folder, SqlServerStandIn/<Data Source> in the temp folder:
// batches run against it are appended to batches.sql there, and it answers the catalog queries
// that PlaceholderReplacer sends from that folder and the connection string.
using System.Data.Common;

namespace Microsoft.Data.SqlClient;

/// <summary>
/// A connection to the stand-in server named by the connection string's Data Source.
/// </summary>
public class SqlConnection : IDisposable
{
    private readonly DbConnectionStringBuilder _connectionStringBuilder;

    /// <summary>
    /// Initializes a new instance of the <see cref="SqlConnection"/> class.
    /// </summary>
    /// <param name="connectionString">The connection string that names the server.</param>
    public SqlConnection(string connectionString)
    {
        _connectionStringBuilder = new DbConnectionStringBuilder { ConnectionString = connectionString };
    }

    /// <summary>
    /// Gets the server name given by Data Source (or Server) in the connection string.
    /// </summary>
    internal string DataSource =>
        _connectionStringBuilder.TryGetValue("Data Source", out var dataSource) ||
        _connectionStringBuilder.TryGetValue("Server", out dataSource)
            ? dataSource?.ToString() ?? ""
            : "";

    /// <summary>
    /// Gets the server's folder, once the connection is open.
    /// </summary>
    internal string ServerFolder { get; private set; } = "";

    /// <summary>
    /// Opens the connection, creating the server's folder.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A task that completes when the connection is open.</returns>
    /// <exception cref="InvalidOperationException">Thrown when the connection string names no server.</exception>
    public Task OpenAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (string.IsNullOrWhiteSpace(DataSource))
        {
            throw new InvalidOperationException("A network-related error occurred: the connection string names no server.");
        }

        ServerFolder = Path.Combine(Path.GetTempPath(), "SqlServerStandIn", DataSource);
        Directory.CreateDirectory(ServerFolder);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Closes the connection.
    /// </summary>
    public void Dispose()
    {
        ServerFolder = "";
    }
}

/// <summary>
/// A T-SQL command sent to the stand-in server.
/// </summary>
public class SqlCommand : IDisposable
{
    private readonly string _commandText;
    private readonly SqlConnection _connection;

    /// <summary>
    /// Initializes a new instance of the <see cref="SqlCommand"/> class.
    /// </summary>
    /// <param name="commandText">The T-SQL text of the command.</param>
    /// <param name="connection">The open connection to run it on.</param>
    public SqlCommand(string commandText, SqlConnection connection)
    {
        _commandText = commandText;
        _connection = connection;
    }

    /// <summary>
    /// Runs the batch: the server appends it, then a line GO, to batches.sql in its folder.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>-1, as for a batch that reports no row count.</returns>
    public Task<int> ExecuteNonQueryAsync(CancellationToken cancellationToken)
    {
        var folder = GetServerFolder(cancellationToken);
        File.AppendAllText(Path.Combine(folder, "batches.sql"), _commandText + Environment.NewLine + "GO" + Environment.NewLine);
        return Task.FromResult(-1);
    }

    /// <summary>
    /// Answers the catalog queries for the default and tempdb file paths and the server's name.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The first value of the result, or null for any other query.</returns>
    public Task<object?> ExecuteScalarAsync(CancellationToken cancellationToken)
    {
        var folder = GetServerFolder(cancellationToken);
        object? result = null;
        if (_commandText.Contains("DefaultData") || _commandText.Contains("DefaultLog"))
        {
            result = folder;
        }
        else if (_commandText.Contains("@@SERVERNAME"))
        {
            result = _connection.DataSource;
        }
        else if (_commandText.Contains("sys.master_files") && _commandText.Contains("DB_ID('tempdb')"))
        {
            if (_commandText.Contains("type = 0"))
            {
                result = Path.Combine(folder, "tempdb.mdf");
            }
            else if (_commandText.Contains("type = 1"))
            {
                result = Path.Combine(folder, "templog.ldf");
            }
        }

        return Task.FromResult(result);
    }

    /// <summary>
    /// Releases the command.
    /// </summary>
    public void Dispose()
    {
    }

    /// <summary>
    /// Gets the folder of the server that the command's connection is open on.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The server's folder.</returns>
    /// <exception cref="InvalidOperationException">Thrown when the connection is not open.</exception>
    private string GetServerFolder(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (string.IsNullOrEmpty(_connection.ServerFolder))
        {
            throw new InvalidOperationException("The command requires an open and available connection.");
        }

        return _connection.ServerFolder;
    }
}
