// Stands in for the game's config server: answers /config with config.json beside the program.
using System;
using System.IO;
using System.Net;

// Serves config.json at /config on loopback; other paths get 404.
int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
HttpListener listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
listener.Start();
Console.WriteLine("Config server listening on http://127.0.0.1:" + port + "/config");
while (true)
{
	HttpListenerContext context = listener.GetContext();
	HttpListenerResponse response = context.Response;
	if (context.Request.Url.AbsolutePath == "/config")
	{
		response.ContentType = "application/json";
		response.OutputStream.Write(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "config.json")));
	}
	else
	{
		response.StatusCode = 404;
	}
	response.Close();
}
