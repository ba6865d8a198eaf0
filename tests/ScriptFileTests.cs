namespace AdvancedAuditDbSetup.Tests;

/// <summary>
/// How a script is shown in the script list.
/// </summary>
public class ScriptFileTests
{
    /// <summary>
    /// A script shows as folder\name, with its size in bytes or in kilobytes.
    /// </summary>
    [Fact]
    public void ScriptFile_ShowsFolderAndNameAndReadableSize()
    {
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Setup")).FullName;
        var small = Path.Combine(folder, "Small.sql");
        var large = Path.Combine(folder, "Large.sql");
        File.WriteAllText(small, new string('x', 500));
        File.WriteAllText(large, new string('x', 1536));

        Assert.Equal(@"Setup\Small.sql", new ScriptFile(small).ToString());
        Assert.Equal("500 B", new ScriptFile(small).GetFileSizeString());
        Assert.Equal($"{1.5:F1} KB", new ScriptFile(large).GetFileSizeString());
        Directory.Delete(Path.GetDirectoryName(folder)!, true);
    }
}
