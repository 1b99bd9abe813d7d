/*
 * Exposes the three EF Core tables as typed DbSets for the host and, through explicit interface
 * members, as IEntitySet wrappers that the email-note library queries through its own interfaces.
 */
using Microsoft.EntityFrameworkCore;
using Talrenia.Common.Models;
using Talrenia.EmailNote.Data;

namespace EmailNoteExample;

/// <summary>
/// The caller's database context, handed to the library as IEmailNoteDbContext&lt;int&gt;
/// </summary>
public class NotesDbContext(DbContextOptions<NotesDbContext> options) : DbContext(options), IEmailNoteDbContext<int>
{
    public DbSet<Note> Notes => Set<Note>();
    public DbSet<NoteLink> NoteLinks => Set<NoteLink>();
    public DbSet<QueuedEmail> EmailQueue => Set<QueuedEmail>();

    /// <summary>
    /// Each access builds a new wrapper over the same DbSet, so the wrappers hold no state of their
    /// own.
    /// </summary>
    IEntitySet<IEmailNote<int>> IEmailNoteDbContext<int>.EmailNote => new EntitySet<IEmailNote<int>, Note>(Notes);
    IEntitySet<IEmailNoteLink<int>> IEmailNoteDbContext<int>.EmailNoteLink => new EntitySet<IEmailNoteLink<int>, NoteLink>(NoteLinks);
    IEntitySet<IEmailQueue<int>> IEmailNoteDbContext<int>.EmailQueue => new EntitySet<IEmailQueue<int>, QueuedEmail>(EmailQueue);
}
