// Stand-in of the dispatch backend: starts it on the --urls address and feeds standard-input lines to the dispatcher's console.
using Backend;

var url = "http://127.0.0.1:5080";
for (var i = 0; i < args.Length; i++)
{
    if (args[i] == "--urls" && i + 1 < args.Length) url = args[++i];
    else if (args[i].StartsWith("--urls=")) url = args[i]["--urls=".Length..];
}

await using var host = await BackendHost.StartAsync(url.Split(';')[0]);
host.State.Line += Console.WriteLine;
Console.WriteLine($"Dispatch backend stand-in on {host.Url} (identity, registration, API, hub /devices-hub). Type help; quit to stop.");

// Once standard input ends (e.g. started in the background), the server runs on until Ctrl+C.
string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim() is "quit" or "exit") return;
    Console.Write(host.Console(line));
}
await host.WaitForShutdownAsync();
