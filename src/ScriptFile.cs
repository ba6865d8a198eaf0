namespace AdvancedAuditDbSetup;

/// <summary>
/// Represents a script file with enhanced display formatting
/// </summary>
public class ScriptFile
{
    /// <summary>
    /// Gets the full path to the script file
    /// </summary>
    public string FullPath { get; }
    
    /// <summary>
    /// Gets the file name without path
    /// </summary>
    public string FileName { get; }
    
    /// <summary>
    /// Gets the display name to show in the combo box (directory\filename)
    /// </summary>
    public string DisplayName { get; }
    
    /// <summary>
    /// Gets the file size in bytes
    /// </summary>
    public long SizeBytes { get; }
    
    /// <summary>
    /// Gets the last modified time
    /// </summary>
    public DateTime LastModified { get; }

    /// <summary>
    /// Initializes a new instance of ScriptFile
    /// </summary>
    /// <param name="fullPath">Full path to the file</param>
    public ScriptFile(string fullPath)
    {
        if (string.IsNullOrWhiteSpace(fullPath))
            throw new ArgumentException("File path cannot be null or empty", nameof(fullPath));
        
        if (!File.Exists(fullPath))
            throw new FileNotFoundException($"Script file not found: {fullPath}");

        FullPath = Path.GetFullPath(fullPath);
        FileName = Path.GetFileName(fullPath);
        
        var fileInfo = new FileInfo(fullPath);
        SizeBytes = fileInfo.Length;
        LastModified = fileInfo.LastWriteTime;

        // Create display name as directory\filename
        var directoryPath = Path.GetDirectoryName(fullPath);
        if (!string.IsNullOrEmpty(directoryPath))
        {
            var dirName = Path.GetFileName(directoryPath);
            if (dirName != null && !string.Equals(dirName, ".", StringComparison.OrdinalIgnoreCase))
            {
                DisplayName = $"{dirName}\\{FileName}";
            }
            else
            {
                // If no useful directory name, just use the filename
                DisplayName = FileName;
            }
        }
        else
        {
            DisplayName = FileName;
        }
    }

    /// <summary>
    /// Returns the display name for combo box display
    /// </summary>
    /// <returns>Display name</returns>
    public override string ToString()
    {
        return DisplayName;
    }

    /// <summary>
    /// Gets file size in human-readable format
    /// </summary>
    /// <returns>Formatted file size</returns>
    public string GetFileSizeString()
    {
        if (SizeBytes < 1024)
            return $"{SizeBytes} B";
        
        var exponent = (int)(Math.Log(SizeBytes) / Math.Log(1024));
        var unitPrefix = "KMGTPE"[exponent - 1];
        return $"{SizeBytes / Math.Pow(1024, exponent):F1} {unitPrefix}B";
    }

    /// <summary>
    /// Gets detailed file information
    /// </summary>
    /// <returns>Detailed file info string</returns>
    public string GetFileInfo()
    {
        return $"{DisplayName} ({GetFileSizeString()}, modified {LastModified:yyyy-MM-dd HH:mm:ss})";
    }
}
