using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talrenia.Common.Models;
using Talrenia.EmailNote.Angular.Models;

namespace Talrenia.EmailNote.Angular.Interfaces;

/// <summary>
/// Interface for email note business logic
/// </summary>
/// <typeparam name="TKey">The type of primary key</typeparam>
public interface IEmailNoteLogic<TKey> where TKey : struct, IEquatable<TKey>
{
    /// <summary>
    /// Creates a new unlinked note
    /// </summary>
    Task<IEmailNote<TKey>> CreateNoteAsync(IEmailNote<TKey> note, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates an existing note
    /// </summary>
    Task<IEmailNote<TKey>> UpdateNoteAsync(TKey id, IEmailNote<TKey> note, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a note by ID
    /// </summary>
    Task<IEmailNote<TKey>> GetNoteAsync(TKey id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets notes for a specific entity
    /// </summary>
    Task<List<EmailNoteListViewModel<TKey>>> GetNotesAsync(TKey entityId, string entityType, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes a note
    /// </summary>
    Task<bool> DeleteNoteAsync(TKey id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sends an email directly
    /// </summary>
    Task<bool> SendEmailAsync(TKey noteId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sends an email using a template
    /// </summary>
    Task<EmailSendResult> SendEmailWithTemplateAsync(TKey templateId, object model, string recipient, CancellationToken cancellationToken = default);

    /// <summary>
    /// Queues an email for background processing
    /// </summary>
    Task<IEmailQueue<TKey>> QueueEmailAsync(IEmailNote<TKey> note, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets queued emails to process
    /// </summary>
    Task<List<IEmailQueue<TKey>>> GetQueuedEmailsAsync(int maxItems = 10, CancellationToken cancellationToken = default);

    /// <summary>
    /// Processes the email queue
    /// </summary>
    Task<bool> ProcessQueueAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Links an existing note to an entity
    /// </summary>
    Task<bool> LinkNoteToEntityAsync(TKey noteId, TKey entityId, string entityType, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlinks a note from an entity
    /// </summary>
    Task<bool> UnlinkNoteFromEntityAsync(TKey noteId, TKey entityId, string entityType, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes a note from a specific entity (removes link and note if no other links)
    /// </summary>
    Task<bool> DeleteNoteFromEntityAsync(TKey noteId, TKey entityId, string entityType, CancellationToken cancellationToken = default);
}
