// Stand-in of the dispatch backend (filled by its own issue).
var app = WebApplication.CreateBuilder(args).Build();
app.Run();
