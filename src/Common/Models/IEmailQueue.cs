using System;

namespace Talrenia.Common.Models;

/// <summary>
/// A note's email waiting to be sent
/// </summary>
/// <typeparam name="TKey">The type of primary key</typeparam>
public interface IEmailQueue<TKey> where TKey : struct, IEquatable<TKey>
{
    /// <summary>
    /// There is no setter here, so the store assigns the key on insert. The tests rely on keys
    /// rising 1, 2, 3.
    /// </summary>
    TKey IDEmailQueue { get; }
    TKey EmailNoteID { get; set; }
    /// <summary>
    /// Pending until the email is processed
    /// </summary>
    string Status { get; set; }
    int Attempts { get; set; }
    string ReplyTo { get; set; }
}
