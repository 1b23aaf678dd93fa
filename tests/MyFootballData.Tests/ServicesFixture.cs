using System;
using System.Net;
using System.Threading;
using FootballServices;
using Xunit;

namespace MyFootballData.Tests
{
	/// <summary>
	/// Starts the services stand-in once per run, on a free port, and points the process's proxy
	/// setting at it, accepting exactly its certificate for the TLS host.
	/// </summary>
	public class ServicesFixture : IDisposable
	{
		readonly IWebProxy proxy = WebRequest.DefaultWebProxy;

		public ServicesServer Server { get; } = new ServicesServer(DataSet.Load(DataSet.DefaultFolder));

		public ServicesFixture()
		{
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Server.Port);
			ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
				certificate != null && certificate.GetCertHashString() == Server.CertificateThumbprint;
		}

		public void Dispose()
		{
			WebRequest.DefaultWebProxy = proxy;
			ServicePointManager.ServerCertificateValidationCallback = null;
			Server.Dispose();
		}

		/// <summary>Subscribes, starts the job, and waits for the event; false when it doesn't come.</summary>
		public static bool Raised(Action<EventHandler> subscribe, Action start, int milliseconds = 10000)
		{
			var done = new ManualResetEventSlim();
			subscribe((sender, e) => done.Set());
			start();
			return done.Wait(milliseconds);
		}

		/// <summary>Like Raised, with a wrong secret, so the data service refuses the request.</summary>
		public static bool RaisedWhenRefused(Action<EventHandler> subscribe, Action start)
		{
			var password = Configuration.password;
			Configuration.password = "not the secret";
			try
			{
				return Raised(subscribe, start);
			}
			finally
			{
				Configuration.password = password;
			}
		}
	}

	[CollectionDefinition("Process-wide settings", DisableParallelization = true)]
	public class ProcessWideSettings : ICollectionFixture<ServicesFixture> { }
}
