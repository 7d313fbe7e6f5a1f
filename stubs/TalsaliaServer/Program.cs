// Stands in for the Talsalia app's back end (server list, app.php, photo uploads and images), which cannot
// be had: a small working replacement on loopback, with its state in memory and SMS printed on the console.
// Usage: dotnet run --project stubs/TalsaliaServer -- http://127.0.0.1:5080
using TalsaliaServer;

string baseUrl = (args.Length > 0 ? args[0] : "http://127.0.0.1:5080").TrimEnd('/');
using var server = new Server(baseUrl);
server.Start();
Console.WriteLine($"Talsalia stand-in server listening on {baseUrl}");
Console.WriteLine($"Server list: {baseUrl}/serverlist.json");
var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
stop.Wait();
