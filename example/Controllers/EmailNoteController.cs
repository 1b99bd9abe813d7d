using Talrenia.EmailNote.Angular.Controllers;
using Talrenia.EmailNote.Angular.Interfaces;
using Talrenia.EmailNote.Angular.Models;

namespace EmailNoteExample.Controllers;

/// <summary>
/// The caller's concrete controller: routes api/EmailNote/{action}
/// </summary>
public class EmailNoteController(IEmailNoteLogic<int> logic, ILogger<EmailNoteController> logger)
    : BaseEmailNoteController<int, Note, EmailNoteListViewModel<int>>(logic, logger);
