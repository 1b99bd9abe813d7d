/*
 * Stores email notes through an Entity Framework Core context, ties them to records named by a
 * table name and key, and queues them for sending. Create and update copy the caller's object by
 * reflection onto a tracked entity, so the object returned is that entity, not the argument. Rows
 * in EmailNoteLink join notes to records, and listing and the delete paths all go through them.
 * Sending only adds a "Pending" row to EmailQueue, which GetQueuedEmailsAsync later reads. Each
 * writing method stages its adds and removes and then calls SaveChangesAsync once, so they are
 * committed together.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Talrenia.Common.Models;
using Talrenia.EmailNote.Angular.Interfaces;

namespace Talrenia.EmailNote.Angular.Logic
{
    /// <summary>
    /// IEquatable lets the query predicates compare keys with Equals, and every member is virtual
    /// so a derived class can replace any single step.
    /// </summary>
    public class BaseEmailNoteLogic<TKey> : IEmailNoteLogic<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        protected readonly Talrenia.EmailNote.Data.IEmailNoteDbContext<TKey> _db;

        public BaseEmailNoteLogic(Talrenia.EmailNote.Data.IEmailNoteDbContext<TKey> db)
        {
            // Failing here means no method needs its own null check on the context.
            _db = db ?? throw new ArgumentNullException(nameof(db));
        }

        // Basic CRUD
        public virtual async Task<IEmailNote<TKey>> CreateNoteAsync(IEmailNote<TKey> note, CancellationToken cancellationToken = default)
        {
            var newNote = _db.EmailNote.New();
            // Properties flow from the caller's note into the fresh entity from New(); only that
            // entity is added, saved and returned.
            Talrenia.Common.Helpers.Reflection.ReflectionCopy(note, newNote);
            _db.EmailNote.Add(newNote);
            await _db.SaveChangesAsync();
            return newNote;
        }

        public virtual async Task<IEmailNote<TKey>> UpdateNoteAsync(TKey id, IEmailNote<TKey> note, CancellationToken cancellationToken = default)
        {
            // A missing id gives null rather than an exception, and nothing is copied or saved.
            var existingNote = await _db.EmailNote.FirstOrDefaultAsync(n => n.IDEmailNote.Equals(id), cancellationToken);
            if (existingNote == null)
                return null;

            // The key property's name is passed to the copy along with source and target; the row
            // itself was found by id, and the tracked entity is what gets saved.
            Talrenia.Common.Helpers.Reflection.ReflectionCopy(note, existingNote, nameof(IEmailNote<TKey>.IDEmailNote));
            await _db.SaveChangesAsync();
            return existingNote;
        }

        public virtual async Task<IEmailNote<TKey>> GetNoteAsync(TKey id, CancellationToken cancellationToken = default)
        {
            return await _db.EmailNote.FirstOrDefaultAsync(n => n.IDEmailNote.Equals(id), cancellationToken);
        }

        public virtual async Task<System.Collections.Generic.List<Models.EmailNoteListViewModel<TKey>>> GetNotesAsync(TKey entityId, string entityType, CancellationToken cancellationToken = default)
        {
            // Links are joined to notes and filtered by table name and record key, newest SentDate
            // first; for example, entityType "Customer" and entityId 5 give only the notes linked
            // to Customer 5.
            var notes = await _db.EmailNoteLink.AsQueryable()
                .Join(_db.EmailNote.AsQueryable(),
                    link => link.EmailNoteID,
                    note => note.IDEmailNote,
                    (link, note) => new { link, note })
                .Where(x => x.link.TableName == entityType && x.link.RecordID.Equals(entityId))
                .OrderByDescending(x => x.note.SentDate)
                .Select(x => x.note)
                .ToListAsync(cancellationToken);

            // The projection runs in memory on the fetched list, so TruncateBody and GetNoteStatus
            // run as plain C#; Body falls back to HtmlBody, then to empty, and a null SentDate
            // becomes DateTime.MinValue.
            return notes.Select(note => new Models.EmailNoteListViewModel<TKey>
            {
                IDEmailNote = note.IDEmailNote,
                Subject = note.Subject ?? string.Empty,
                Body = TruncateBody(note.Body ?? note.HtmlBody ?? string.Empty, 150),
                DateSent = note.SentDate ?? DateTime.MinValue,
                FromEmail = note.FromAddress ?? string.Empty,
                ToEmail = note.ToAddress ?? string.Empty,
                Status = GetNoteStatus(note),
                AttachmentCount = 0
            }).ToList();
        }

        public virtual async Task<bool> DeleteNoteAsync(TKey id, CancellationToken cancellationToken = default)
        {
            var note = await _db.EmailNote.FirstOrDefaultAsync(n => n.IDEmailNote.Equals(id), cancellationToken);
            if (note == null)
                return false;

            // The note's links are removed along with the note and saved in the same call, so no
            // link is left pointing at the deleted note.
            var links = await _db.EmailNoteLink.Where(l => l.EmailNoteID.Equals(id)).ToListAsync(cancellationToken);
            foreach (var link in links)
            {
                _db.EmailNoteLink.Remove(link);
            }

            _db.EmailNote.Remove(note);
            await _db.SaveChangesAsync();
            return true;
        }

        // Email sending
        public virtual async Task<bool> SendEmailAsync(TKey noteId, CancellationToken cancellationToken = default)
        {
            // True here means a queue row was created, not that any mail has left.
            var note = await GetNoteAsync(noteId, cancellationToken);
            if (note == null)
                return false;

            var queuedEmail = await QueueEmailAsync(note, cancellationToken);
            return queuedEmail != null;
        }

        public virtual async Task<Models.EmailSendResult> SendEmailWithTemplateAsync(TKey templateId, object model, string recipient, CancellationToken cancellationToken = default)
        {
            // This method should be overridden in derived classes to handle template sending
            return await Task.FromResult(new Models.EmailSendResult
            {
                IsSuccess = false,
                Message = "Template sending not implemented in base class",
                ErrorDetails = "Override SendEmailWithTemplateAsync in derived class"
            });
        }

        // Queue operations
        public virtual async Task<IEmailQueue<TKey>> QueueEmailAsync(IEmailNote<TKey> note, CancellationToken cancellationToken = default)
        {
            var queueItem = _db.EmailQueue.New();
            queueItem.EmailNoteID = note.IDEmailNote;
            // This exact string is what GetQueuedEmailsAsync filters on, so the two must stay in
            // step.
            queueItem.Status = "Pending";
            queueItem.Attempts = 0;
            queueItem.ReplyTo = note.ReplyTo ?? string.Empty;
            _db.EmailQueue.Add(queueItem);
            await _db.SaveChangesAsync();
            return queueItem;
        }

        public virtual async Task<System.Collections.Generic.List<IEmailQueue<TKey>>> GetQueuedEmailsAsync(int maxItems = 10, CancellationToken cancellationToken = default)
        {
            // Returns at most maxItems pending rows, lowest IDEmailQueue first; with the default
            // of 10 and 25 pending, the first 10 by ID come back.
            return await _db.EmailQueue
                .Where(q => q.Status == "Pending")
                .OrderBy(q => q.IDEmailQueue)
                .Take(maxItems)
                .ToListAsync(cancellationToken);
        }

        public virtual async Task<bool> ProcessQueueAsync(CancellationToken cancellationToken = default)
        {
            return await Task.FromResult(true);
        }

        // Note operations
        public virtual async Task<bool> LinkNoteToEntityAsync(TKey noteId, TKey entityId, string entityType, CancellationToken cancellationToken = default)
        {
            var note = await GetNoteAsync(noteId, cancellationToken);
            if (note == null)
                return false;

            var existingLink = await _db.EmailNoteLink.FirstOrDefaultAsync(
                l => l.EmailNoteID.Equals(noteId) && l.TableName == entityType && l.RecordID.Equals(entityId),
                cancellationToken);

            // An identical link already present counts as success, so repeated calls never add
            // duplicate rows.
            if (existingLink != null)
                return true;

            var link = _db.EmailNoteLink.New();
            link.EmailNoteID = noteId;
            link.TableName = entityType;
            link.RecordID = entityId;
            _db.EmailNoteLink.Add(link);
            await _db.SaveChangesAsync();
            return true;
        }

        public virtual async Task<bool> UnlinkNoteFromEntityAsync(TKey noteId, TKey entityId, string entityType, CancellationToken cancellationToken = default)
        {
            var link = await _db.EmailNoteLink.FirstOrDefaultAsync(
                l => l.EmailNoteID.Equals(noteId) && l.TableName == entityType && l.RecordID.Equals(entityId),
                cancellationToken);

            // Only the link goes; the note stays even when no record links to it any more, unlike
            // DeleteNoteFromEntityAsync.
            if (link == null)
                return false;

            _db.EmailNoteLink.Remove(link);
            await _db.SaveChangesAsync();
            return true;
        }

        public virtual async Task<bool> DeleteNoteFromEntityAsync(TKey noteId, TKey entityId, string entityType, CancellationToken cancellationToken = default)
        {
            var link = await _db.EmailNoteLink.FirstOrDefaultAsync(
                l => l.EmailNoteID.Equals(noteId) && l.TableName == entityType && l.RecordID.Equals(entityId),
                cancellationToken);

            if (link == null)
                return false;

            // The removal is only staged, so the count below still runs against the stored link,
            // which is why its predicate excludes that link explicitly.
            _db.EmailNoteLink.Remove(link);

            // Check if it's the last link for this note
            var remainingLinks = await _db.EmailNoteLink.CountAsync(
                l => l.EmailNoteID.Equals(noteId) && !(l.TableName == entityType && l.RecordID.Equals(entityId)),
                cancellationToken);

            // For example, a note linked to Customer 5 and Order 9 and removed from Customer 5
            // counts 1 and is kept; with only the Customer 5 link the count is 0 and the note is
            // removed in the same save.
            if (remainingLinks == 0)
            {
                var note = await _db.EmailNote.FirstOrDefaultAsync(n => n.IDEmailNote.Equals(noteId), cancellationToken);
                if (note != null)
                {
                    _db.EmailNote.Remove(note);
                }
            }

            await _db.SaveChangesAsync();
            return true;
        }

        // Helper methods
        protected virtual string TruncateBody(string body, int maxLength = 150)
        {
            if (string.IsNullOrEmpty(body))
                return string.Empty;

            // The lazy pattern removes each tag on its own, and decoding comes after stripping, so
            // "<p>Hi &amp; bye</p>" becomes "Hi & bye", eight characters, kept whole.
            var plainText = System.Text.RegularExpressions.Regex.Replace(body, @"<.*?>", string.Empty);
            plainText = System.Net.WebUtility.HtmlDecode(plainText);

            // Text longer than maxLength is cut and marked; a 200-character body becomes its first
            // 150 characters plus "...", 153 in all.
            return plainText.Length <= maxLength ? plainText : plainText.Substring(0, maxLength) + "...";
        }

        protected virtual string GetNoteStatus(IEmailNote<TKey> note)
        {
            // IsNote is checked first, so a note with a SentDate still reports "Note"; otherwise
            // any SentDate means "Sent".
            if (note.IsNote)
                return "Note";

            if (note.SentDate.HasValue)
                return "Sent";

            return "Draft";
        }
    }
}
