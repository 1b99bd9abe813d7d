using Talrenia.EmailNote.Angular.Models;
using Talrenia.Common.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Talrenia.EmailNote.Angular.Controllers;

public abstract partial class BaseEmailNoteController<TKey, TEntity, TViewModel>
{
    /// <summary>
    /// Sends the email associated with the specified note.
    /// </summary>
    /// <remarks>The email is sent based on the recipient and content associated with the note. Ensure that the note ID
    /// is valid and corresponds to an existing note. If the email cannot be sent, the result contains details about the
    /// failure.</remarks>
    /// <param name="noteId">The unique identifier of the note containing the email to be sent. Must correspond to a valid, existing note.</param>
    /// <param name="cancellationToken">A cancellation token that can be used to cancel the email sending operation.</param>
    /// <returns>A task that represents the asynchronous send operation. The task result contains the result of the email sending
    /// attempt.</returns>
    [HttpPost]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [ProducesResponseType(500)]
    public virtual async Task<ActionResult<EmailSendResult>> SendEmail(
        [FromQuery] TKey noteId,
        CancellationToken cancellationToken)
    {
        // The catch blocks run from most specific to least specific; a cancelled request falls
        // into the general catch and is logged as a 500.
        try
        {
            var result = await SendEmailCoreAsync(noteId, cancellationToken);

            // A send that returns false becomes a 400 that still carries the EmailSendResult body.
            if (!result.IsSuccess)
            {
                return BadRequest(result);
            }

            return Ok(result);
        }
        catch (NoteNotFoundException)
        {
            // This applies only when the logic signals a missing note by throwing rather than by
            // returning false.
            return NotFound("Email note not found");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error sending email note {NoteId}", noteId);
            // The 500 keeps the EmailSendResult shape, so clients read the same type whether the
            // failure was reported or thrown.
            return StatusCode(500, new EmailSendResult
            {
                IsSuccess = false,
                Message = "An error occurred while sending the email",
                ErrorDetails = ex.Message
            });
        }
    }
}
