/*
 * Drives the email-note API end to end over HTTP through the example host. xUnit builds a new
 * instance for each test, so each test gets its own temporary SQLite file. Notes are created
 * through CreateAsync and read back either over HTTP or directly through NotesDbContext in WithDb.
 * The last two tests skip HTTP: one calls the logic service to check queue order, and the other
 * checks which logic type and options the registration yields.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using EmailNoteExample;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Talrenia.EmailNote.Angular.Extensions;
using Talrenia.EmailNote.Angular.Interfaces;
using Talrenia.EmailNote.Angular.Logic;
using Talrenia.EmailNote.Data;

namespace Talrenia.EmailNote.Angular.Tests;

/// <summary>
/// The jobs of shared/JOBS.md, through the example app over HTTP, each test on a fresh SQLite database
/// </summary>
public class EmailNoteApiTests : IDisposable
{
    /// <summary>
    /// The unique file name keeps tests from sharing rows, and ids start at 1 in each file, which
    /// the queue test relies on.
    /// </summary>
    private readonly string _database = Path.Combine(Path.GetTempPath(), $"emailnotes-{Guid.NewGuid():N}.db");
    private readonly WebApplicationFactory<Program> _factory;
    private readonly HttpClient _client;

    public EmailNoteApiTests()
    {
        // Overrides the connection string that Program reads by name, so AddDbContext and
        // EnsureCreated target the temp file.
        _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder =>
            builder.UseSetting("ConnectionStrings:EmailNotes", $"Data Source={_database}"));
        _client = _factory.CreateClient();
    }

    public void Dispose()
    {
        _factory.Dispose();
        // Pooled connections can keep the file open, so the pools are cleared after the factory is
        // disposed and before the delete.
        SqliteConnection.ClearAllPools();
        File.Delete(_database);
    }

    /// <summary>
    /// With no table this posts to CreateNote and recordId is unused; otherwise it posts to
    /// CreateNoteLinked. It asserts 201 and reads the id from the camel-cased JSON.
    /// </summary>
    private async Task<int> CreateAsync(object note, string? tableName = null, int recordId = 0)
    {
        var url = tableName == null ? "/api/EmailNote/CreateNote" : $"/api/EmailNote/CreateNoteLinked?tableName={tableName}&recordId={recordId}";
        var response = await _client.PostAsJsonAsync(url, note);
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("idEmailNote").GetInt32();
    }

    private async Task<List<JsonElement>> GetNotesAsync(string tableName, int recordId) =>
        (await _client.GetFromJsonAsync<List<JsonElement>>($"/api/EmailNote/GetNotes?tableName={tableName}&recordId={recordId}"))!;

    /// <summary>
    /// Sends a request with no body and returns only the status code.
    /// </summary>
    private async Task<HttpStatusCode> StatusAsync(HttpMethod method, string url) =>
        (await _client.SendAsync(new HttpRequestMessage(method, "/api/EmailNote/" + url))).StatusCode;

    /// <summary>
    /// A fresh scope gives a new context with nothing tracked, so it reads what the API committed.
    /// The context is disposed on return, so the query must materialize its result inside.
    /// </summary>
    private T WithDb<T>(Func<NotesDbContext, T> query)
    {
        using var scope = _factory.Services.CreateScope();
        return query(scope.ServiceProvider.GetRequiredService<NotesDbContext>());
    }

    [Fact]
    public async Task GetNotes_ListsTheRecordsNotesNewestFirstWithPreviewAndStatus()
    {
        // A draft with no sent date, a sent email, a note, and a note under record 8 that must
        // stay out of record 7's list.
        await CreateAsync(new { subject = "draft", body = "<p>Tom &amp; Jerry</p>" }, "Customer", 7);
        await CreateAsync(new { subject = "sent", body = new string('x', 200), sentDate = "2026-03-01T00:00:00" }, "Customer", 7);
        await CreateAsync(new { subject = "note", isNote = true, sentDate = "2026-01-01T00:00:00" }, "Customer", 7);
        await CreateAsync(new { subject = "other record" }, "Customer", 8);

        var notes = await GetNotesAsync("Customer", 7);

        // The later sent date puts "sent" before "note", and the draft, which has no date, comes
        // last.
        Assert.Equal(new[] { "sent", "note", "draft" }, notes.Select(n => n.GetProperty("subject").GetString()));
        // isNote gives Note even when there is a sent date, a sent date alone gives Sent, and
        // neither gives Draft.
        Assert.Equal(new[] { "Sent", "Note", "Draft" }, notes.Select(n => n.GetProperty("status").GetString()));
        // The preview keeps 150 characters plus three dots, so the 200-character body becomes 153
        // characters.
        Assert.Equal(new string('x', 150) + "...", notes[0].GetProperty("body").GetString());
        // Tags are stripped and entities decoded, so "<p>Tom &amp; Jerry</p>" becomes "Tom &
        // Jerry".
        Assert.Equal("Tom & Jerry", notes[2].GetProperty("body").GetString());
        // An empty tableName answers 400 instead of an empty list.
        Assert.Equal(HttpStatusCode.BadRequest, await StatusAsync(HttpMethod.Get, "GetNotes?tableName=&recordId=7"));
    }

    [Fact]
    public async Task GetNote_ReadsTheStoredNoteAndAnswers404ForAnUnknownId()
    {
        var id = await CreateAsync(new { subject = "Hello", toAddress = "to@example.com" });

        var note = await _client.GetFromJsonAsync<JsonElement>($"/api/EmailNote/GetNote?id={id}");

        Assert.Equal("Hello", note.GetProperty("subject").GetString());
        Assert.Equal("to@example.com", note.GetProperty("toAddress").GetString());
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(HttpMethod.Get, "GetNote?id=999"));
    }

    [Fact]
    public async Task CreateNote_Answers201WithTheLocationOfTheNewNote()
    {
        var response = await _client.PostAsJsonAsync("/api/EmailNote/CreateNote", new { subject = "Alone" });

        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        // Location points at GetNote with the new id, and the next line follows it to show that it
        // resolves.
        Assert.Matches(@"/api/EmailNote/GetNote\?id=\d+$", response.Headers.Location!.ToString());
        var stored = await _client.GetFromJsonAsync<JsonElement>(response.Headers.Location);
        Assert.Equal("Alone", stored.GetProperty("subject").GetString());
        // An empty JSON body fails binding and answers 400.
        var noBody = await _client.PostAsync("/api/EmailNote/CreateNote", new StringContent("", null, "application/json"));
        Assert.Equal(HttpStatusCode.BadRequest, noBody.StatusCode);
    }

    [Fact]
    public async Task CreateNoteLinked_ListsTheNewNoteUnderTheRecord()
    {
        var id = await CreateAsync(new { subject = "Hello", body = "<b>Hi</b> there" }, "Customer", 7);

        var note = Assert.Single(await GetNotesAsync("Customer", 7));
        Assert.Equal(id, note.GetProperty("idEmailNote").GetInt32());
        Assert.Equal("Hi there", note.GetProperty("body").GetString());
        var blank = await _client.PostAsJsonAsync("/api/EmailNote/CreateNoteLinked?tableName=&recordId=7", new { subject = "x" });
        Assert.Equal(HttpStatusCode.BadRequest, blank.StatusCode);
    }

    [Fact]
    public async Task UpdateNote_ReplacesTheFieldsAndKeepsTheId()
    {
        var id = await CreateAsync(new { subject = "Old", body = "old body" });

        // The body's idEmailNote of 555 must not replace the id from the query string, as the
        // assertions below check.
        var response = await _client.PutAsJsonAsync($"/api/EmailNote/UpdateNote?id={id}", new { idEmailNote = 555, subject = "New", body = "new body" });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var stored = await _client.GetFromJsonAsync<JsonElement>($"/api/EmailNote/GetNote?id={id}");
        Assert.Equal(id, stored.GetProperty("idEmailNote").GetInt32());
        Assert.Equal("New", stored.GetProperty("subject").GetString());
        Assert.Equal("new body", stored.GetProperty("body").GetString());
        var unknown = await _client.PutAsJsonAsync("/api/EmailNote/UpdateNote?id=999", new { subject = "x" });
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
    }

    [Fact]
    public async Task DeleteNote_RemovesTheNoteAndAllItsLinks()
    {
        var id = await CreateAsync(new { subject = "Doomed" }, "Customer", 7);
        // A second link, to Order 1, so the delete must remove two link rows.
        await StatusAsync(HttpMethod.Post, $"LinkToEntity?noteId={id}&tableName=Order&recordId=1");

        Assert.Equal(HttpStatusCode.OK, await StatusAsync(HttpMethod.Delete, $"DeleteNote?id={id}"));

        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(HttpMethod.Get, $"GetNote?id={id}"));
        // No endpoint lists links, so the table is counted directly.
        Assert.Equal(0, WithDb(db => db.NoteLinks.Count()));
        // A second delete answers 404 rather than 200.
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(HttpMethod.Delete, $"DeleteNote?id={id}"));
    }

    [Fact]
    public async Task LinkToEntity_LinksOnceToASecondRecord()
    {
        var id = await CreateAsync(new { subject = "Shared" }, "Customer", 7);

        Assert.Equal(HttpStatusCode.OK, await StatusAsync(HttpMethod.Post, $"LinkToEntity?noteId={id}&tableName=Order&recordId=3"));
        // Repeating the same link still answers 200 but stores only one row, as the single Order 3
        // result shows.
        Assert.Equal(HttpStatusCode.OK, await StatusAsync(HttpMethod.Post, $"LinkToEntity?noteId={id}&tableName=Order&recordId=3"));

        Assert.Single(await GetNotesAsync("Order", 3));
        Assert.Single(await GetNotesAsync("Customer", 7));
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(HttpMethod.Post, "LinkToEntity?noteId=999&tableName=Order&recordId=3"));
        Assert.Equal(HttpStatusCode.BadRequest, await StatusAsync(HttpMethod.Post, $"LinkToEntity?noteId={id}&tableName=&recordId=3"));
    }

    [Fact]
    public async Task UnlinkFromEntity_RemovesTheLinkAndKeepsTheNote()
    {
        var id = await CreateAsync(new { subject = "Kept" }, "Customer", 7);

        Assert.Equal(HttpStatusCode.OK, await StatusAsync(HttpMethod.Post, $"UnlinkFromEntity?noteId={id}&tableName=Customer&recordId=7"));

        Assert.Empty(await GetNotesAsync("Customer", 7));
        Assert.Equal(HttpStatusCode.OK, await StatusAsync(HttpMethod.Get, $"GetNote?id={id}"));
        // With the link gone, a second unlink answers 404.
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(HttpMethod.Post, $"UnlinkFromEntity?noteId={id}&tableName=Customer&recordId=7"));
    }

    [Fact]
    public async Task DeleteNoteFromEntity_KeepsTheNoteUntilItsLastLinkGoes()
    {
        var id = await CreateAsync(new { subject = "Twice linked" }, "Customer", 7);
        await StatusAsync(HttpMethod.Post, $"LinkToEntity?noteId={id}&tableName=Order&recordId=3");

        // Removing one of two links leaves the note readable.
        Assert.Equal(HttpStatusCode.OK, await StatusAsync(HttpMethod.Delete, $"DeleteNoteFromEntity?noteId={id}&tableName=Customer&recordId=7"));
        Assert.Empty(await GetNotesAsync("Customer", 7));
        Assert.Equal(HttpStatusCode.OK, await StatusAsync(HttpMethod.Get, $"GetNote?id={id}"));

        // Removing the last link deletes the note itself, after which the same call answers 404.
        Assert.Equal(HttpStatusCode.OK, await StatusAsync(HttpMethod.Delete, $"DeleteNoteFromEntity?noteId={id}&tableName=Order&recordId=3"));
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(HttpMethod.Get, $"GetNote?id={id}"));
        Assert.Equal(HttpStatusCode.NotFound, await StatusAsync(HttpMethod.Delete, $"DeleteNoteFromEntity?noteId={id}&tableName=Order&recordId=3"));
    }

    [Fact]
    public async Task SendEmail_QueuesAPendingEmailWithTheNotesReplyTo()
    {
        var id = await CreateAsync(new { subject = "Mail", replyTo = "reply@example.com" });

        var response = await _client.PostAsync($"/api/EmailNote/SendEmail?noteId={id}", null);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.True((await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("isSuccess").GetBoolean());
        var queued = Assert.Single(WithDb(db => db.EmailQueue.ToList()));
        // The queue row copies the note's replyTo and starts as Pending.
        Assert.Equal((id, "Pending", "reply@example.com"), (queued.EmailNoteID, queued.Status, queued.ReplyTo));
        var unknown = await _client.PostAsync("/api/EmailNote/SendEmail?noteId=999", null);
        // An unknown note answers 400 with isSuccess false in the body, not 404.
        Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
        Assert.False((await unknown.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("isSuccess").GetBoolean());
    }

    [Fact]
    public async Task GetQueuedEmailsAsync_ReturnsPendingEntriesInOrderUpToMaxItems()
    {
        var id = await CreateAsync(new { subject = "Mail" });
        // Four sends of one note give queue ids 1 to 4 in the fresh file.
        for (var i = 0; i < 4; i++)
            await _client.PostAsync($"/api/EmailNote/SendEmail?noteId={id}", null);
        WithDb(db =>
        {
            // Marking id 2 as Sent drops it from the pending set; SaveChanges' count is returned
            // only because WithDb needs a value.
            db.EmailQueue.Single(q => q.IDEmailQueue == 2).Status = "Sent";
            return db.SaveChanges();
        });

        using var scope = _factory.Services.CreateScope();
        var logic = scope.ServiceProvider.GetRequiredService<IEmailNoteLogic<int>>();

        // Only Pending rows come back, in id order: 1, 3 and 4.
        Assert.Equal(new[] { 1, 3, 4 }, (await logic.GetQueuedEmailsAsync(10)).Select(q => q.IDEmailQueue));
        // A maxItems of 2 keeps the first two, 1 and 3.
        Assert.Equal(new[] { 1, 3 }, (await logic.GetQueuedEmailsAsync(2)).Select(q => q.IDEmailQueue));
    }

    /// <summary>
    /// A bare subclass whose type shows which logic the registration picked.
    /// </summary>
    private class CallersLogic(IEmailNoteDbContext<int> db) : BaseEmailNoteLogic<int>(db);

    [Fact]
    public void AddEmailNoteServices_RegistersTheCallersLogicAndTheGivenOptions()
    {
        // ConfigureTestServices runs after Program's registrations, so this later registration is
        // the one resolved.
        using var custom = _factory.WithWebHostBuilder(builder => builder.ConfigureTestServices(services => services.AddEmailNoteServices<int, CallersLogic>()));
        using (var scope = custom.Services.CreateScope())
            Assert.IsType<CallersLogic>(scope.ServiceProvider.GetRequiredService<IEmailNoteLogic<int>>());
        // The base factory is unaffected and still resolves the default logic.
        using (var scope = _factory.Services.CreateScope())
            Assert.IsType<BaseEmailNoteLogic<int>>(scope.ServiceProvider.GetRequiredService<IEmailNoteLogic<int>>());

        // A bare ServiceCollection checks the options callback without a web host.
        var options = new ServiceCollection().AddEmailNoteServices<int>(o => o.DefaultPageSize = 5).BuildServiceProvider().GetRequiredService<EmailNoteServiceOptions>();
        Assert.Equal(5, options.DefaultPageSize);
    }
}
