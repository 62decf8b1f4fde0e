// Stand-in for the game's server, which can't be had here: POST /api/Player/Register answers 200
// for a ConfirmationCode in its set of paid codes and 402 for any other. The set starts empty;
// nothing but a test's own call adds to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;

public class PlayerServer
{
    public readonly HashSet<string> PaidCodes = new HashSet<string>();
    readonly HttpListener listener = new HttpListener();

    public PlayerServer(int port) {
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
    }

    public async Task Serve() {
        while (true) {
            HttpListenerContext context = await listener.GetContextAsync();
            string code = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd())["ConfirmationCode"];
            string answer = "Confirmation code " + code + " is not paid.";
            if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath != "/api/Player/Register") {
                context.Response.StatusCode = 404;
                answer = "Not found.";
            }
            else if (PaidCodes.Contains(code)) {
                answer = "Registered.";
            }
            else {
                context.Response.StatusCode = 402;
            }
            byte[] body = Encoding.UTF8.GetBytes(answer);
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    static void Main(string[] args) {
        PlayerServer server = new PlayerServer(int.Parse(args[0]));
        Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/api/Player/Register");
        server.Serve().Wait();
    }
}
