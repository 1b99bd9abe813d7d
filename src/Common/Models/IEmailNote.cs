using System;

namespace Talrenia.Common.Models;

/// <summary>
/// An email or a plain note
/// </summary>
/// <typeparam name="TKey">The type of primary key</typeparam>
public interface IEmailNote<TKey> where TKey : struct, IEquatable<TKey>
{
    /// <summary>
    /// The key is the only member settable through this interface. The other fields are written
    /// through the concrete type.
    /// </summary>
    TKey IDEmailNote { get; set; }
    string? Subject { get; }
    string? Body { get; }
    string? HtmlBody { get; }
    DateTime? SentDate { get; }
    string? FromAddress { get; }
    string? ToAddress { get; }
    string? ReplyTo { get; }
    /// <summary>
    /// True for a plain note, false for an email
    /// </summary>
    bool IsNote { get; }
}
