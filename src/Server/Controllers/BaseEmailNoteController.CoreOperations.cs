using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Talrenia.Common.Models;
using Talrenia.EmailNote.Angular.Models;

namespace Talrenia.EmailNote.Angular.Controllers;

public abstract partial class BaseEmailNoteController<TKey, TEntity, TViewModel>
{
    /// <summary>
    /// Core logic for getting notes - can be overridden by derived classes
    /// </summary>
    protected virtual async Task<List<TViewModel>> GetNotesCoreAsync(string tableName, TKey recordId, CancellationToken cancellationToken)
    {
        // Get the EmailNoteListViewModel items from logic
        var models = await _logic.GetNotesAsync(recordId, tableName, cancellationToken);

        // Convert to the view model type expected by the controller
        var result = new List<TViewModel>();
        // Logic returns base list models, so each is copied into TViewModel; properties a derived
        // TViewModel adds beyond these ten stay at their defaults. An empty source gives an empty
        // list.
        foreach (var model in models)
        {
            // Create new instance of TViewModel and copy properties
            var viewModel = new TViewModel
            {
                IDEmailNote = model.IDEmailNote,
                Subject = model.Subject,
                Body = model.Body,
                DateSent = model.DateSent,
                FromEmail = model.FromEmail,
                ToEmail = model.ToEmail,
                Status = model.Status,
                AttachmentCount = model.AttachmentCount,
                EmailTemplateId = model.EmailTemplateId,
                EmailTemplateName = model.EmailTemplateName
            };

            result.Add(viewModel);
        }

        return result;
    }

    /// <summary>
    /// Core logic for getting a single note - can be overridden by derived classes
    /// </summary>
    protected virtual async Task<IEmailNote<TKey>?> GetNoteCoreAsync(TKey id, CancellationToken cancellationToken)
    {
        // A null result is passed through unchanged; GetNote turns it into a 404.
        return await _logic.GetNoteAsync(id, cancellationToken);
    }

    /// <summary>
    /// Core logic for creating notes - can be overridden by derived classes
    /// </summary>
    protected virtual async Task<IEmailNote<TKey>> CreateNoteCoreAsync(TEntity note, CancellationToken cancellationToken)
    {
        return await _logic.CreateNoteAsync(note, cancellationToken);
    }

    /// <summary>
    /// Core logic for creating and linking notes - can be overridden by derived classes
    /// </summary>
    protected virtual async Task<IEmailNote<TKey>> CreateNoteLinkedCoreAsync(TEntity note, string tableName, TKey recordId, CancellationToken cancellationToken)
    {
        // The create must come first, because the link needs the ID the logic assigns to the new
        // note.
        var createdNote = await _logic.CreateNoteAsync(note, cancellationToken);
        // If linking throws, the note already exists unlinked and the action answers 500. The bool
        // this call returns is not checked, and the created note is returned either way.
        await _logic.LinkNoteToEntityAsync(createdNote.IDEmailNote, recordId, tableName, cancellationToken);
        return createdNote;
    }

    /// <summary>
    /// Core logic for updating notes - can be overridden by derived classes
    /// </summary>
    protected virtual async Task<IEmailNote<TKey>?> UpdateNoteCoreAsync(TKey id, TEntity note, CancellationToken cancellationToken)
    {
        // The query id overwrites any ID in the body, so the id in the query string decides which
        // note is updated.
        note.IDEmailNote = id;
        return await _logic.UpdateNoteAsync(id, note, cancellationToken);
    }

    /// <summary>
    /// Core logic for deleting notes - can be overridden by derived classes
    /// </summary>
    protected virtual async Task<bool> DeleteNoteCoreAsync(TKey id, CancellationToken cancellationToken)
    {
        return await _logic.DeleteNoteAsync(id, cancellationToken);
    }

    /// <summary>
    /// Core logic for linking notes to entities - can be overridden by derived classes
    /// </summary>
    protected virtual async Task<bool> LinkToEntityCoreAsync(TKey noteId, string tableName, TKey recordId, CancellationToken cancellationToken)
    {
        // Logic takes the record id before the table name, the reverse of this method's
        // parameters; keep that order when editing these pass-throughs.
        return await _logic.LinkNoteToEntityAsync(noteId, recordId, tableName, cancellationToken);
    }

    /// <summary>
    /// Core logic for unlinking notes from entities - can be overridden by derived classes
    /// </summary>
    protected virtual async Task<bool> UnlinkFromEntityCoreAsync(TKey noteId, string tableName, TKey recordId, CancellationToken cancellationToken)
    {
        return await _logic.UnlinkNoteFromEntityAsync(noteId, recordId, tableName, cancellationToken);
    }

    /// <summary>
    /// Core logic for deleting notes from entities - can be overridden by derived classes
    /// </summary>
    protected virtual async Task<bool> DeleteNoteFromEntityCoreAsync(TKey noteId, string tableName, TKey recordId, CancellationToken cancellationToken)
    {
        return await _logic.DeleteNoteFromEntityAsync(noteId, recordId, tableName, cancellationToken);
    }

    /// <summary>
    /// Core logic for sending emails - can be overridden by derived classes
    /// </summary>
    protected virtual async Task<EmailSendResult> SendEmailCoreAsync(TKey noteId, CancellationToken cancellationToken)
    {
        // A false result means the send failed without an exception; a missing note may instead
        // throw NoteNotFoundException.
        var success = await _logic.SendEmailAsync(noteId, cancellationToken);
        
        // SentDate is stamped here in UTC after the send returns, and stays null on failure.
        return new EmailSendResult
        {
            IsSuccess = success,
            Message = success ? "Email sent successfully" : "Failed to send email",
            SentDate = success ? DateTime.UtcNow : null
        };
    }
}
