namespace AdvancedAuditDbSetup;

/// <summary>
/// Represents a configurable setting from the [PlaceholderSites] section
/// </summary>
public class SiteSetting
{
    /// <summary>
    /// Gets or sets the display name shown in DataGridView (without << >> wrapper)
    /// </summary>
    public string DisplayName { get; set; } = "";
    
    /// <summary>
    /// Gets or sets the actual placeholder token to be replaced in scripts (e.g., <<DefaultBranchCode>>)
    /// </summary>
    public string Placeholder { get; set; } = "";
    
    /// <summary>
    /// Gets or sets the default value from [Defaults] section in SiteConfig.ini
    /// </summary>
    public string DefaultValue { get; set; } = "";
    
    /// <summary>
    /// Gets or sets the value type (e.g., "string", "integer", etc.)
    /// </summary>
    public string Type { get; set; } = "";
    
    /// <summary>
    /// Initializes a new instance of the SiteSetting class
    /// </summary>
    public SiteSetting() { }
    
    /// <summary>
    /// Initializes a new instance of the SiteSetting class with specified values
    /// </summary>
    /// <param name="displayName">Display name for DataGridView</param>
    /// <param name="placeholder">Actual placeholder token to replace with actual ID number</param>
    /// <param name="defaultValue">Default value</param>
    /// <param name="type">Value type</param>
    public SiteSetting(string displayName, string placeholder, string defaultValue, string type)
    {
        DisplayName = displayName;
        Placeholder = placeholder;
        DefaultValue = defaultValue;
        Type = type;
    }
}
