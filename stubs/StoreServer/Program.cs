// A stand-in for the three stores that the plug-in asks (Google Play's search and details pages,
// the App Store's lookup, the Amazon Appstore's page), not those stores: it answers on
// 127.0.0.1:PORT from APPS_FILE, a line per published app "BUNDLE_ID VERSION TRACK_ID", read again
// at each request so that a version can be changed between runs.
// dotnet run --project stubs/StoreServer -- PORT APPS_FILE
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;

int port = int.Parse(args[0]);
string appsFile = args[1];
HttpListener listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
listener.Start();
Console.WriteLine("Store listening on http://127.0.0.1:" + port + " with " + appsFile);

while (true)
{
    HttpListenerContext context = listener.GetContext();
    string[][] apps = File.ReadAllLines(appsFile)
        .Select(line => line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
        .Where(fields => fields.Length == 3)
        .ToArray();
    string path = context.Request.Url.AbsolutePath;
    Func<string, string[]> app = key => apps.FirstOrDefault(fields => fields[0] == context.Request.QueryString[key]);
    string body = null;
    if (path == "/store/search")
    {
        string query = context.Request.QueryString["q"] ?? "";
        body = "<html><body>" + string.Concat(apps.Where(fields => fields[0].Contains(query))
            .Select(fields => "<div data-docid=\"" + fields[0] + "\"></div>")) + "</body></html>";
    }
    else if (path == "/store/apps/details" && app("id") != null)
    {
        body = "<html><body><div class=\"content\" itemprop=\"softwareVersion\">" + app("id")[1] + "</div></body></html>";
    }
    else if (path == "/lookup")
    {
        var results = apps.Where(fields => fields[0] == context.Request.QueryString["bundleId"])
            .Select(fields => new { version = fields[1], trackId = long.Parse(fields[2]) }).ToArray();
        body = JsonSerializer.Serialize(new { resultCount = results.Length, results });
    }
    else if (path == "/gp/mas/dl/android" && app("p") != null)
    {
        body = "<html><body><ul><li><strong>Version:</strong>" + app("p")[1] + "</li></ul></body></html>";
    }
    context.Response.StatusCode = body == null ? 404 : 200;
    byte[] bytes = Encoding.UTF8.GetBytes(body ?? "Not Found");
    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
    context.Response.Close();
    Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " -> " + context.Response.StatusCode);
}
