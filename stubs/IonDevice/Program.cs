using System;
using System.Threading;

namespace IonDevice
{
	/// <summary>
	/// Starts the stand-in Ion device: dotnet run --project stubs/IonDevice -- &lt;port&gt; [--user U] [--password P]
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
			string username = "admin";
			string password = "admin";
			for (int i = 1; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--user")
				{
					username = args[i + 1];
				}
				else if (args[i] == "--password")
				{
					password = args[i + 1];
				}
			}

			IonDevice device = new IonDevice(port, username, password);
			device.Start();
			Console.WriteLine("Ion device stand-in listening on http://127.0.0.1:{0}/ (Ctrl+C stops it)", port);

			ManualResetEvent stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
			stop.WaitOne();
			device.Stop();
		}
	}
}
