using System.ComponentModel.DataAnnotations;
using Talrenia.Common.Models;

namespace EmailNoteExample;

/// <summary>
/// An email or a plain note
/// </summary>
public class Note : IEmailNote<int>
{
    /// <summary>
    /// The name fits neither Id nor NoteId, so EF Core needs [Key] to find the primary key.
    /// </summary>
    [Key]
    public int IDEmailNote { get; set; }
    public string? Subject { get; set; }
    public string? Body { get; set; }
    public string? HtmlBody { get; set; }
    public DateTime? SentDate { get; set; }
    public string? FromAddress { get; set; }
    public string? ToAddress { get; set; }
    public string? ReplyTo { get; set; }
    public bool IsNote { get; set; }
}

/// <summary>
/// Links a note to a record of another table
/// </summary>
public class NoteLink : IEmailNoteLink<int>
{
    /// <summary>
    /// Named Id, so EF Core takes it as the key by convention without [Key].
    /// </summary>
    public int Id { get; set; }
    public int EmailNoteID { get; set; }
    public string TableName { get; set; } = string.Empty;
    public int RecordID { get; set; }
}

/// <summary>
/// A note's email waiting to be sent
/// </summary>
public class QueuedEmail : IEmailQueue<int>
{
    /// <summary>
    /// Like IDEmailNote, this name is not a conventional key name and needs [Key].
    /// </summary>
    [Key]
    public int IDEmailQueue { get; set; }
    public int EmailNoteID { get; set; }
    public string Status { get; set; } = string.Empty;
    public int Attempts { get; set; }
    public string ReplyTo { get; set; } = string.Empty;
}
