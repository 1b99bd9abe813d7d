/*
 * Wires up the host with controllers, the SQLite context and the library's services, creates the
 * schema at startup if it is missing, then serves the mapped controllers.
 */
using EmailNoteExample;
using Microsoft.EntityFrameworkCore;
using Talrenia.EmailNote.Angular.Extensions;
using Talrenia.EmailNote.Data;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers();
builder.Services.AddDbContext<NotesDbContext>(options => options.UseSqlite(builder.Configuration.GetConnectionString("EmailNotes")));
// Resolves the interface to the same scoped context instance, so the library and the host share
// one change tracker per request.
builder.Services.AddScoped<IEmailNoteDbContext<int>>(services => services.GetRequiredService<NotesDbContext>());
builder.Services.AddEmailNoteServices<int>();

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<NotesDbContext>().Database.EnsureCreated();
}

app.MapControllers();
app.Run();
