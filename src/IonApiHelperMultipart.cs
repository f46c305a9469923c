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
