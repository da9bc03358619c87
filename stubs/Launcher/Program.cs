// Stand-in for the phone's screen: launches the app on the device stand-in and shows the top
// WebView's page at http://127.0.0.1:5081/. A script put first in the page's head defines each
// interface the WebView was given; every call is posted to /call and run on the app's object.
// The page reloads when the top activity or its page changes, shows toasts and has a Back control.
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Android;
using Android.Webkit;
using Microsoft.Extensions.FileProviders;

Assembly ess = typeof(ESS_Mobile.Resource).Assembly;
string www = Path.Combine(AppContext.BaseDirectory, "Assets", "www");
const string assets = "file:///android_asset/www/";
var gate = new object();

Device.Launch(ess);
var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
app.Urls.Add("http://127.0.0.1:5081");
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(www) });

string PageKey() => RuntimeHelpers.GetHashCode(Device.Top) + " " + Device.TopWebView?.Url;

string Bridge()
{
    var script = new System.Text.StringBuilder("<script>\n(function () {\nvar page = " + JsonSerializer.Serialize(PageKey()) + ";\n");
    script.Append(@"function call(name, method, args) {
    var x = new XMLHttpRequest();
    x.open('POST', '/call', false);
    x.setRequestHeader('Content-Type', 'application/json');
    x.send(JSON.stringify({ name: name, method: method, args: Array.prototype.slice.call(args) }));
    var answer = JSON.parse(x.responseText);
    check();
    if (answer.error) throw new Error(answer.error);
    return answer.result;
}
function toast(text) {
    var box = document.getElementById('toasts');
    if (!box) {
        box = document.createElement('div');
        box.id = 'toasts';
        box.style.cssText = 'position:fixed;left:10%;right:10%;bottom:24px';
        document.body.appendChild(box);
    }
    var t = document.createElement('div');
    t.textContent = text;
    t.style.cssText = 'margin-top:6px;padding:10px;background:#333;color:#fff;border-radius:16px;text-align:center';
    box.appendChild(t);
    setTimeout(function () { t.remove(); }, 3500);
}
function check() {
    var x = new XMLHttpRequest();
    x.open('GET', '/state?seen=' + (sessionStorage.seen || 0), false);
    x.send();
    var state = JSON.parse(x.responseText);
    if (state.page !== page) { location.reload(); return; }
    sessionStorage.seen = state.count;
    state.toasts.forEach(toast);
}
document.addEventListener('DOMContentLoaded', function () {
    var back = document.createElement('button');
    back.textContent = '\u25C0 Back';
    back.style.cssText = 'position:fixed;top:8px;right:8px';
    back.onclick = function () { fetch('/back', { method: 'POST' }).then(function () { location.reload(); }); };
    document.body.appendChild(back);
    check();
    setInterval(check, 1000);
});
");
    // A real WebView puts each added interface into the page's window itself. Here this script
    // defines one object per interface name, with one function per exported method name, each
    // making a blocking POST to /call. Overloads therefore share one function, and the objects
    // exist only once the script has run.
    foreach (var entry in Device.TopWebView?.JavascriptInterfaces ?? new())
    {
        script.Append("window." + entry.Key + " = {\n");
        foreach (string method in WebView.ExportedMethods(entry.Value).Select(m => m.Name).Distinct())
            script.Append($"    {method}: function () {{ return call('{entry.Key}', '{method}', arguments); }},\n");
        script.Append("};\n");
    }
    return script.Append("})();\n</script>\n").ToString();
}

object Value(JsonElement e) => e.ValueKind switch
{
    JsonValueKind.String => e.GetString(),
    JsonValueKind.Number => e.GetDouble(),
    JsonValueKind.True => true,
    JsonValueKind.False => false,
    _ => null
};

app.MapGet("/", () =>
{
    lock (gate)
    {
        string url = Device.TopWebView?.Url ?? "";
        string file = url.StartsWith(assets) ? Path.Combine(www, url.Substring(assets.Length)) : null;
        if (file == null || !File.Exists(file))
            return Results.Content("<html><head>" + Bridge() + "</head><body><h3>Webpage not available</h3><p>" + url + "</p></body></html>", "text/html", statusCode: 404);
        string html = File.ReadAllText(file);
        int head = html.IndexOf("<head>", StringComparison.OrdinalIgnoreCase);
        return Results.Content(head < 0 ? Bridge() + html : html.Insert(head + "<head>".Length, "\n" + Bridge()), "text/html");
    }
});
app.MapPost("/call", (JsonElement call) =>
{
    lock (gate)
    {
        try
        {
            object[] values = call.GetProperty("args").EnumerateArray().Select(Value).ToArray();
            return Results.Json(new { result = Device.TopWebView.Call(call.GetProperty("name").GetString(), call.GetProperty("method").GetString(), values) });
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            return Results.Json(new { error = e.Message });
        }
    }
});
app.MapGet("/state", (int seen) =>
{
    lock (gate)
        return Results.Json(new { page = PageKey(), count = Device.Toasts.Count, toasts = Device.Toasts.Skip(seen).ToArray() });
});
app.MapPost("/back", () =>
{
    lock (gate)
    {
        Device.Back();
        // A phone leaves the app for its home screen when Back closes the last activity; this
        // launcher starts the app again instead.
        if (Device.Top == null)
            Device.Launch(ess);
    }
});

Console.WriteLine("Open http://127.0.0.1:5081/ (downloads go to " + Device.ExternalStorage + ")");
app.Run();
