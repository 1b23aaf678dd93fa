// Stand-in of the football servers, as a console program: starts the proxy and prints the settings
// that a shell exports to use it.
using System;
using System.Threading;
using FootballServices;

int port = 8099;
string folder = DataSet.DefaultFolder;
for (int i = 0; i + 1 < args.Length; i += 2)
{
	if (args[i] == "--port") port = int.Parse(args[i + 1]);
	else if (args[i] == "--data") folder = args[i + 1];
}

using var server = new ServicesServer(DataSet.Load(folder), port);
Console.WriteLine("Football services stand-in listening on 127.0.0.1:" + server.Port + ". To use it, export:");
Console.WriteLine("export http_proxy=http://127.0.0.1:" + server.Port);
Console.WriteLine("export https_proxy=http://127.0.0.1:" + server.Port);
Console.WriteLine("export SSL_CERT_FILE=" + server.CertificateFile);
Console.Out.Flush();
var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
stop.Wait();
