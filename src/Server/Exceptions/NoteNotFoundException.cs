/*
 * Signals a missing email note; the controller maps it to 404 in UpdateNote and SendEmail.
 */
using System;

namespace Talrenia.EmailNote.Angular.Controllers;

public class NoteNotFoundException : Exception
{
    public NoteNotFoundException(string message) : base(message) { }
}
