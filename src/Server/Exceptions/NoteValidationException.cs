/*
 * Carries validation messages that the controller copies into ModelState to answer with a 400
 * problem-details body.
 */
using System;
using System.Collections.Generic;

namespace Talrenia.EmailNote.Angular.Controllers;

public class NoteValidationException : Exception
{
    public List<string> Errors { get; }

    public NoteValidationException(string message, List<string> errors) : base(message)
    {
        Errors = errors ?? new List<string>();
    }

    public NoteValidationException(List<string> errors) : base("Note validation failed")
    {
        Errors = errors ?? new List<string>();
    }
}
