namespace Talrenia.EmailNote.Angular.Extensions;

/// <summary>
/// Configuration options for Email Note services
/// </summary>
public class EmailNoteServiceOptions
{
    /// <summary>
    /// Default page size for paginated queries
    /// </summary>
    public int DefaultPageSize { get; set; } = 20;
    
    /// <summary>
    /// Maximum length of body preview in list view
    /// </summary>
    public int MaxBodyPreviewLength { get; set; } = 200;
    
    /// <summary>
    /// Whether to include attachment counts in list view
    /// </summary>
    public bool IncludeAttachmentCount { get; set; } = true;
    
    /// <summary>
    /// Enable privacy filtering
    /// </summary>
    public bool EnablePrivacyFiltering { get; set; } = false;
}
