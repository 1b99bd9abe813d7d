using System;

namespace Talrenia.Common.Models;

/// <summary>
/// Links a note to a record of another table
/// </summary>
/// <typeparam name="TKey">The type of primary key</typeparam>
public interface IEmailNoteLink<TKey> where TKey : struct, IEquatable<TKey>
{
    TKey EmailNoteID { get; set; }
    /// <summary>
    /// TableName and RecordID together identify the linked record. A note may have several links.
    /// </summary>
    string TableName { get; set; }
    TKey RecordID { get; set; }
}
