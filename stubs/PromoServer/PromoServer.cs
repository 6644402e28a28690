// Stand-in for the promotion server (not its code), bound to 127.0.0.1 and serving a data folder:
//   POST /api/v2/campaigns/placements  the config of the form's appId, from DATA/configs/APPID.json,
//                                      as {"success":true,"results":...}; {"success":false} for none
//   POST /api/v2/campaigns/impression  and /api/v2/campaigns/click (the config's link_impression and
//                                      link_click): records the placement ids, answers {"success":true}
//   GET  /media/NAME                   DATA/media/NAME, 404 when missing
//   GET  anything else                 200 (an app's link or impression_link)
// Each request prints one line: host asked for, method, path with query, and form fields.
// Left out: campaigns, targeting, statistics, authentication and HTTPS.
// Usage: PromoServer PORT DATA_DIR (port 0 takes a free one; the first line printed names it).
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

public class PromoServer
{
    public record Request(string Host, string Method, string Path, Dictionary<string, string> Form);

    public readonly List<Request> Requests = new List<Request>();
    public string DataDir;
    public int Port;
    private WebApplication app;

    public static PromoServer Start(int port, string dataDir)
    {
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls("http://127.0.0.1:" + port);
        PromoServer server = new PromoServer { DataDir = dataDir, app = builder.Build() };
        server.app.Run(server.Handle);
        server.app.Start();
        server.Port = new Uri(server.app.Urls.First()).Port;
        Console.WriteLine("PromoServer listening on 127.0.0.1:" + server.Port + ", data " + dataDir);
        return server;
    }

    public void Stop()
    {
        app.StopAsync().Wait();
    }

    public List<Request> Seen(string path)
    {
        lock (Requests)
        {
            return Requests.Where(r => r.Path == path).ToList();
        }
    }

    private async Task Handle(HttpContext context)
    {
        HttpRequest request = context.Request;
        Dictionary<string, string> form = request.HasFormContentType
            ? (await request.ReadFormAsync()).ToDictionary(f => f.Key, f => f.Value.ToString())
            : new Dictionary<string, string>();
        string path = request.Path.Value;
        lock (Requests)
        {
            Requests.Add(new Request(request.Host.Value, request.Method, path + request.QueryString, form));
        }
        Console.WriteLine("[PromoServer] " + request.Host + " " + request.Method + " " + path + request.QueryString + " " + string.Join("&", form.Select(f => f.Key + "=" + f.Value)));

        if (request.Method == "POST" && path == "/api/v2/campaigns/placements")
        {
            string config = Path.Combine(DataDir, "configs", (int.TryParse(form.GetValueOrDefault("appId"), out int appId) ? appId : 0) + ".json");
            await context.Response.WriteAsync(File.Exists(config) ? "{\"success\":true,\"results\":" + File.ReadAllText(config) + "}" : "{\"success\":false}");
        }
        else if (request.Method == "POST" && (path == "/api/v2/campaigns/impression" || path == "/api/v2/campaigns/click"))
        {
            await context.Response.WriteAsync("{\"success\":true}");
        }
        else if (request.Method == "GET" && path.StartsWith("/media/"))
        {
            string file = Path.Combine(DataDir, "media", Path.GetFileName(path));
            if (File.Exists(file))
            {
                await context.Response.SendFileAsync(Path.GetFullPath(file));
            }
            else
            {
                context.Response.StatusCode = 404;
            }
        }
        else if (request.Method != "GET")
        {
            context.Response.StatusCode = 404;
        }
    }

    public static void Main(string[] args)
    {
        PromoServer server = Start(int.Parse(args[0]), args[1]);
        server.app.WaitForShutdown();
    }
}
