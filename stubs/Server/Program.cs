// Stand-in for the school's web API and its sign-in: in memory, seeded from seed.json, where
// each user's token is that user's sign-in. Prints one line per stored row.
using System.Text.Encodings.Web;
using System.Text.Json;
using Solmedex.Model.Tables;

var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
var print = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
var messages = new List<Pub_Message>();
var files = new List<Pub_MessageFile>();
var attachments = new List<Pub_MessageAttachment>();
var messageUsers = new List<Pub_MessageUser>();
var uploads = new List<byte[]>();
var app = WebApplication.Create(args);

app.Use(async (context, next) =>
{
    var user = seed.Users.FirstOrDefault(u => context.Request.Headers.Authorization == "Bearer " + u.Token);
    if (user == null)
    {
        context.Response.StatusCode = 401;
        return;
    }
    context.Items["user"] = user;
    await next();
});
Guid Me(HttpContext context) => ((SeedUser)context.Items["user"]).Id;
string Name(Guid id) => seed.Users.First(u => u.Id == id).Name;

// Stores the row and answers its id (its place in the list) as a JSON string.
IResult Add<T>(List<T> list, T row, string note = "")
{
    lock (messages)
    {
        list.Add(row);
        Console.WriteLine($"{typeof(T).Name} {list.Count}{note}: {JsonSerializer.Serialize(row, print)}");
        return Results.Json(list.Count.ToString());
    }
}

app.MapPost("/api/Message/Insert/{messageType}", (string messageType, Pub_Message row) => Add(messages, row, $" ({messageType})"));
app.MapPost("/api/MessageFile/Insert", (Pub_MessageFile row) => Add(files, row));
app.MapPost("/api/MessageAttachment/Insert", (Pub_MessageAttachment row) => Add(attachments, row));
app.MapPost("/api/MessageUser/Insert", (Pub_MessageUser row) => Add(messageUsers, row));
app.MapPost("/api/File/Upload", async (HttpRequest request) =>
{
    var file = (await request.ReadFormAsync()).Files[0];
    using var data = new MemoryStream();
    await file.CopyToAsync(data);
    lock (messages)
    {
        uploads.Add(data.ToArray());
        var name = $"{uploads.Count}_{file.FileName}";
        Console.WriteLine($"File {name}: {data.Length} bytes");
        return Results.Json(name);
    }
});

app.MapGet("/api/MessageUser/Inbox", (HttpContext context) =>
{
    lock (messages)
    {
        return messageUsers.Where(r => r.MessageUser_UserID == Me(context) && r.MessageUser_Company_Ref == seed.Company_ID).Select(r =>
        {
            var message = messages[(int)r.MessageUser_Message_Ref - 1];
            r.Message_Subject = message.Message_Subject;
            r.Message_Body = message.Message_Body;
            r.Message_UserID = message.Message_UserID;
            r.Message_FileCount = attachments.Count(a => a.MessageAttachment_Messgae_Ref == r.MessageUser_Message_Ref);
            return r;
        }).ToList();
    }
});
app.MapGet("/api/Recipient/Teachers", (HttpContext context) => seed.Classes.Where(c => c.Students.Contains(Me(context)))
    .SelectMany(c => c.Teachers.Select(t => new { User_ID = t.Id, Full_Name = Name(t.Id), Course_Name = t.Course })));
app.MapGet("/api/Recipient/Students", (HttpContext context) => seed.Classes.Where(c => c.Teachers.Any(t => t.Id == Me(context)))
    .SelectMany(c => c.Students.Select(s => new { User_ID = s, Full_Name = Name(s), Course_Name = c.Name })));

app.Run();

record SeedUser(Guid Id, string Name, string Token);
record SeedTeacher(Guid Id, string Course);
record SeedClass(string Name, Guid[] Students, SeedTeacher[] Teachers);
record Seed(long Company_ID, SeedUser[] Users, SeedClass[] Classes);
