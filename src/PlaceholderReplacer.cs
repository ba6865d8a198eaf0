/*
 * Scans SQL text for <<Name>> tokens, resolves each distinct token through a name-keyed table of
 * async resolvers, substitutes every occurrence and logs each step through the shared Logger. The
 * constructor fills the table with built-in resolvers, and RegisterPlaceholder can add or override
 * entries before ReplacePlaceholdersAsync runs. The database-backed resolvers each open their own
 * SqlConnection from the connection string passed to ReplacePlaceholdersAsync. Tokens with no
 * resolver are replaced with the database name when named NGAuditDB; any other unresolved token
 * makes the whole call throw.
 */
using Microsoft.Data.SqlClient;
using System.Text.RegularExpressions;

namespace AdvancedAuditDbSetup;

/// <summary>
/// Handles placeholder replacement operations for database setup scripts.
/// </summary>
public class PlaceholderReplacer
{
    /// <summary>
    /// Keyed by placeholder name without the angle brackets; each resolver receives the connection
    /// string and cancellation token and returns the text to substitute.
    /// </summary>
    private readonly Dictionary<string, Func<string, CancellationToken, Task<string>>> _placeholderResolvers;
    private readonly Logger _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="PlaceholderReplacer"/> class.
    /// </summary>
    /// <param name="logger">Logger instance for logging operations.</param>
    public PlaceholderReplacer(Logger logger)
    {
        _logger = logger;
        // Lookups ignore case, so <<tempdbdatapath>> and <<TempDBDataPath>> reach the same
        // resolver.
        _placeholderResolvers = new Dictionary<string, Func<string, CancellationToken, Task<string>>>(StringComparer.OrdinalIgnoreCase);
        // Registration happens after the dictionary exists, and any later RegisterPlaceholder call
        // with one of these names replaces the built-in.
        RegisterBuiltInResolvers();
    }

    /// <summary>
    /// Registers a custom placeholder resolver.
    /// </summary>
    /// <param name="placeholder">The placeholder name (without << >>).</param>
    /// <param name="resolver">Function that resolves the placeholder value given a connection string.</param>
    public void RegisterPlaceholder(string placeholder, Func<string, CancellationToken, Task<string>> resolver)
    {
        // Indexer assignment overwrites an existing entry with the same name instead of throwing,
        // so this is also how a built-in resolver is replaced.
        _placeholderResolvers[placeholder] = resolver;
    }

    /// <summary>
    /// Replaces all placeholders in the provided SQL content.
    /// </summary>
    /// <param name="sqlContent">The SQL content containing placeholders.</param>
    /// <param name="connectionString">Database connection string for resolving dynamic placeholders.</param>
    /// <param name="databaseName">The target database name.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The SQL content with placeholders replaced.</returns>
    public async Task<string> ReplacePlaceholdersAsync(
        string sqlContent,
        string connectionString,
        string databaseName,
        CancellationToken cancellationToken = default)
    {
        // Null or empty input is returned unchanged without logging.
        if (string.IsNullOrEmpty(sqlContent))
        {
            return sqlContent;
        }

        var replacedContent = sqlContent;
        var foundPlaceholders = new List<string>();

        // Find all placeholders in the format <<PlaceholderName>>
        var placeholderPattern = @"<<(\w+)>>";
        // Matches come from the original text, so a replacement value that itself contains <<X>>
        // is never scanned. \w+ allows only letters, digits and underscore, so a token such as
        // <<My-Name>> is not matched and stays in the output.
        var matches = Regex.Matches(sqlContent, placeholderPattern);

        foreach (Match match in matches)
        {
            var fullPlaceholder = match.Value;
            var placeholderName = match.Groups[1].Value;
            
            // De-duplication compares the full token text with case, so three copies of
            // <<CurrentDate>> resolve once and one Replace swaps all three, while <<currentdate>>
            // counts as a separate token and is resolved again.
            if (!foundPlaceholders.Contains(fullPlaceholder))
            {
                foundPlaceholders.Add(fullPlaceholder);

                // The resolver table is checked before the NGAuditDB special case, so a registered
                // resolver named NGAuditDB takes priority over databaseName.
                if (_placeholderResolvers.TryGetValue(placeholderName, out var resolver))
                {
                    try
                    {
                        // Resolvers are awaited one at a time in match order; each database-backed
                        // one opens and closes its own connection.
                        var replacementValue = await resolver(connectionString, cancellationToken);
                        replacedContent = replacedContent.Replace(fullPlaceholder, replacementValue);
                        _logger.Log($"  Replaced placeholder {fullPlaceholder} with: {replacementValue}");
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError($"  Failed to resolve placeholder {fullPlaceholder}: {ex.Message}");
                        // Any resolver failure aborts the whole call, so the partly replaced text
                        // is never returned.
                        throw new InvalidOperationException($"Failed to resolve placeholder {fullPlaceholder}", ex);
                    }
                }
                else if (placeholderName.Equals("NGAuditDB", StringComparison.OrdinalIgnoreCase))
                {
                    // Handle the specific NGAuditDB placeholder from config
                    replacedContent = replacedContent.Replace(fullPlaceholder, databaseName);
                    _logger.Log($"  Replaced placeholder {fullPlaceholder} with: {databaseName}");
                }
                else
                {
                    _logger.LogWarning($"  Unknown placeholder found: {fullPlaceholder}");
                    // Throwing here discards work already done for earlier tokens, including their
                    // database queries.
                    throw new InvalidOperationException($"Unknown placeholder: {fullPlaceholder}");
                }
            }
        }

        if (foundPlaceholders.Count > 0)
        {
            // The count is of distinct token texts, not of occurrences replaced.
            _logger.Log($"  Successfully replaced {foundPlaceholders.Count} unique placeholders");
        }

        return replacedContent;
    }

    /// <summary>
    /// Registers the built-in placeholder resolvers.
    /// </summary>
    private void RegisterBuiltInResolvers()
    {
        // Database path placeholders
        RegisterPlaceholder("TempDBDataPath", async (connectionString, cancellationToken) =>
        {
            // using var disposes the connection and command when the lambda returns or throws.
            using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync(cancellationToken);
            
            const string sql = @"
                    SELECT physical_name 
                    FROM sys.master_files 
                    WHERE database_id = DB_ID('tempdb') 
                    AND type = 0  -- Data file
                    AND file_id = 1";
            
            using var command = new SqlCommand(sql, connection);
            // ExecuteScalarAsync yields the first column of the first row, or null when the query
            // returns no row.
            var result = await command.ExecuteScalarAsync(cancellationToken);
            
            if (result != null)
            {
                var physicalPath = result.ToString();
                // Strips the file name, so a path such as D:\Data\tempdb.mdf becomes D:\Data; a
                // bare root has no directory, so the path root is used instead.
                return Path.GetDirectoryName(physicalPath) ?? Path.GetPathRoot(physicalPath) ?? @"C:\";
            }
            
            // No matching row raises here, and ReplacePlaceholdersAsync wraps it in its own
            // InvalidOperationException.
            throw new InvalidOperationException("Could not determine TempDB data path");
        });

        // Same lookup as the data path, but for the tempdb log file (type 1, file_id 2).
        RegisterPlaceholder("TempDBLogPath", async (connectionString, cancellationToken) =>
        {
            using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync(cancellationToken);
            
            const string sql = @"
                    SELECT physical_name 
                    FROM sys.master_files 
                    WHERE database_id = DB_ID('tempdb') 
                    AND type = 1  -- Log file
                    AND file_id = 2";
            
            using var command = new SqlCommand(sql, connection);
            var result = await command.ExecuteScalarAsync(cancellationToken);
            
            if (result != null)
            {
                var physicalPath = result.ToString();
                return Path.GetDirectoryName(physicalPath) ?? Path.GetPathRoot(physicalPath) ?? @"C:\";
            }
            
            throw new InvalidOperationException("Could not determine TempDB log path");
        });

        RegisterPlaceholder("SQLDataPath", async (connectionString, cancellationToken) =>
        {
            using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync(cancellationToken);
            
            // Reads the instance's default data folder from its registry key; if that is NULL,
            // takes the master data file path and cuts it at the last backslash, so
            // C:\X\master.mdf (length 15, backslash found at position 11 of the reversed text)
            // keeps the left 4 characters, C:\X.
            const string sql = @"
                    DECLARE @DefaultDataPath NVARCHAR(512)
                    EXEC master.dbo.xp_instance_regread 
                        N'HKEY_LOCAL_MACHINE',
                        N'Software\Microsoft\MSSQLServer\MSSQLServer',
                        N'DefaultData',
                        @DefaultDataPath OUTPUT
                    
                    IF @DefaultDataPath IS NULL
                    BEGIN
                        -- Fallback: get path from master database
                        SELECT @DefaultDataPath = LEFT(physical_name, LEN(physical_name) - CHARINDEX('\', REVERSE(physical_name)))
                        FROM sys.master_files 
                        WHERE database_id = DB_ID('master') AND type = 0
                    END
                    
                    SELECT @DefaultDataPath";
            
            using var command = new SqlCommand(sql, connection);
            var result = await command.ExecuteScalarAsync(cancellationToken);
            // The fixed folder is used only when the scalar result is null.
            return result?.ToString() ?? @"C:\Program Files\Microsoft SQL Server\MSSQL15.MSSQLSERVER\MSSQL\DATA";
        });

        RegisterPlaceholder("SQLLogPath", async (connectionString, cancellationToken) =>
        {
            using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync(cancellationToken);
            
            // Log-folder counterpart of SQLDataPath: reads DefaultLog and falls back to the folder
            // of master's log file (type 1).
            const string sql = @"
                    DECLARE @DefaultLogPath NVARCHAR(512)
                    EXEC master.dbo.xp_instance_regread 
                        N'HKEY_LOCAL_MACHINE',
                        N'Software\Microsoft\MSSQLServer\MSSQLServer',
                        N'DefaultLog',
                        @DefaultLogPath OUTPUT
                    
                    IF @DefaultLogPath IS NULL
                    BEGIN
                        -- Fallback: get path from master database
                        SELECT @DefaultLogPath = LEFT(physical_name, LEN(physical_name) - CHARINDEX('\', REVERSE(physical_name)))
                        FROM sys.master_files 
                        WHERE database_id = DB_ID('master') AND type = 1
                    END
                    
                    SELECT @DefaultLogPath";
            
            using var command = new SqlCommand(sql, connection);
            var result = await command.ExecuteScalarAsync(cancellationToken);
            return result?.ToString() ?? @"C:\Program Files\Microsoft SQL Server\MSSQL15.MSSQLSERVER\MSSQL\DATA";
        });

        // SQL Server instance name
        RegisterPlaceholder("SQLInstance", async (connectionString, cancellationToken) =>
        {
            using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync(cancellationToken);
            
            // @@SERVERNAME returns the server name, including the instance part for a named
            // instance.
            const string sql = "SELECT @@SERVERNAME";
            
            using var command = new SqlCommand(sql, connection);
            var result = await command.ExecuteScalarAsync(cancellationToken);
            return result?.ToString() ?? "MSSQLSERVER";
        });

        // Date/Time placeholders
        RegisterPlaceholder("CurrentDate", (_, _) => Task.FromResult(DateTime.Now.ToString("yyyy-MM-dd")));
        // Uses local time with no database call; the connection string and token are ignored, and
        // the value is taken when the resolver runs.
        RegisterPlaceholder("CurrentDateTime", (_, _) => Task.FromResult(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
        // Compact digits-only form, year through seconds, with no separators.
        RegisterPlaceholder("CurrentTimestamp", (_, _) => Task.FromResult(DateTime.Now.ToString("yyyyMMddHHmmss")));
    }

    /// <summary>
    /// Gets all registered placeholder names.
    /// </summary>
    /// <returns>Collection of registered placeholder names.</returns>
    public IEnumerable<string> GetRegisteredPlaceholders()
    {
        // Returns a new list, a snapshot of the names that later registrations do not change.
        return new List<string>(_placeholderResolvers.Keys);
    }
}
