using System;
using System.Net;
using IonApi;

namespace IonApiExample
{
	/// <summary>
	/// Reads the device's parameters, changes one and reads it back:
	/// dotnet run --project examples/IonApiExample -- &lt;address&gt; &lt;port&gt;
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			IonApiClient client = new IonApiClient();
			client.DeviceAddress = IPAddress.Parse(args[0]);
			client.DevicePort = ushort.Parse(args[1]);

			if (client.ParamList("") != IonApiCallStatus.Completed)
			{
				Console.WriteLine("ParamList failed");
				return 1;
			}
			foreach (IonApiAttribute attr in client.IonAttributes.Values)
			{
				Console.WriteLine(attr.ComponentName + "/" + attr.Name + ": " + attr.Value);
			}

			// Change one value through the indexer and send it to the device.
			client["ntpClient.PrimaryServerAddress"] = "ntp.example.org";
			Console.WriteLine("SetParams: " + client.SetParams(""));

			// A second ParamList reads the value back from the device.
			client.ParamList("ntpClient.PrimaryServerAddress");
			Console.WriteLine("Read back ntpClient.PrimaryServerAddress: " + client["ntpClient.PrimaryServerAddress"]);
			return 0;
		}
	}
}
