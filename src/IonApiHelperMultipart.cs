using System;
using System.Text;
using System.Net;
using System.IO;
using System.Timers;

namespace IonApi
{
	internal partial class IonApiHelperMultipart
	{
		#region IonApiHelperMultipart:Members

		private bool m_ShouldStop = false;
		private ReadPartsContext m_Context = null;

		// Keep track of when new data has not been received for a long
		// time (specific time defined by "m_KeepAliveTimeout").  This is 
		// a backup if normal keep alive parts do not appear in the stream.
		private int m_KeepAliveTimeout = 0;
		private System.Timers.Timer m_KeepAliveTimer = null;

		#endregion

		#region IonApiHelperMultipart:Events

		public event IonApiMultipartDelegate ReadPartResult;

		#endregion

		#region IonApiHelperMultipart:Constructors

		public IonApiHelperMultipart(int HeartbeatMs)
		{
			// Twice the heartbeat lets one heartbeat run late; 2000 ms gives 4000 ms. Zero or
			// negative disables the timer.
			m_KeepAliveTimeout = 2 * HeartbeatMs;
		}

		#endregion

		#region IonApiHelperMultipart:Methods

		public void ReadParts(IonApiMultipartCallbackContext callbackContext, string boundary, bool useContentLen)
		{
			HttpWebRequest request = callbackContext.Request;
			Stream dataStream = callbackContext.Response.GetResponseStream();
			UTF8Encoding enc = new UTF8Encoding();

			m_Context = new ReadPartsContext();
			// Scan counters are cleared for a fresh stream; buffer and stream are attached just
			// before the first read.
			m_Context.ResetBuffer();
			m_Context.Buffer = null;
			m_Context.DataStream = null;
			// The boundary is matched as raw bytes in the read buffer, so it is encoded to UTF-8
			// once here.
			m_Context.Boundary = enc.GetBytes(boundary);
			m_Context.UseContentLen = useContentLen;
			m_Context.Request = request;
			// Cleared on each start, so a cancel made before this call does not stop the new read.
			m_ShouldStop = false;

			if (m_KeepAliveTimeout > 0)
			{
				m_KeepAliveTimer = new System.Timers.Timer();
				m_KeepAliveTimer.Interval = m_KeepAliveTimeout;
				m_KeepAliveTimer.Elapsed += new ElapsedEventHandler(OnKeepAliveTimeout);
				// Elapsed is raised on a thread-pool thread, not the thread that started the read.
				m_KeepAliveTimer.Start();
			}

			// 512 KiB, 524288 bytes, per read.
			uint bufSize = 1024 * 512;
			Byte[] buf = new Byte[bufSize];

			m_Context.Buffer = buf;
			m_Context.DataStream = dataStream;

			// Returns at once; ReadPartsAsyncCallback receives m_Context as its state object.
			m_Context.DataStream.BeginRead(buf, 0,
				(int)bufSize , new AsyncCallback(ReadPartsAsyncCallback), m_Context);
		}

		/// <summary>
		/// Completes one read of the stream. Every complete part in the buffer is cut out and
		/// reported as Multipart with its body bytes; the unread rest is moved to the front of the
		/// buffer and the next read fills the space after it.
		/// </summary>
		private void ReadPartsAsyncCallback(IAsyncResult asyncResult)
		{
			ReadPartsContext context = asyncResult.AsyncState as ReadPartsContext;
			byte[] lineEnd = new byte[] { 13, 10 };
			byte[] headerEnd = new byte[] { 13, 10, 13, 10 };
			// Stays Invalid while the stream goes on; Completed at its end, Error on a failed read.
			IonApiCallStatus endStatus = IonApiCallStatus.Invalid;
			int bytesRead = 0;

			try
			{
				bytesRead = context.DataStream.EndRead(asyncResult);
			}
			catch (Exception)
			{
				endStatus = IonApiCallStatus.Error;
			}

			// After CancelReadParts nothing more is reported, whatever the read returned.
			if (m_ShouldStop)
			{
				return;
			}

			if (endStatus == IonApiCallStatus.Invalid && bytesRead == 0)
			{
				endStatus = IonApiCallStatus.Completed;
			}

			if (endStatus == IonApiCallStatus.Invalid)
			{
				// Data arrived, so the keep-alive window starts again.
				if (m_KeepAliveTimer != null)
				{
					m_KeepAliveTimer.Stop();
					m_KeepAliveTimer.Start();
				}

				context.DataSize += (uint)bytesRead;

				while (true)
				{
					if (!context.FoundStart)
					{
						// A part starts with the boundary line, then its header lines and a blank
						// line.
						int boundaryIndex = ByteArrayUtils.Find(context.Buffer, context.Boundary, 0, (int)context.DataSize);
						if (boundaryIndex == -1)
						{
							break;
						}
						int headerIndex = ByteArrayUtils.Find(context.Buffer, headerEnd, boundaryIndex, (int)context.DataSize - boundaryIndex);
						if (headerIndex == -1)
						{
							break;
						}

						string headers = Encoding.UTF8.GetString(context.Buffer, boundaryIndex, headerIndex - boundaryIndex);
						foreach (string line in headers.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
						{
							if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
							{
								context.ContentLen = int.Parse(line.Substring(15).Trim());
							}
						}
						context.StartIndex = (uint)(headerIndex + headerEnd.Length);
						context.FoundStart = true;
					}

					uint bodyLength = 0;
					if (context.UseContentLen)
					{
						// The body is exactly Content-Length bytes.
						if (context.DataSize - context.StartIndex < context.ContentLen)
						{
							break;
						}
						context.EndIndex = context.StartIndex + (uint)context.ContentLen;
						bodyLength = (uint)context.ContentLen;
					}
					else
					{
						// The body ends at the line break before the "--" of the next boundary line.
						int nextIndex = ByteArrayUtils.Find(context.Buffer, context.Boundary, (int)context.StartIndex, (int)(context.DataSize - context.StartIndex));
						if (nextIndex == -1 || nextIndex < context.StartIndex + 2)
						{
							break;
						}
						context.EndIndex = (uint)nextIndex - 2;
						bodyLength = context.EndIndex - context.StartIndex;
						if (bodyLength >= 2 && ByteArrayUtils.Compare(context.Buffer, lineEnd, (int)context.EndIndex - 2))
						{
							bodyLength -= 2;
						}
					}
					context.FoundEnd = true;

					byte[] part = new byte[bodyLength];
					Array.Copy(context.Buffer, context.StartIndex, part, 0, bodyLength);

					// The rest after the part moves to the front of the buffer.
					uint rest = context.DataSize - context.EndIndex;
					Array.Copy(context.Buffer, context.EndIndex, context.Buffer, 0, rest);
					context.ResetBuffer();
					context.DataSize = rest;

					if (ReadPartResult != null)
					{
						ReadPartResult(IonApiCallStatus.Multipart, part);
					}
					// A handler may have cancelled the stream.
					if (m_ShouldStop)
					{
						return;
					}
				}

				// A part that does not fit into the buffer is reported and dropped.
				if (context.DataSize == context.Buffer.Length)
				{
					context.ResetBuffer();
					if (ReadPartResult != null)
					{
						ReadPartResult(IonApiCallStatus.Error, null);
					}
				}

				try
				{
					context.DataStream.BeginRead(context.Buffer, (int)context.DataSize,
						context.Buffer.Length - (int)context.DataSize, new AsyncCallback(ReadPartsAsyncCallback), context);
				}
				catch (Exception)
				{
					if (!m_ShouldStop)
					{
						endStatus = IonApiCallStatus.Error;
					}
				}
			}

			// The stream ended or failed: the timer stops and the end is reported once.
			if (endStatus != IonApiCallStatus.Invalid)
			{
				if (m_KeepAliveTimer != null)
				{
					m_KeepAliveTimer.Stop();
				}
				if (ReadPartResult != null)
				{
					ReadPartResult(endStatus, null);
				}
			}
		}

		private void OnKeepAliveTimeout(object sender, ElapsedEventArgs e)
		{
			// Stopped first so the timeout is reported once rather than on every interval.
			m_KeepAliveTimer.Stop();

			if (ReadPartResult != null)
			{
				// An Error with a null part signals that no data arrived within the keep-alive
				// window.
				ReadPartResult(IonApiCallStatus.Error, null);
			}
		}

		/// <summary>
		/// The timer is stopped before anything is closed, so a cancel is not followed by a
		/// keep-alive error.
		/// </summary>
		public void CancelReadParts()
		{
			if (m_KeepAliveTimer != null)
			{
				m_KeepAliveTimer.Stop();
			}

			m_ShouldStop = true;

			/* Make sure that BeginRead on the data stream is aborted, so that no
			 * more data is read when we're no longer interested.
			 */
			if (m_Context != null)
			{
				try
				{
					m_Context.DataStream.Close();
					// Request may be unset; any exception from closing or aborting is swallowed.
					if (m_Context.Request != null)
						m_Context.Request.Abort();
				}
				catch
				{
					// This might fail if the connection is already closed.
                }
            }
        }

		#endregion
	}

    #region IonApiMultipartCallbackContext

    /// <summary>
    /// Per-stream read state. ResetBuffer clears only the scan counters; buffer, boundary, stream
    /// and request are kept.
    /// </summary>
    internal class ReadPartsContext
    {
        // Methods

        public void ResetBuffer()
        {
            this.DataSize = 0;
            this.FoundEnd = false;
            this.FoundStart = false;
            this.StartIndex = 0;
            this.EndIndex = 0;
			this.ContentLen = 0;
        }

        // Properties

		public byte[] Buffer { get; set; }
		public byte[] Boundary { get; set; }
		public Stream DataStream { get; set; }
		public bool UseContentLen { get; set; }
		public uint DataSize { get; set; }
		public bool FoundStart { get; set; }
		public bool FoundEnd { get; set; }
		public uint StartIndex { get; set; }
		public uint EndIndex { get; set; }
		public int ContentLen { get; set; }
		public HttpWebRequest Request { get; set; }
	}

	#endregion
}
