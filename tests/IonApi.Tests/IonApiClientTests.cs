using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IonApi;
using Xunit;

namespace IonApi.Tests
{
	/// <summary>
	/// One test a job of IonApiClient, against the stand-in device on a free 127.0.0.1 port.
	/// </summary>
	public class IonApiClientTests : IDisposable
	{
		#region IonApiClientTests:Members

		private readonly IonDevice.IonDevice m_Device;
		private readonly ushort m_Port;
		private readonly IonApiClient m_Client;

		#endregion

		#region IonApiClientTests:Helpers

		public IonApiClientTests()
		{
			// A free port per test, so tests do not share a device or its state.
			m_Port = (ushort)CraftedAnswerTests.FreePort();
			m_Device = new IonDevice.IonDevice(m_Port, "admin", "admin");
			m_Device.Start();
			m_Client = this.NewClient();
		}

		private IonApiClient NewClient()
		{
			IonApiClient client = new IonApiClient();
			client.DevicePort = m_Port;
			return client;
		}

		/// <summary>
		/// The value that a fresh client reads from the device.
		/// </summary>
		private string DeviceValue(string name)
		{
			// A new client each call, so the value comes from the device and not from edits held
			// in the test's own client.
			IonApiClient reader = this.NewClient();
			Assert.Equal(IonApiCallStatus.Completed, reader.ParamList(name));
			return reader[name];
		}

		public void Dispose()
		{
			m_Client.CancelEvents();
			m_Device.Stop();
		}

		#endregion

		#region IonApiClientTests:configuration.ion

		[Fact]
		public void ParamListLoadsTheFilteredAttributes()
		{
			int resets = 0;
			// Counts only Reset notifications; one ParamList must raise exactly one.
			m_Client.CollectionChanged += (sender, e) => resets += e.Action == NotifyCollectionChangedAction.Reset ? 1 : 0;

			Assert.Equal(IonApiCallStatus.Completed, m_Client.ParamList("osSetup.OsRegionValue,audioMixer*"));

			Assert.Equal(1, resets);
			// Sorted, so the check does not depend on the order of the dictionary.
			Assert.Equal(new[] { "audioMixer.InputSettings.Gain", "audioMixer.InputSettings.Mute", "osSetup.OsRegionValue" },
				m_Client.IonAttributes.Keys.OrderBy(k => k));
			IonApiAttribute gain = m_Client.IonAttributes["audioMixer.InputSettings.Gain"];
			Assert.Equal("audioMixer.InputSettings", gain.ComponentName);
			Assert.Equal("0", gain.Value);
			Assert.Equal("dB", gain.MeasuringUnit);
			// The attribute's own separator, and the comma where it names none.
			Assert.Equal(new List<string> { "Europe, Berlin", "America, New York", "Asia, Tokyo" }, m_Client.AttributePossibleValues("osSetup.OsRegionValue"));
			Assert.Equal(new List<string> { "on", "off" }, m_Client.AttributePossibleValues("audioMixer.InputSettings.Mute"));

			TaskCompletionSource<IonApiCallStatus> done = new TaskCompletionSource<IonApiCallStatus>();
			m_Client.ParamListAsyncComplete += status => done.TrySetResult(status);
			// The async call replaces the attributes with the ntpClient ones; the read below gets
			// the factory value.
			m_Client.ParamListAsync("ntpClient*");
			Assert.Equal(IonApiCallStatus.Completed, CraftedAnswerTests.Wait(done));
			Assert.Equal("pool.ntp.org", m_Client["ntpClient.PrimaryServerAddress"]);
		}

		[Fact]
		public void SetParamsSendsChangedValuesButNotRegisteredOnes()
		{
			// Loads every attribute so that the indexer below sets names the client already holds.
			m_Client.ParamList("");
			string changed = null;
			// PropertyChanged carries the attribute's full name.
			m_Client.PropertyChanged += (sender, e) => changed = e.PropertyName;
			int resets = 0;
			m_Client.CollectionChanged += (sender, e) => resets += e.Action == NotifyCollectionChangedAction.Reset ? 1 : 0;

			m_Client["ntpClient.PrimaryServerAddress"] = "ntp.example.org";
			Assert.Equal("ntpClient.PrimaryServerAddress", changed);
			m_Client["audioMixer.InputSettings.Gain"] = "-6";
			// A registered attribute raises one Reset, has no possible values, and is not sent by
			// SetParams, so the device keeps "true" although the name exists there.
			m_Client.RegisterAttribute("ntpClient.Enabled", "ntpClient", "false");
			Assert.Equal(1, resets);
			Assert.Empty(m_Client.AttributePossibleValues("ntpClient.Enabled"));
			m_Client["ntpClient.Enabled"] = "false";

			Assert.Equal(IonApiCallStatus.Completed, m_Client.SetParams(""));

			Assert.Equal("ntp.example.org", this.DeviceValue("ntpClient.PrimaryServerAddress"));
			Assert.Equal("-6", this.DeviceValue("audioMixer.InputSettings.Gain"));
			Assert.Equal("true", this.DeviceValue("ntpClient.Enabled"));
		}

		[Fact]
		public void ReloadParamsBringsBackTheSavedValue()
		{
			m_Client.ParamList("");
			m_Client["ntpClient.PrimaryServerAddress"] = "saved.example.org";
			m_Client.SetParams("");
			Assert.Equal(IonApiCallStatus.Completed, m_Client.SaveParams());
			m_Client.ParamList("");
			m_Client["ntpClient.PrimaryServerAddress"] = "unsaved.example.org";
			m_Client.SetParams("");

			Assert.Equal(IonApiCallStatus.Completed, m_Client.ReloadParams());

			Assert.Equal("saved.example.org", this.DeviceValue("ntpClient.PrimaryServerAddress"));
		}

		[Fact]
		public void ResetParamsKeepsTheNetworkSettingsUnlessAppliedToNetwork()
		{
			m_Client.ParamList("");
			m_Client["ntpClient.PrimaryServerAddress"] = "ntp.example.org";
			m_Client["networkSettings.HostName"] = "studio";
			m_Client.SetParams("");

			Assert.Equal(IonApiCallStatus.Completed, m_Client.ResetParams(false));
			Assert.Equal("pool.ntp.org", this.DeviceValue("ntpClient.PrimaryServerAddress"));
			Assert.Equal("studio", this.DeviceValue("networkSettings.HostName"));

			Assert.Equal(IonApiCallStatus.Completed, m_Client.ResetParams(true));
			// With applytonetwork the host name also returns to its factory value.
			Assert.Equal("ion", this.DeviceValue("networkSettings.HostName"));
		}

		#endregion

		#region IonApiClientTests:media.ion

		[Fact]
		public void DisplayOutputSnapshotComesBackAsSet()
		{
			byte[] image = { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };
			byte[] buffer;

			Assert.Equal(IonApiCallStatus.Completed, m_Client.SetDisplayOutputSnapshot("DVI-0:0", image));
			Assert.Equal(IonApiCallStatus.Completed, m_Client.GetDisplayOutputSnapshot("DVI-0:0", out buffer));
			Assert.Equal(image, buffer);

			Assert.Equal(IonApiCallStatus.Error, m_Client.GetDisplayOutputSnapshot("DVI-1:0", out buffer));
			Assert.Null(buffer);
		}

		[Fact]
		public void SelectedTileSnapshotComesBackAsSetAsync()
		{
			byte[] image = { 0xFF, 0xD8, 4, 5, 6, 0xFF, 0xD9 };
			TaskCompletionSource<IonApiCallStatus> set = new TaskCompletionSource<IonApiCallStatus>();
			TaskCompletionSource<byte[]> get = new TaskCompletionSource<byte[]>();
			m_Client.SetSelectedTileSnapshotAsyncComplete += status => set.TrySetResult(status);
			m_Client.GetSelectedTileSnapshotAsyncComplete += (status, buffer) => get.TrySetResult(buffer);

			m_Client.SetSelectedTileSnapshotAsync(image);
			// Waiting for the set before starting the get keeps the get from reaching the device
			// first and finding no snapshot.
			Assert.Equal(IonApiCallStatus.Completed, CraftedAnswerTests.Wait(set));
			m_Client.GetSelectedTileSnapshotAsync();

			Assert.Equal(image, CraftedAnswerTests.Wait(get));
		}

		#endregion

		#region IonApiClientTests:dnetwork.ion

		[Fact]
		public void CheckInKeepsEachContentUnderItsName()
		{
			string file = Path.Combine(Path.GetTempPath(), "checkin-" + Guid.NewGuid().ToString("N") + ".txt");
			File.WriteAllText(file, "file content");
			try
			{
				TaskCompletionSource<IonApiCallStatus> done = null;
				// One handler for the three calls; done is replaced before each call, so each
				// completion lands on its own source.
				m_Client.CheckInContentAsyncComplete += status => done.TrySetResult(status);

				done = new TaskCompletionSource<IonApiCallStatus>();
				m_Client.CheckInContentAsync("a.bin", new byte[] { 1, 2, 3 }, true);
				Assert.Equal(IonApiCallStatus.Completed, CraftedAnswerTests.Wait(done));
				done = new TaskCompletionSource<IonApiCallStatus>();
				m_Client.CheckInContentAsync("b.xml", "<b>x</b>", "text/xml", false);
				Assert.Equal(IonApiCallStatus.Completed, CraftedAnswerTests.Wait(done));
				done = new TaskCompletionSource<IonApiCallStatus>();
				m_Client.CheckInFileAsync(file, true);
				Assert.Equal(IonApiCallStatus.Completed, CraftedAnswerTests.Wait(done));

				Assert.Equal(new byte[] { 1, 2, 3 }, m_Device.CheckedIn["a.bin"].Item1);
				Assert.True(m_Device.CheckedIn["a.bin"].Item2);
				Assert.Equal("<b>x</b>", Encoding.UTF8.GetString(m_Device.CheckedIn["b.xml"].Item1));
				Assert.False(m_Device.CheckedIn["b.xml"].Item2);
				Assert.Equal("file content", Encoding.UTF8.GetString(m_Device.CheckedIn[Path.GetFileName(file)].Item1));
			}
			finally
			{
				File.Delete(file);
			}
		}

		#endregion

		#region IonApiClientTests:system.ion

		[Fact]
		public void SysInfoReportsTheCurrentValues()
		{
			m_Client.ParamList("");
			m_Client["networkSettings.HostName"] = "studio";
			m_Client.SetParams("");
			string filename;
			byte[] buffer;

			Assert.Equal(IonApiCallStatus.Completed, m_Client.SysInfo(out filename, out buffer));

			Assert.Equal("sysinfo.txt", filename);
			Assert.Contains("networkSettings.HostName = studio", Encoding.UTF8.GetString(buffer));
		}

		[Fact]
		public void EventsReportsAChangedSubscribedParameter()
		{
			TaskCompletionSource<IonApiCallStatus> started = new TaskCompletionSource<IonApiCallStatus>();
			TaskCompletionSource<IonApiEvent> received = new TaskCompletionSource<IonApiEvent>();
			// Waiting for EventsComplete makes the parameter change happen after the stream is
			// open.
			m_Client.EventsComplete += status => started.TrySetResult(status);
			m_Client.EventsReceived += (status, ev) =>
			{
				// Reports without an event, such as the final status, are ignored.
				if (ev != null)
				{
					received.TrySetResult(ev);
				}
			};

			// Subscribes to names starting with ntpClient, with a 1 s heartbeat.
			m_Client.Events(new List<string> { "ntpClient" }, 1);
			Assert.Equal(IonApiCallStatus.Completed, CraftedAnswerTests.Wait(started));
			IonApiClient writer = this.NewClient();
			writer.ParamList("");
			// The host name is outside the subscription, so only the ntpClient change yields an
			// event.
			writer["networkSettings.HostName"] = "studio";
			writer["ntpClient.PrimaryServerAddress"] = "ntp.example.org";
			writer.SetParams("");

			IonApiEvent changed = CraftedAnswerTests.Wait(received);
			Assert.Equal("ntpClient", changed.Source);
			Assert.Equal("paramchanged", changed.Type);
			Assert.True(Math.Abs((DateTime.Now - changed.Timestamp).TotalMinutes) < 1);
			// The event's inner XML is the attribute element with its short name, the part after
			// the last dot.
			Assert.Equal("<attribute name=\"PrimaryServerAddress\">ntp.example.org</attribute>", changed.InnerXml);
		}

		[Fact]
		public void OemPackageIsAddedThenRemovedOnce()
		{
			string file = Path.Combine(Path.GetTempPath(), "oem-" + Guid.NewGuid().ToString("N") + ".zip");
			File.WriteAllBytes(file, new byte[] { 80, 75, 3, 4 });
			try
			{
				TaskCompletionSource<IonApiCallStatus> done = null;
				m_Client.OemPackageAsyncComplete += status => done.TrySetResult(status);

				done = new TaskCompletionSource<IonApiCallStatus>();
				// Adds the package, sending 12345 as its id.
				m_Client.OemPackageAsync(file, true, 12345);
				Assert.Equal(IonApiCallStatus.Completed, CraftedAnswerTests.Wait(done));
				done = new TaskCompletionSource<IonApiCallStatus>();
				m_Client.OemPackageAsync(null, false, 0);
				Assert.Equal(IonApiCallStatus.Completed, CraftedAnswerTests.Wait(done));
				done = new TaskCompletionSource<IonApiCallStatus>();
				m_Client.OemPackageAsync(null, false, 0);
				Assert.Equal(IonApiCallStatus.Error, CraftedAnswerTests.Wait(done));
			}
			finally
			{
				File.Delete(file);
			}
		}

		#endregion

		#region IonApiClientTests:Errors

		[Fact]
		public void CredentialsAreChecked()
		{
			m_Client.Password = "wrong";
			Assert.Equal(IonApiCallStatus.Error, m_Client.ParamList(""));

			m_Client.Password = "";
			// An empty password throws before any answer is reported.
			Assert.Throws<ArgumentException>(() => m_Client.ParamList(""));
		}

		#endregion
	}
}
