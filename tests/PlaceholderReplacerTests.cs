namespace AdvancedAuditDbSetup.Tests;

/// <summary>
/// The rules by which a script's placeholders are filled in.
/// </summary>
public class PlaceholderReplacerTests
{
    private readonly PlaceholderReplacer _replacer = new(new Logger(new RichTextBox()));

    /// <summary>
    /// Server placeholders come from the server, dates from the clock, NGAuditDB from the database name, and registered ones from their resolvers, each wherever it stands.
    /// </summary>
    [Fact]
    public async Task ReplacePlaceholdersAsync_FillsServerDateDatabaseAndRegisteredPlaceholders()
    {
        var server = "Replacer" + Guid.NewGuid().ToString("N");
        var folder = Path.Combine(Path.GetTempPath(), "SqlServerStandIn", server);
        _replacer.RegisterPlaceholder("BranchCode", (_, _) => Task.FromResult("7"));

        var sql = await _replacer.ReplacePlaceholdersAsync(
            "<<TempDBDataPath>>|<<TempDBLogPath>>|<<SQLDataPath>>|<<SQLLogPath>>|<<SQLInstance>>|<<CurrentDate>>|<<ngauditdb>>|<<BranchCode>>|<<BranchCode>>",
            $"Data Source={server};Initial Catalog=master",
            "AuditDB",
            CancellationToken.None);

        Assert.Equal($"{folder}|{folder}|{folder}|{folder}|{server}|{DateTime.Now:yyyy-MM-dd}|AuditDB|7|7", sql);
    }

    /// <summary>
    /// An unknown placeholder throws.
    /// </summary>
    [Fact]
    public async Task ReplacePlaceholdersAsync_UnknownPlaceholder_Throws()
    {
        var exception = await Assert.ThrowsAsync<InvalidOperationException>(
            () => _replacer.ReplacePlaceholdersAsync("SELECT <<Nope>>", "Data Source=x", "AuditDB", CancellationToken.None));

        Assert.Equal("Unknown placeholder: <<Nope>>", exception.Message);
    }
}
