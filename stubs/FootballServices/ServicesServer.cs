// Stand-in of every server the library names (service.example, newsfeed.example,
// www.pushserver.example, api.twitter.com, logs.example): one HTTP proxy on 127.0.0.1 that answers
// for all of them. Plain requests arrive in absolute form; https arrives as CONNECT and is answered
// over TLS with a self-signed certificate for api.twitter.com, made at start and written as PEM.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace FootballServices
{
	public class Request
	{
		public string Host { get; set; }
		public string Path { get; set; }
		public Dictionary<string, string> Query { get; } = new Dictionary<string, string>();
		public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public string Header(string name) => Headers.TryGetValue(name, out var v) ? v : null;

		/// <summary>A parameter the answer needs; its absence answers 400.</summary>
		public string Param(string name) => Query.TryGetValue(name, out var v) ? v : throw new MissingParameterException(name);

		public string Optional(string name) => Query.TryGetValue(name, out var v) ? v : null;
	}

	public class MissingParameterException : Exception
	{
		public MissingParameterException(string name) : base("missing parameter " + name) { }
	}

	public class Reply
	{
		public int Status { get; set; } = 200;
		public string ContentType { get; set; } = "text/plain; charset=utf-8";
		public string Body { get; set; } = "";

		public static Reply Error(int status, string text) => new Reply { Status = status, Body = text };
	}

	public class ServicesServer : IDisposable
	{
		readonly TcpListener listener;
		readonly X509Certificate2 certificate;

		public DataService Data { get; }
		public NewsService News { get; }
		public PushService Push { get; } = new PushService();
		public TwitterService Twitter { get; }
		public LogService Log { get; } = new LogService();

		public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;
		public string CertificateFile { get; }
		public string CertificateThumbprint => certificate.Thumbprint;

		public ServicesServer(DataSet data, int port = 0)
		{
			Data = new DataService(data);
			News = new NewsService(data, Data);
			Twitter = new TwitterService(data);
			certificate = MakeCertificate("api.twitter.com");
			CertificateFile = Path.Combine(Path.GetTempPath(), "footballservices-" + Guid.NewGuid().ToString("N") + ".pem");
			File.WriteAllText(CertificateFile, certificate.ExportCertificatePem());
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Task.Run(AcceptLoop);
		}

		static X509Certificate2 MakeCertificate(string host)
		{
			using var key = RSA.Create(2048);
			var request = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
			var names = new SubjectAlternativeNameBuilder();
			names.AddDnsName(host);
			request.CertificateExtensions.Add(names.Build());
			request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
			using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
			return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
		}

		async Task AcceptLoop()
		{
			while (true)
			{
				TcpClient client;
				try { client = await listener.AcceptTcpClientAsync(); }
				catch (Exception) { return; }
				_ = Task.Run(() => Serve(client));
			}
		}

		async Task Serve(TcpClient client)
		{
			using (client)
			{
				try
				{
					Stream stream = client.GetStream();
					var lines = ReadHead(stream);
					if (lines == null) return;
					var parts = lines[0].Split(' ');
					string host = null;
					if (parts[0] == "CONNECT")
					{
						// Every CONNECT is answered here with TLS under the one certificate made
						// for api.twitter.com, whatever host it names. A real proxy would tunnel
						// to that host instead, and a client that checks names accepts this only
						// for api.twitter.com.
						host = parts[1].Split(':')[0];
						Write(stream, "HTTP/1.1 200 Connection Established\r\n\r\n");
						var ssl = new SslStream(stream);
						await ssl.AuthenticateAsServerAsync(certificate);
						stream = ssl;
						lines = ReadHead(stream);
						if (lines == null) return;
						parts = lines[0].Split(' ');
					}
					var request = Parse(parts[1], lines.Skip(1), host);
					Reply reply;
					try { reply = Dispatch(request); }
					catch (MissingParameterException e) { reply = Reply.Error(400, e.Message); }
					var body = Encoding.UTF8.GetBytes(reply.Body);
					Write(stream, "HTTP/1.1 " + reply.Status + " " + ((HttpStatusCode)reply.Status) + "\r\nContent-Type: " + reply.ContentType
						+ "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
					stream.Write(body, 0, body.Length);
					stream.Flush();
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("footballservices: " + e.Message);
				}
			}
		}

		/// <summary>
		/// Only the request line and headers are read, and any request body is left unread. Serve
		/// closes the connection after one reply, where an HTTP/1.1 server keeps it open for
		/// further requests.
		/// </summary>
		static List<string> ReadHead(Stream stream)
		{
			var lines = new List<string>();
			var line = new StringBuilder();
			int b;
			while ((b = stream.ReadByte()) >= 0)
			{
				if (b == '\n')
				{
					var text = line.ToString().TrimEnd('\r');
					if (text.Length == 0) return lines;
					lines.Add(text);
					line.Clear();
				}
				else line.Append((char)b);
			}
			return null;
		}

		static void Write(Stream stream, string text)
		{
			var bytes = Encoding.ASCII.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}

		static Request Parse(string target, IEnumerable<string> headerLines, string tunnelHost)
		{
			var request = new Request();
			foreach (var line in headerLines)
			{
				int colon = line.IndexOf(':');
				if (colon > 0) request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
			}
			var uri = target.StartsWith("/") ? new Uri("https://" + (tunnelHost ?? request.Header("Host")) + target) : new Uri(target);
			request.Host = uri.Host;
			request.Path = uri.AbsolutePath;
			foreach (var pair in uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				// Uri.UnescapeDataString leaves a plus sign as it is, whereas the query parsing of
				// ASP.NET pages and of PHP reads it as a space.
				var key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
				request.Query[key] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
			}
			return request;
		}

		Reply Dispatch(Request r)
		{
			switch (r.Host + r.Path)
			{
				case "service.example/app/GetDataNew.aspx": return Data.Answer(true, r);
				case "service.example/app/GetData.aspx": return Data.Answer(false, r);
				case "newsfeed.example/api/GetData.aspx": return News.Answer(r);
				case "api.twitter.com/1.1/statuses/user_timeline.json": return Twitter.AnswerJson(r);
				case "api.twitter.com/1/statuses/user_timeline.xml": return Twitter.AnswerXml(r);
				case "logs.example/tmp/ipadlog.php": return Log.Answer(r);
			}
			if (r.Host == "www.pushserver.example" && r.Path.StartsWith("/push/")) return Push.Answer(r.Path.Substring(6), r);
			return Reply.Error(404, "no such page");
		}

		public void Dispose()
		{
			listener.Stop();
			File.Delete(CertificateFile);
		}
	}
}
