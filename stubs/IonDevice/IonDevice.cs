// Stand-in for the Ion device. These machines have no device, so this small HTTP server answers
// the requests that IonApiClient sends (configuration.ion, media.ion, dnetwork.ion, system.ion)
// from state that it keeps in memory. It is not the device's firmware.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace IonDevice
{
	/// <summary>
	/// Stand-in for the Ion device: an HttpListener on 127.0.0.1 with Basic authentication that
	/// keeps parameters, snapshots, checked-in content and the OEM package in memory.
	/// </summary>
	public class IonDevice
	{
		#region IonDevice:Members

		/// <summary>
		/// The component whose values a reset keeps unless it applies to the network.
		/// </summary>
		private const string NETWORK_COMPONENT = "networkSettings.";
		private const string EVENT_BOUNDARY = "ionevents";
		private const string XML_DECLARATION = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";

		private readonly HttpListener m_Listener = new HttpListener();
		private readonly int m_Port;
		private readonly string m_Username;
		private readonly string m_Password;
		private readonly object m_Lock = new object();

		// The factory parameters as read from the data file; they also give the shape of a
		// paramlist answer.
		private readonly XElement m_Factory;
		private Dictionary<string, string> m_Current;
		private Dictionary<string, string> m_Saved;

		private readonly Dictionary<string, byte[]> m_OutputSnapshots = new Dictionary<string, byte[]>();
		private byte[] m_SelectedTileSnapshot = null;
		private Tuple<string, byte[], string> m_OemPackage = null;

		// Each open event stream: its subscribed names and the parts waiting to be sent.
		private readonly List<Tuple<List<string>, BlockingCollection<string>>> m_Subscribers = new List<Tuple<List<string>, BlockingCollection<string>>>();

		#endregion

		#region IonDevice:Constructors

		public IonDevice(int port, string username, string password)
		{
			m_Port = port;
			m_Username = username;
			m_Password = password;
			m_Factory = XElement.Load(Path.Combine(AppContext.BaseDirectory, "FactoryParams.xml"));
			m_Current = this.FactoryValues();
			m_Saved = new Dictionary<string, string>(m_Current);
		}

		#endregion

		#region IonDevice:Properties

		/// <summary>
		/// Content checked in through dnetwork.ion, by name, with its public flag.
		/// </summary>
		public ConcurrentDictionary<string, Tuple<byte[], bool>> CheckedIn { get; } = new ConcurrentDictionary<string, Tuple<byte[], bool>>();

		#endregion

		#region IonDevice:Methods

		public void Start()
		{
			m_Listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", m_Port));
			// HttpListener challenges a request without credentials with a 401 itself.
			m_Listener.AuthenticationSchemes = AuthenticationSchemes.Basic;
			m_Listener.Start();
			Task.Run(this.AcceptRequests);
		}

		public void Stop()
		{
			lock (m_Lock)
			{
				foreach (var subscriber in m_Subscribers)
				{
					subscriber.Item2.CompleteAdding();
				}
			}
			m_Listener.Close();
		}

		private async Task AcceptRequests()
		{
			while (m_Listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await m_Listener.GetContextAsync();
				}
				catch (Exception)
				{
					// The listener was stopped.
					return;
				}
				// An event stream keeps its thread for as long as it is open.
				_ = Task.Factory.StartNew(() => this.HandleRequest(context), TaskCreationOptions.LongRunning);
			}
		}

		private void HandleRequest(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			HttpListenerResponse response = context.Response;
			try
			{
				HttpListenerBasicIdentity identity = context.User == null ? null : context.User.Identity as HttpListenerBasicIdentity;
				if (identity == null || identity.Name != m_Username || identity.Password != m_Password)
				{
					this.SendStatus(response, 401);
					return;
				}

				string module = request.Url.AbsolutePath.Replace("/services/", "");
				string command = request.QueryString["sel"] ?? request.QueryString["action"];
				switch (module + "/" + command)
				{
					case "configuration.ion/paramlist":
						lock (m_Lock)
						{
							this.SendXml(response, true, this.ParamList(request.QueryString["params"] ?? ""));
						}
						break;
					case "configuration.ion/setparams":
						this.SendXml(response, this.SetParams(XElement.Load(request.InputStream)), null);
						break;
					case "configuration.ion/saveparams":
						lock (m_Lock)
						{
							m_Saved = new Dictionary<string, string>(m_Current);
						}
						this.SendXml(response, true, null);
						break;
					case "configuration.ion/reloadparams":
						this.ChangeParams(new Dictionary<string, string>(m_Saved));
						this.SendXml(response, true, null);
						break;
					case "configuration.ion/resetparams":
						Dictionary<string, string> factory = this.FactoryValues();
						if (request.QueryString["applytonetwork"] != "true")
						{
							foreach (string name in factory.Keys.Where(n => n.StartsWith(NETWORK_COMPONENT)).ToList())
							{
								factory[name] = m_Current[name];
							}
						}
						this.ChangeParams(factory);
						lock (m_Lock)
						{
							m_Saved = new Dictionary<string, string>(factory);
						}
						this.SendXml(response, true, null);
						break;
					case "media.ion/setdisplayoutputsnapshot":
						lock (m_Lock)
						{
							m_OutputSnapshots[request.QueryString["output"] ?? ""] = this.ReadBody(request.InputStream);
						}
						this.SendXml(response, true, null);
						break;
					case "media.ion/getdisplayoutputsnapshot":
						byte[] snapshot;
						lock (m_Lock)
						{
							m_OutputSnapshots.TryGetValue(request.QueryString["output"] ?? "", out snapshot);
						}
						this.SendBytes(response, "image/jpeg", snapshot, null);
						break;
					case "media.ion/setselectedtilesnapshot":
						m_SelectedTileSnapshot = this.ReadBody(request.InputStream);
						this.SendXml(response, true, null);
						break;
					case "media.ion/getselectedtilesnapshot":
						this.SendBytes(response, "image/jpeg", m_SelectedTileSnapshot, null);
						break;
					case "dnetwork.ion/checkin":
						this.CheckIn(request, response);
						break;
					case "system.ion/sysinfo":
						this.SendBytes(response, "application/octet-stream", Encoding.UTF8.GetBytes(this.SysInfo()), "sysinfo.txt");
						break;
					case "system.ion/events":
						this.Events(request, response);
						break;
					case "system.ion/oempackage":
						this.OemPackage(request, response);
						break;
					default:
						this.SendStatus(response, 404);
						break;
				}
			}
			catch (Exception)
			{
				try
				{
					this.SendStatus(response, 500);
				}
				catch (Exception)
				{
					// The answer was already under way.
				}
			}
			finally
			{
				Console.WriteLine("{0} {1} -> {2}", request.HttpMethod, request.Url.PathAndQuery, response.StatusCode);
			}
		}

		/// <summary>
		/// The paramlist answer for a comma list of full names; an item ending in '*' matches the
		/// names that start with it, and an empty filter matches all.
		/// </summary>
		private XElement ParamList(string filter)
		{
			string[] items = filter.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			XElement paramList = new XElement(m_Factory);
			foreach (XElement attribute in paramList.Descendants("attribute").ToList())
			{
				string name = FullName(attribute);
				if (items.Length > 0 && !items.Any(i => i.EndsWith("*") ? name.StartsWith(i.TrimEnd('*')) : name == i))
				{
					attribute.Remove();
				}
				else
				{
					attribute.Value = m_Current[name];
				}
			}
			foreach (XElement component in paramList.Descendants("component").Reverse().ToList())
			{
				if (!component.Descendants("attribute").Any())
				{
					component.Remove();
				}
			}
			return paramList;
		}

		/// <summary>
		/// Sets the values of a setparams request; one unknown attribute refuses the whole request.
		/// </summary>
		private bool SetParams(XElement setParams)
		{
			Dictionary<string, string> values;
			lock (m_Lock)
			{
				values = new Dictionary<string, string>(m_Current);
			}
			foreach (XElement attribute in setParams.Descendants("attribute"))
			{
				string name = FullName(attribute);
				if (!values.ContainsKey(name))
				{
					return false;
				}
				values[name] = attribute.Value;
			}
			this.ChangeParams(values);
			return true;
		}

		/// <summary>
		/// Makes the given values current and sends a paramchanged event for each value that
		/// changed to the streams subscribed to its name.
		/// </summary>
		private void ChangeParams(Dictionary<string, string> values)
		{
			lock (m_Lock)
			{
				List<string> changed = values.Keys.Where(n => m_Current[n] != values[n]).ToList();
				m_Current = values;
				foreach (var subscriber in m_Subscribers)
				{
					XElement events = new XElement("events");
					foreach (string name in changed.Where(n => subscriber.Item1.Any(s => n.StartsWith(s))))
					{
						int dot = name.LastIndexOf('.');
						events.Add(new XElement("event",
							new XAttribute("timestamp", DateTime.UtcNow.ToString("o")),
							new XAttribute("source", name.Substring(0, dot)),
							new XAttribute("type", "paramchanged"),
							new XElement("attribute", new XAttribute("name", name.Substring(dot + 1)), values[name])));
					}
					if (events.HasElements)
					{
						subscriber.Item2.TryAdd(XML_DECLARATION + new XElement("ionrsp", new XAttribute("stat", "ok"), events).ToString(SaveOptions.DisableFormatting));
					}
				}
			}
		}

		private void CheckIn(HttpListenerRequest request, HttpListenerResponse response)
		{
			string name = request.QueryString["name"];
			byte[] content;
			if (request.ContentType != null && request.ContentType.StartsWith("multipart/form-data"))
			{
				// The name of an uploaded file is its file name.
				FileMultipartSection file = this.ReadFile(request, out content);
				name = file == null ? null : file.FileName;
			}
			else
			{
				content = this.ReadBody(request.InputStream);
			}

			bool ok = !string.IsNullOrEmpty(name);
			if (ok)
			{
				this.CheckedIn[name] = Tuple.Create(content, request.QueryString["ispublic"] == "true");
			}
			this.SendXml(response, ok, null);
		}

		private void OemPackage(HttpListenerRequest request, HttpListenerResponse response)
		{
			bool ok = true;
			if (request.QueryString["command"] == "add")
			{
				byte[] content;
				FileMultipartSection file = this.ReadFile(request, out content);
				ok = file != null;
				if (ok)
				{
					m_OemPackage = Tuple.Create(file.FileName, content, request.Headers["x-oem-id"]);
				}
			}
			else if (request.QueryString["command"] == "remove")
			{
				// With no package installed there is nothing to remove.
				ok = m_OemPackage != null;
				m_OemPackage = null;
			}
			else
			{
				ok = false;
			}
			this.SendXml(response, ok, null);
		}

		/// <summary>
		/// Keeps a multipart/x-mixed-replace answer open: a part for each change of a subscribed
		/// parameter, and a heartbeat part every heartbeat seconds, until the client closes it.
		/// </summary>
		private void Events(HttpListenerRequest request, HttpListenerResponse response)
		{
			// Example: subs_1=ntpClient=on subscribes to the names that start with ntpClient.
			List<string> names = request.QueryString.AllKeys
				.Where(k => k != null && k.StartsWith("subs_"))
				.Select(k => request.QueryString[k].Replace("=on", ""))
				.ToList();
			int heartbeat;
			int.TryParse(request.QueryString["heartbeat"], out heartbeat);
			var subscriber = Tuple.Create(names, new BlockingCollection<string>());
			lock (m_Lock)
			{
				m_Subscribers.Add(subscriber);
			}

			response.ContentType = "multipart/x-mixed-replace; boundary=" + EVENT_BOUNDARY;
			response.SendChunked = true;
			try
			{
				Stream output = response.OutputStream;
				while (!subscriber.Item2.IsCompleted)
				{
					string body;
					if (!subscriber.Item2.TryTake(out body, heartbeat > 0 ? heartbeat * 1000 : -1))
					{
						body = XML_DECLARATION + "<ionrsp stat=\"ok\"></ionrsp>";
					}
					byte[] bytes = Encoding.UTF8.GetBytes(body);
					byte[] header = Encoding.UTF8.GetBytes(string.Format("--{0}\r\nContent-Type: text/xml\r\nContent-Length: {1}\r\n\r\n", EVENT_BOUNDARY, bytes.Length));
					output.Write(header, 0, header.Length);
					output.Write(bytes, 0, bytes.Length);
					output.Write(new byte[] { 13, 10 }, 0, 2);
					output.Flush();
				}
				response.Close();
			}
			catch (Exception)
			{
				// The client closed the stream.
				response.Abort();
			}
			finally
			{
				lock (m_Lock)
				{
					m_Subscribers.Remove(subscriber);
				}
			}
		}

		/// <summary>
		/// A text report of the current state: parameters, checked-in content and OEM package.
		/// </summary>
		private string SysInfo()
		{
			StringBuilder report = new StringBuilder("Ion device stand-in: system information\r\n\r\nParameters\r\n");
			lock (m_Lock)
			{
				foreach (KeyValuePair<string, string> parameter in m_Current)
				{
					report.AppendFormat("  {0} = {1}\r\n", parameter.Key, parameter.Value);
				}
			}
			report.Append("\r\nChecked-in content\r\n");
			foreach (KeyValuePair<string, Tuple<byte[], bool>> content in this.CheckedIn)
			{
				report.AppendFormat("  {0} ({1} bytes, {2})\r\n", content.Key, content.Value.Item1.Length, content.Value.Item2 ? "public" : "private");
			}
			report.AppendFormat("\r\nOEM package: {0}\r\n", m_OemPackage == null ? "none" : m_OemPackage.Item1 + " (id " + m_OemPackage.Item3 + ")");
			return report.ToString();
		}

		#endregion

		#region IonDevice:Helpers

		private Dictionary<string, string> FactoryValues()
		{
			return m_Factory.Descendants("attribute").ToDictionary(a => FullName(a), a => a.Value);
		}

		/// <summary>
		/// The full name of an attribute: its component names and its own, joined by dots.
		/// </summary>
		private static string FullName(XElement attribute)
		{
			return string.Join(".", attribute.Ancestors("component").Reverse().Select(c => (string)c.Attribute("name"))
				.Concat(new string[] { (string)attribute.Attribute("name") }));
		}

		private byte[] ReadBody(Stream body)
		{
			using (MemoryStream content = new MemoryStream())
			{
				body.CopyTo(content);
				return content.ToArray();
			}
		}

		/// <summary>
		/// The first file of a multipart/form-data body, or null if it holds none.
		/// </summary>
		private FileMultipartSection ReadFile(HttpListenerRequest request, out byte[] content)
		{
			content = null;
			string boundary = HeaderUtilities.RemoveQuotes(MediaTypeHeaderValue.Parse(request.ContentType).Boundary).Value;
			MultipartReader reader = new MultipartReader(boundary, request.InputStream);
			MultipartSection section = reader.ReadNextSectionAsync().GetAwaiter().GetResult();
			FileMultipartSection file = section == null ? null : section.AsFileSection();
			if (file != null)
			{
				content = this.ReadBody(file.FileStream);
			}
			return file;
		}

		private void SendXml(HttpListenerResponse response, bool ok, XElement content)
		{
			XElement ionrsp = new XElement("ionrsp", new XAttribute("stat", ok ? "ok" : "fail"), content);
			byte[] bytes = Encoding.UTF8.GetBytes(XML_DECLARATION + ionrsp.ToString(SaveOptions.DisableFormatting));
			response.ContentType = "text/xml; charset=utf-8";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}

		/// <summary>
		/// Sends binary content with its Content-Length; no content gives 404.
		/// </summary>
		private void SendBytes(HttpListenerResponse response, string contentType, byte[] content, string fileName)
		{
			if (content == null)
			{
				this.SendStatus(response, 404);
				return;
			}
			response.ContentType = contentType;
			if (fileName != null)
			{
				response.AddHeader("Content-Disposition", "attachment; filename=" + fileName);
			}
			response.ContentLength64 = content.Length;
			response.OutputStream.Write(content, 0, content.Length);
			response.Close();
		}

		private void SendStatus(HttpListenerResponse response, int status)
		{
			response.StatusCode = status;
			if (status == 401)
			{
				response.AddHeader("WWW-Authenticate", "Basic realm=\"Ion\"");
			}
			response.Close();
		}

		#endregion
	}
}
