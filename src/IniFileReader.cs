namespace AdvancedAuditDbSetup;

/// <summary>
/// Provides functionality for reading and parsing INI configuration files.
/// </summary>
public class IniFileReader
{
    /// <summary>
    /// Parses an INI file and returns its contents as a dictionary.
    /// </summary>
    /// <param name="filePath">The path to the INI file to parse.</param>
    /// <returns>A dictionary where keys are section names and values are dictionaries of key-value pairs.</returns>
    /// <exception cref="FileNotFoundException">Thrown when the specified file does not exist.</exception>
    public static Dictionary<string, Dictionary<string, string>> ParseIniFile(string filePath)
    {
        var result = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException($"INI file not found: {filePath}");
        }

        var content = File.ReadAllLines(filePath, System.Text.Encoding.UTF8);
        var currentSection = "";

        foreach (var line in content)
        {
            var trimmedLine = line.Trim();
            
            // Skip empty lines and comments
            if (string.IsNullOrEmpty(trimmedLine) || trimmedLine.StartsWith(';') || trimmedLine.StartsWith('#'))
            {
                continue;
            }

            // Check for section header
            if (trimmedLine.StartsWith('[') && trimmedLine.EndsWith(']'))
            {
                currentSection = trimmedLine[1..^1];
                if (!result.ContainsKey(currentSection))
                {
                    result[currentSection] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                }
                continue;
            }

            // Parse key-value pairs
            var equalIndex = trimmedLine.IndexOf('=');
            if (equalIndex > 0 && !string.IsNullOrEmpty(currentSection))
            {
                var key = trimmedLine[..equalIndex].Trim();
                var value = trimmedLine[(equalIndex + 1)..].Trim();
                
                // Remove quotes if present
                if (value.StartsWith('"') && value.EndsWith('"'))
                {
                    value = value[1..^1];
                }
                
                result[currentSection][key] = value;
            }
        }

        return result;
    }

    /// <summary>
    /// Gets a value from the parsed INI data.
    /// </summary>
    /// <param name="iniData">The parsed INI data.</param>
    /// <param name="section">The section name.</param>
    /// <param name="key">The key name.</param>
    /// <param name="defaultValue">The default value to return if the key doesn't exist.</param>
    /// <returns>The value if found; otherwise, the default value.</returns>
    public static string GetValue(
        Dictionary<string, Dictionary<string, string>> iniData,
        string section,
        string key,
        string defaultValue = "")
    {
        if (iniData.TryGetValue(section, out var sectionData) &&
            sectionData.TryGetValue(key, out var value))
        {
            return value;
        }
        
        return defaultValue;
    }
}
