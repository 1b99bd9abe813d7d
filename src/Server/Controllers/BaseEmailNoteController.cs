/*
 * Exposes email-note create, read, update, delete, link and unlink operations as HTTP endpoints
 * routed as api/{controller}/{action}. Each action first rejects a blank table name, a null body
 * or an invalid ModelState with 400. It then calls its virtual CoreAsync hook, which forwards to
 * the injected IEmailNoteLogic. A null or false result becomes 404, and a creation becomes 201
 * pointing at GetNote. NoteValidationException becomes a 400 problem-details body,
 * NoteNotFoundException becomes 404 where it is caught, and any other exception is logged and
 * answered with a generic 500.
 */
using Talrenia.EmailNote.Angular.Models;
using Talrenia.Common.Models;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System;
using Talrenia.EmailNote.Angular.Interfaces;
using Microsoft.Extensions.Logging;

namespace Talrenia.EmailNote.Angular.Controllers;

/// <summary>
/// Base API controller for Email Notes supporting both linked and unlinked notes
/// </summary>
/// <typeparam name="TKey">The type of the primary key</typeparam>
/// <typeparam name="TEntity">The email note entity type (must implement IEmailNote&lt;TKey&gt;)</typeparam>
/// <typeparam name="TViewModel">The view model type for list responses (must inherit from EmailNoteListViewModel&lt;TKey&gt;)</typeparam>
[Route("api/[controller]/[action]")]
[ApiController]
public abstract partial class BaseEmailNoteController<TKey, TEntity, TViewModel> : ControllerBase
    where TKey : struct, IEquatable<TKey>
    where TEntity : class, IEmailNote<TKey>, new()
    where TViewModel : EmailNoteListViewModel<TKey>, new()
{
    /// <summary>
    /// Every action reaches this through its CoreAsync hook; because it is protected, a derived
    /// controller that overrides a hook can call it directly.
    /// </summary>
    protected readonly IEmailNoteLogic<TKey> _logic;
    /// <summary>
    /// Written only in the catch-all branches, with structured placeholders such as {NoteId} filled
    /// positionally from the trailing arguments.
    /// </summary>
    protected readonly ILogger _logger;

    /// <summary>
    /// Initializes a new instance of the BaseEmailNoteController class
    /// </summary>
    /// <param name="logic">The email note logic service</param>
    /// <param name="logger">The logger</param>
    protected BaseEmailNoteController(IEmailNoteLogic<TKey> logic, ILogger logger)
    {
        // The null checks make a bad registration fail when the controller is constructed, rather
        // than on the first request that touches _logic or _logger.
        _logic = logic ?? throw new ArgumentNullException(nameof(logic));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Gets all notes from query parameters
    /// </summary>
    [HttpGet]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(500)]
    public virtual async Task<ActionResult<List<TViewModel>>> GetNotes(
        [FromQuery] string tableName,
        [FromQuery] TKey recordId,
        CancellationToken cancellationToken)
    {
        // IsNullOrWhiteSpace rejects null, empty and blank values such as "  "; this 400 is
        // returned before the try block, so it is never logged.
        if (string.IsNullOrWhiteSpace(tableName))
        {
            return BadRequest("Table name is required");
        }

        // If the logic throws OperationCanceledException for a cancelled token, it lands in the
        // general catch and is logged and answered with 500 like any other failure.
        try
        {
            // GetNotesCoreAsync passes recordId before tableName to the logic and copies ten
            // fields of each item into a new TViewModel; an empty result yields 200 with an empty
            // array, not 404.
            var notes = await GetNotesCoreAsync(tableName, recordId, cancellationToken);
            return Ok(notes);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving email notes for {TableName}/{RecordId}", tableName, recordId);
            return StatusCode(500, "An error occurred while retrieving email notes");
        }
    }

    /// <summary>
    /// Gets a specific note by ID
    /// </summary>
    [HttpGet]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(500)]
    public virtual async Task<ActionResult<IEmailNote<TKey>>> GetNote(
        [FromQuery] TKey id,
        CancellationToken cancellationToken)
    {
        try
        {
            var note = await GetNoteCoreAsync(id, cancellationToken);

            // A null from the logic is the only not-found signal here; any exception, including
            // NoteNotFoundException, falls into the general catch and gives 500.
            if (note == null)
            {
                return NotFound();
            }

            return Ok(note);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving email note with ID {NoteId}", id);
            return StatusCode(500, "An error occurred while retrieving the email note");
        }
    }

    /// <summary>
    /// Creates a new note without linking to any entity
    /// </summary>
    [HttpPost]
    [ProducesResponseType(201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(500)]
    public virtual async Task<ActionResult<IEmailNote<TKey>>> CreateNote(
        [FromBody] TEntity note,
        CancellationToken cancellationToken)
    {
        if (note == null)
        {
            return BadRequest("Note data is required");
        }

        // Binding errors are returned as a problem-details body, the same shape used for
        // NoteValidationException below, so clients parse one format.
        if (!ModelState.IsValid)
        {
            return BadRequest(new ValidationProblemDetails(ModelState));
        }

        try
        {
            // The returned object, not the request body, supplies the id and the payload of the
            // 201 response.
            var createdNote = await CreateNoteCoreAsync(note, cancellationToken);

            // The route template has no {id} segment, so the Location header carries the id as a
            // query string, e.g. .../GetNote?id=42 for a created note whose IDEmailNote is 42.
            return CreatedAtAction(
                nameof(GetNote),
                new { id = createdNote.IDEmailNote },
                createdNote);
        }
        catch (NoteValidationException ex)
        {
            // Each message is added under the single key "Note", so three errors give one "Note"
            // entry holding three strings; Errors is never null because both exception
            // constructors replace null with an empty list.
            foreach (var error in ex.Errors)
            {
                ModelState.AddModelError("Note", error);
            }
            return BadRequest(new ValidationProblemDetails(ModelState));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating email note");
            return StatusCode(500, "An error occurred while creating the email note");
        }
    }

    /// <summary>
    /// Updates an existing note
    /// </summary>
    [HttpPut]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [ProducesResponseType(500)]
    public virtual async Task<ActionResult<IEmailNote<TKey>>> UpdateNote(
        [FromQuery] TKey id,
        [FromBody] TEntity note,
        CancellationToken cancellationToken)
    {
        if (note == null)
        {
            return BadRequest("Note data is required");
        }

        if (!ModelState.IsValid)
        {
            return BadRequest(new ValidationProblemDetails(ModelState));
        }

        // C# requires the derived exception catches to come before catch (Exception); moving them
        // below it would not compile.
        try
        {
            // UpdateNoteCoreAsync writes id into note.IDEmailNote before calling the logic, so the
            // query id wins: id=7 with a body IDEmailNote of 3 updates note 7.
            var updatedNote = await UpdateNoteCoreAsync(id, note, cancellationToken);

            // Not-found is reported two ways, as a null result here or as a NoteNotFoundException
            // below; both give a bare 404.
            if (updatedNote == null)
            {
                return NotFound();
            }

            return Ok(updatedNote);
        }
        catch (NoteNotFoundException)
        {
            return NotFound();
        }
        catch (NoteValidationException ex)
        {
            foreach (var error in ex.Errors)
            {
                ModelState.AddModelError("Note", error);
            }
            return BadRequest(new ValidationProblemDetails(ModelState));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating email note with ID {NoteId}", id);
            return StatusCode(500, "An error occurred while updating the email note");
        }
    }

    /// <summary>
    /// Deletes a note (completely removes it)
    /// </summary>
    [HttpDelete]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(500)]
    public virtual async Task<IActionResult> DeleteNote(
        [FromQuery] TKey id,
        CancellationToken cancellationToken)
    {
        try
        {
            // The logic's boolean is the only outcome signal; false becomes a 404 with no body,
            // whatever made the logic return it.
            var result = await DeleteNoteCoreAsync(id, cancellationToken);

            if (!result)
            {
                return NotFound();
            }

            return Ok();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting email note with ID {NoteId}", id);
            return StatusCode(500, "An error occurred while deleting the email note");
        }
    }

    /// <summary>
    /// Creates a new note and links it to a specific entity
    /// </summary>
    [HttpPost]
    [ProducesResponseType(201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(500)]
    public virtual async Task<ActionResult<IEmailNote<TKey>>> CreateNoteLinked(
        [FromQuery] string tableName,
        [FromQuery] TKey recordId,
        [FromBody] TEntity note,
        CancellationToken cancellationToken)
    {
        // The checks run in the order table name, body, ModelState, so a request that fails
        // several of them reports only the first.
        if (string.IsNullOrWhiteSpace(tableName))
        {
            return BadRequest("Table name is required");
        }

        if (note == null)
        {
            return BadRequest("Note data is required");
        }

        if (!ModelState.IsValid)
        {
            return BadRequest(new ValidationProblemDetails(ModelState));
        }

        try
        {
            // CreateNoteLinkedCoreAsync creates the note, then links it and ignores the link
            // call's boolean; if linking throws, the note already exists and the client still
            // receives 500.
            var createdNote = await CreateNoteLinkedCoreAsync(note, tableName, recordId, cancellationToken);

            return CreatedAtAction(
                nameof(GetNote),
                new { id = createdNote.IDEmailNote },
                createdNote);
        }
        catch (NoteValidationException ex)
        {
            foreach (var error in ex.Errors)
            {
                ModelState.AddModelError("Note", error);
            }
            return BadRequest(new ValidationProblemDetails(ModelState));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating and linking email note to {TableName}/{RecordId}", tableName, recordId);
            return StatusCode(500, "An error occurred while creating the email note");
        }
    }

    /// <summary>
    /// Deletes a specific note
    /// </summary>
    [HttpDelete]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [ProducesResponseType(500)]
    public virtual async Task<IActionResult> DeleteNoteFromEntity(
        [FromQuery] TKey noteId,
        [FromQuery] string tableName,
        [FromQuery] TKey recordId,
        CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(tableName))
        {
            return BadRequest("Table name is required");
        }

        try
        {
            // The logic receives the note id, record id and table name in that order; a single
            // false result stands for either a missing note or a missing link, hence the combined
            // 404 message.
            var result = await DeleteNoteFromEntityCoreAsync(noteId, tableName, recordId, cancellationToken);

            if (!result)
            {
                return NotFound("Email note or link not found");
            }

            return Ok();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting email note {NoteId} from {TableName}/{RecordId}", noteId, tableName, recordId);
            return StatusCode(500, "An error occurred while deleting the email note");
        }
    }

    // ===========================
    // LINKING OPERATIONS
    // ===========================

    /// <summary>
    /// Links an existing note to an entity
    /// </summary>
    [HttpPost]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [ProducesResponseType(500)]
    public virtual async Task<IActionResult> LinkToEntity(
        [FromQuery] TKey noteId,
        [FromQuery] string tableName,
        [FromQuery] TKey recordId,
        CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(tableName))
        {
            return BadRequest("Table name is required");
        }

        try
        {
            // Whatever made the logic return false, the 404 text names the note as missing.
            var result = await LinkToEntityCoreAsync(noteId, tableName, recordId, cancellationToken);

            if (!result)
            {
                return NotFound("Email note not found");
            }

            return Ok();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error linking email note {NoteId} to {TableName}/{RecordId}", noteId, tableName, recordId);
            return StatusCode(500, "An error occurred while linking the email note");
        }
    }

    /// <summary>
    /// Unlinks a note from an entity
    /// </summary>
    [HttpPost]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(500)]
    public virtual async Task<IActionResult> UnlinkFromEntity([FromQuery] TKey noteId, [FromQuery] string tableName, [FromQuery] TKey recordId, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(tableName))
        {
            return BadRequest("Table name is required");
        }

        try
        {
            // Here false is reported as a missing link rather than a missing note.
            var result = await UnlinkFromEntityCoreAsync(noteId, tableName, recordId, cancellationToken);

            if (!result)
            {
                return NotFound("Link not found");
            }

            return Ok();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error unlinking email note {NoteId} from {TableName}/{RecordId}", noteId, tableName, recordId);
            return StatusCode(500, "An error occurred while unlinking the email note");
        }
    }
}
