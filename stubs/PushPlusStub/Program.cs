// Stand-in for the PushPlus send service, for local runs only: an HttpListener on 127.0.0.1 at the
// port given as the first argument (default 8765). It takes the program's POST of JSON
// {"token","title","content"}, answers {"code":200,"msg":...,"data":<new message id>} when token and
// content are present and {"code":400,...} when not, and prints each accepted message. Nothing is
// sent anywhere.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;

int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
HttpListener listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
listener.Start();
Console.WriteLine("PushPlus stand-in on http://127.0.0.1:" + port + "/send");

while (true)
{
    HttpListenerContext ctx = listener.GetContext();
    string token = "", title = "", content = "";
    try
    {
        using JsonDocument doc = JsonDocument.Parse(new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd());
        token = Field(doc.RootElement, "token");
        title = Field(doc.RootElement, "title");
        content = Field(doc.RootElement, "content");
    }
    catch (JsonException) { }

    object answer;
    if (ctx.Request.HttpMethod != "POST" || token.Length == 0 || content.Length == 0)
        answer = new { code = 400, msg = "token和content不能为空", data = (string)null };
    else
    {
        string id = Guid.NewGuid().ToString("N");
        Console.WriteLine("[" + DateTime.Now.ToString("HH:mm:ss") + "] push " + id + " token=" + token + " title=" + title + " content=" + content.Replace("\n", " / "));
        answer = new { code = 200, msg = "请求成功", data = id };
    }
    byte[] body = JsonSerializer.SerializeToUtf8Bytes(answer);
    ctx.Response.ContentType = "application/json; charset=utf-8";
    ctx.Response.OutputStream.Write(body, 0, body.Length);
    ctx.Response.Close();
}

static string Field(JsonElement root, string name)
{
    return root.ValueKind == JsonValueKind.Object && root.TryGetProperty(name, out JsonElement v) && v.ValueKind == JsonValueKind.String
        ? v.GetString() : "";
}
