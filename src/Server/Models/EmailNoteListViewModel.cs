using System;

namespace Talrenia.EmailNote.Angular.Models;

/// <summary>
/// A note as shown in a record's list of notes
/// </summary>
/// <typeparam name="TKey">The type of primary key</typeparam>
public class EmailNoteListViewModel<TKey> where TKey : struct, IEquatable<TKey>
{
    public TKey IDEmailNote { get; set; }
    public string Subject { get; set; } = string.Empty;
    /// <summary>
    /// Plain-text preview of the body
    /// </summary>
    public string Body { get; set; } = string.Empty;
    public DateTime DateSent { get; set; }
    public string FromEmail { get; set; } = string.Empty;
    public string ToEmail { get; set; } = string.Empty;
    /// <summary>
    /// Note, Sent or Draft
    /// </summary>
    public string Status { get; set; } = string.Empty;
    public int AttachmentCount { get; set; }
    /// <summary>
    /// TKey is a struct, so TKey? is Nullable&lt;TKey&gt;, and null means no template.
    /// </summary>
    public TKey? EmailTemplateId { get; set; }
    public string? EmailTemplateName { get; set; }
}
