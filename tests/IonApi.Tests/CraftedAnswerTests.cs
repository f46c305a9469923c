/*
 * Drives IonApiClient against servers built inside each test, so the answer bytes, their timing
 * and the connection itself are under the test's control. Serve starts an HttpListener on a free
 * port and hands every request to the test's writer on a thread of its own; ServeEvents turns that
 * into an event stream written as separate flushes. EventsReceived reports queue in m_Received and
 * Next takes them one at a time. m_Written tells that the writer has finished, and m_Done releases
 * a writer that holds its stream open. One test uses a bare TcpListener instead, to see whether
 * the client closes its connection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IonApi;
using Xunit;

namespace IonApi.Tests
{
	/// <summary>
	/// IonApiClient against a server inside the test that writes crafted answers: the event
	/// stream in awkward chunks, and refusals.
	/// </summary>
	public class CraftedAnswerTests : IDisposable
	{
		#region CraftedAnswerTests:Members

		private readonly HttpListener m_Listener = new HttpListener();
		/// <summary>
		/// Set by the ServeEvents writer after its last write; a test reads it to tell whether a
		/// report arrived before all data was out.
		/// </summary>
		private readonly ManualResetEvent m_Written = new ManualResetEvent(false);
		/// <summary>
		/// Releases the ServeEvents writer that keeps its response open; a test sets it early to
		/// end the stream, otherwise Dispose sets it.
		/// </summary>
		private readonly ManualResetEvent m_Done = new ManualResetEvent(false);
		private readonly IonApiClient m_Client = new IonApiClient();
		/// <summary>
		/// Each EventsReceived call as a (status, event) pair, in the order the client raised them.
		/// </summary>
		private readonly BlockingCollection<Tuple<IonApiCallStatus, IonApiEvent>> m_Received = new BlockingCollection<Tuple<IonApiCallStatus, IonApiEvent>>();

		#endregion

		#region CraftedAnswerTests:Helpers

		/// <summary>
		/// Binding port 0 lets the system pick a free port, which is read and then released for the
		/// caller to bind; IonApiClientTests uses it too.
		/// </summary>
		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// Answers every request with the given writer and points the client at it.
		/// </summary>
		private void Serve(Action<HttpListenerResponse> answer)
		{
			int port = FreePort();
			m_Listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			m_Listener.Start();
			Task.Run(async () =>
			{
				while (true)
				{
					HttpListenerContext context = await m_Listener.GetContextAsync();
					// A thread of its own, so that a busy thread pool cannot hold up the writes.
					_ = Task.Factory.StartNew(() => answer(context.Response), TaskCreationOptions.LongRunning);
				}
			});
			m_Client.DevicePort = (ushort)port;
			// Every report is queued, whatever its status, so that Next sees end and error reports
			// as well as events.
			m_Client.EventsReceived += (status, ev) => m_Received.Add(Tuple.Create(status, ev));
		}

		/// <summary>
		/// Starts the event stream; each string is written and flushed on its own, a pause apart.
		/// </summary>
		private void ServeEvents(params string[] writes)
		{
			this.Serve(response =>
			{
				response.ContentType = "multipart/x-mixed-replace; boundary=b";
				response.SendChunked = true;
				foreach (string write in writes)
				{
					byte[] bytes = Encoding.UTF8.GetBytes(write);
					response.OutputStream.Write(bytes, 0, bytes.Length);
					response.OutputStream.Flush();
					// The pause gives the client time to take each write in a read of its own,
					// which is what the split-part test needs.
					Thread.Sleep(300);
				}
				m_Written.Set();
				// The stream stays open, with no more data, until the test ends.
				m_Done.WaitOne(10000);
				response.Close();
			});
		}

		/// <summary>
		/// Fails the test after 10 s without a result, so a missing completion cannot hang the run;
		/// IonApiClientTests uses it too.
		/// </summary>
		public static T Wait<T>(TaskCompletionSource<T> done)
		{
			Assert.True(done.Task.Wait(10000), "no result");
			return done.Task.Result;
		}

		private static string Part(string body)
		{
			// Content-Length takes the character count, which equals the UTF-8 byte count only
			// because every body here is ASCII.
			return string.Format("--b\r\nContent-Type: text/xml\r\nContent-Length: {0}\r\n\r\n{1}\r\n", body.Length, body);
		}

		private static string EventPart(string source, string timestamp)
		{
			return Part("<?xml version=\"1.0\" encoding=\"utf-8\"?><ionrsp stat=\"ok\"><events><event timestamp=\"" + timestamp + "\" source=\"" + source
				+ "\" type=\"paramchanged\"><attribute name=\"A\">1</attribute></event></events></ionrsp>");
		}

		private Tuple<IonApiCallStatus, IonApiEvent> Next()
		{
			Tuple<IonApiCallStatus, IonApiEvent> received;
			// Fails the test when no report comes within 10 s.
			Assert.True(m_Received.TryTake(out received, 10000), "nothing received");
			return received;
		}

		public void Dispose()
		{
			// Events are cancelled first so the client stops reading; m_Done then releases any
			// writer still waiting, and closing the listener ends the accept loop.
			m_Client.CancelEvents();
			m_Done.Set();
			m_Listener.Close();
		}

		#endregion

		#region CraftedAnswerTests:Tests

		[Fact]
		public void EventsCutsPartsSplitOverReadsAndSharingOneRead()
		{
			// The header block of a part is 52 characters when its length has three digits, so the
			// write ending at 20 stops inside Content-Type and the one ending at 120 stops 68
			// characters into the body.
			string first = EventPart("one", "2026-01-02T03:04:05");
			// The first part comes in three writes, cut in its headers and in its body; the next
			// two come in one write, and then the stream ends.
			this.ServeEvents(first.Substring(0, 20), first.Substring(20, 100), first.Substring(120)
				+ EventPart("two", "2026-01-02T03:04:06") + EventPart("three", "2026-01-02T03:04:07"), "--b--\r\n");
			// Set before the client starts, so the writer closes the response right after the
			// closing boundary and the stream ends.
			m_Done.Set();

			// A 5 s heartbeat puts the error window, twice the heartbeat, beyond the 10 s that
			// Next waits.
			m_Client.Events(new List<string> { "x" }, 5);

			string[] sources = { "one", "two", "three" };
			for (int i = 0; i < sources.Length; i++)
			{
				Tuple<IonApiCallStatus, IonApiEvent> received = this.Next();
				Assert.Equal(IonApiCallStatus.Multipart, received.Item1);
				Assert.Equal(sources[i], received.Item2.Source);
				Assert.Equal("paramchanged", received.Item2.Type);
				// The timestamps differ by one second each, so this also checks that the parts are
				// reported in order.
				Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5 + i), received.Item2.Timestamp);
			}
			// After the closing boundary comes one Completed report with no event.
			Assert.Equal(Tuple.Create(IonApiCallStatus.Completed, (IonApiEvent)null), this.Next());
		}

		[Fact]
		public void EventsReportsErrorOnlyAfterTwiceTheHeartbeatWithoutData()
		{
			// A heartbeat part every 300 ms for 4.5 s, longer than the 2 s window, then silence.
			string[] heartbeats = new string[15];
			// 15 parts 300 ms apart give 4.5 s of steady data against a 2 s window, so an error
			// reported during the writes would fail the check on m_Written.
			for (int i = 0; i < heartbeats.Length; i++)
			{
				heartbeats[i] = Part("<?xml version=\"1.0\"?><ionrsp stat=\"ok\"></ionrsp>");
			}
			this.ServeEvents(heartbeats);

			m_Client.Events(new List<string>(), 1);

			Assert.Equal(Tuple.Create(IonApiCallStatus.Error, (IonApiEvent)null), this.Next());
			// WaitOne(0) only reads the state: the writes must already be over when the Error
			// arrives.
			Assert.True(m_Written.WaitOne(0), "reported while data came");
		}

		[Fact]
		public void CancelEventsStopsAllReports()
		{
			this.ServeEvents(EventPart("one", "2026-01-02T03:04:05"), EventPart("two", "2026-01-02T03:04:06"));
			// Added after the queueing handler from Serve, so the first report is queued and then
			// cancels the stream from within the report.
			m_Client.EventsReceived += (status, ev) => m_Client.CancelEvents();

			m_Client.Events(new List<string>(), 1);
			Assert.Equal("one", this.Next().Item2.Source);

			// Neither the second part nor the keep-alive window (2 s) gives a report.
			Tuple<IonApiCallStatus, IonApiEvent> received;
			// 3 s covers both the second part, written 300 ms later, and the 2 s window with no
			// data.
			Assert.False(m_Received.TryTake(out received, 3000));
		}

		[Fact]
		public void RefusalIsErrorOnlyOnTheAsyncPath()
		{
			// An HTTP 200 whose body refuses with stat="fail".
			this.Serve(response =>
			{
				byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><ionrsp stat=\"fail\"></ionrsp>");
				response.ContentType = "text/xml";
				response.OutputStream.Write(bytes, 0, bytes.Length);
				response.Close();
			});

			// The sync path gives Completed for this answer while the async path gives Error.
			Assert.Equal(IonApiCallStatus.Completed, m_Client.SaveParams());

			TaskCompletionSource<IonApiCallStatus> done = new TaskCompletionSource<IonApiCallStatus>();
			// TrySetResult keeps a second completion from throwing.
			m_Client.SaveParamsAsyncComplete += status => done.TrySetResult(status);
			m_Client.SaveParamsAsync();
			Assert.Equal(IonApiCallStatus.Error, Wait(done));
		}

		[Fact]
		public void NoContentIsAnErrorOnTheSyncPath()
		{
			this.Serve(response =>
			{
				// 204 with no body, which the sync path counts as an error.
				response.StatusCode = 204;
				response.Close();
			});

			Assert.Equal(IonApiCallStatus.Error, m_Client.SaveParams());
		}

		[Fact]
		public void ErrorAnswerReleasesItsConnection()
		{
			// A bare TcpListener lets the test see the connection itself, including whether the
			// client closes it.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			m_Client.DevicePort = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
			// Answers one request with a 500 and tells whether the client then closes the connection.
			Action<TaskCompletionSource<bool>> answerWithError = closed =>
			{
				using (TcpClient connection = listener.AcceptTcpClient())
				{
					NetworkStream stream = connection.GetStream();
					byte[] buffer = new byte[8192];
					string request = "";
					// A read that waits more than 5 s throws IOException, which counts as a
					// connection kept open.
					stream.ReadTimeout = 5000;
					try
					{
						int read;
						// Reads only up to the blank line that ends the headers; any request body
						// stays unread.
						while (!request.Contains("\r\n\r\n") && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
						{
							request += Encoding.ASCII.GetString(buffer, 0, read);
						}
						byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 500 Internal Server Error\r\nContent-Length: 4\r\n\r\nfail");
						stream.Write(answer, 0, answer.Length);
						// A read of 0 bytes after the answer means the client closed its end; data
						// or a timeout means it did not.
						closed.TrySetResult(stream.Read(buffer, 0, buffer.Length) == 0);
					}
					catch (IOException)
					{
						closed.TrySetResult(false);
					}
				}
			};
			try
			{
				TaskCompletionSource<bool> closed = new TaskCompletionSource<bool>();
				// The server runs on its own task because SaveParams blocks until it has the
				// answer.
				Task.Run(() => answerWithError(closed));
				Assert.Equal(IonApiCallStatus.Error, m_Client.SaveParams());
				Assert.True(Wait(closed), "kept open by the sync path");

				closed = new TaskCompletionSource<bool>();
				Task.Run(() => answerWithError(closed));
				// No completion handler is attached; only the closed connection is awaited.
				m_Client.SaveParamsAsync();
				Assert.True(Wait(closed), "kept open by the async path");
			}
			finally
			{
				listener.Stop();
			}
		}

		[Fact]
		public void ChunkedSnapshotIsReadToItsEnd()
		{
			byte[] image = { 0xFF, 0xD8, 7, 8, 9, 0xFF, 0xD9 };
			this.Serve(response =>
			{
				response.ContentType = "image/jpeg";
				// Chunked, so the answer carries no Content-Length and the client must read to the
				// final chunk to get all seven bytes.
				response.SendChunked = true;
				response.OutputStream.Write(image, 0, image.Length);
				response.Close();
			});
			byte[] buffer;

			Assert.Equal(IonApiCallStatus.Completed, m_Client.GetSelectedTileSnapshot(out buffer));
			Assert.Equal(image, buffer);

			TaskCompletionSource<byte[]> done = new TaskCompletionSource<byte[]>();
			m_Client.GetSelectedTileSnapshotAsyncComplete += (status, received) => done.TrySetResult(received);
			m_Client.GetSelectedTileSnapshotAsync();
			Assert.Equal(image, Wait(done));
		}

		#endregion
	}
}
