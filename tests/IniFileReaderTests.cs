namespace AdvancedAuditDbSetup.Tests;

/// <summary>
/// The rules by which SiteConfig.ini is read.
/// </summary>
public class IniFileReaderTests
{
    /// <summary>
    /// Sections and keys are read case-insensitively, values trimmed and unquoted; comments and keys outside a section are skipped.
    /// </summary>
    [Fact]
    public void ParseIniFile_ReadsSectionsAndSkipsCommentsAndKeysOutsideSections()
    {
        var path = Path.GetTempFileName();
        File.WriteAllLines(path, new[]
        {
            "Orphan=1",
            "; a comment",
            "# another=2",
            "[PlaceholderSites]",
            "  BranchCode = integer  ",
            "[Defaults]",
            "Name=\"Main Branch\"",
        });

        var iniData = IniFileReader.ParseIniFile(path);

        Assert.Equal(new[] { "PlaceholderSites", "Defaults" }, iniData.Keys);
        Assert.Equal("integer", IniFileReader.GetValue(iniData, "placeholdersites", "BRANCHCODE"));
        Assert.Equal("Main Branch", IniFileReader.GetValue(iniData, "Defaults", "Name"));
        Assert.Equal("none", IniFileReader.GetValue(iniData, "Defaults", "BranchCode", "none"));
        File.Delete(path);
    }

    /// <summary>
    /// A missing file throws, which the main window logs at start.
    /// </summary>
    [Fact]
    public void ParseIniFile_MissingFile_Throws()
    {
        Assert.Throws<FileNotFoundException>(() => IniFileReader.ParseIniFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini")));
    }
}
