using System;
using System.Threading;
using System.Threading.Tasks;
using Talrenia.Common.Models;

namespace Talrenia.EmailNote.Data;

/// <summary>
/// The tables of email notes, implemented by the caller's database context
/// </summary>
/// <typeparam name="TKey">The type of primary key</typeparam>
public interface IEmailNoteDbContext<TKey> where TKey : struct, IEquatable<TKey>
{
    IEntitySet<IEmailNote<TKey>> EmailNote { get; }
    IEntitySet<IEmailNoteLink<TKey>> EmailNoteLink { get; }
    IEntitySet<IEmailQueue<TKey>> EmailQueue { get; }

    /// <summary>
    /// Adds and removes made through the sets reach the database only when this is called.
    /// </summary>
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
