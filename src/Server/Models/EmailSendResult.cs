using System;

namespace Talrenia.EmailNote.Angular.Models;

/// <summary>
/// The outcome of sending a note's email
/// </summary>
public class EmailSendResult
{
    /// <summary>
    /// The tests expect false, together with a 400, when the note does not exist.
    /// </summary>
    public bool IsSuccess { get; set; }
    public string? Message { get; set; }
    public string? ErrorDetails { get; set; }
    public DateTime? SentDate { get; set; }
}
