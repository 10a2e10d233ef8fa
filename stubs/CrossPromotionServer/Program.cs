// Replaces the studio's cross-promotion server (www.gamestudio.example/interchange/crosspromotion/).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;

public static class Server
{
	const string host = "www.gamestudio.example";
	const string prefix = "/interchange/crosspromotion/";

	static void Main(string[] args)
	{
		var listener = Start(args.Length > 0 ? int.Parse(args[0]) : 8642);
		Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
		Thread.Sleep(Timeout.Infinite);
	}

	/// <summary>Serves on 127.0.0.1 until Stop(); port 0 takes a free one (read it from LocalEndpoint).</summary>
	public static TcpListener Start(int port)
	{
		var listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		new Thread(() =>
		{
			try
			{
				while (true)
				{
					var client = listener.AcceptTcpClient();
					ThreadPool.QueueUserWorkItem(_ => answer(client));
				}
			}
			catch (Exception)
			{
			}
		}) { IsBackground = true }.Start();
		return listener;
	}

	static void answer(TcpClient client)
	{
		try
		{
			using (client)
			{
				client.ReceiveTimeout = 5000;
				var stream = client.GetStream();
				var reader = new StreamReader(stream, Encoding.ASCII);
				var request = (reader.ReadLine() ?? "").Split(' ');
				while (!string.IsNullOrEmpty(reader.ReadLine()))
				{
				}
				byte[] body = null;
				var type = "text/xml; charset=utf-8";
				// Origin-form (/path) resolves against the studio's address; absolute-form (through the proxy setting) keeps its own.
				if (request.Length == 3 && request[0] == "GET" && Uri.TryCreate(new Uri("http://" + host), request[1], out var uri) && uri.Host == host)
				{
					var path = uri.AbsolutePath;
					if (path == prefix + "xml/")
					{
						var query = HttpUtility.ParseQueryString(uri.Query);
						body = config(query["app"], query["type"]);
					}
					else if (path.StartsWith(prefix + "images/") && path.EndsWith(".png"))
					{
						var name = path.Substring(prefix.Length + 7);
						var file = Path.Combine(AppContext.BaseDirectory, name);
						if (name == Path.GetFileName(name) && File.Exists(file))
						{
							body = File.ReadAllBytes(file);
							type = "image/png";
						}
					}
				}
				var status = body != null ? "200 OK" : "404 Not Found";
				if (body == null)
				{
					body = Encoding.ASCII.GetBytes("not found\n");
					type = "text/plain";
				}
				stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: " + type + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
				stream.Write(body);
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>The crossPromotion element of crosspromotion.xml for that platform, made out for that app; null when there is none.</summary>
	static byte[] config(string app, string platform)
	{
		var doc = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "crosspromotion.xml"));
		foreach (var p in doc.Root.Elements("platform"))
		{
			if (app != null && Array.IndexOf(((string)p.Attribute("types")).Split(' '), platform) >= 0)
			{
				return Encoding.UTF8.GetBytes(p.Element("crossPromotion").ToString().Replace("{app}", app));
			}
		}
		return null;
	}
}
