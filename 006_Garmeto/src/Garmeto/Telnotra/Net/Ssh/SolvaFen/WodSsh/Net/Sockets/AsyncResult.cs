namespace Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Net.Sockets
{
	using System;
	using System.Threading;

	/// <summary>
	/// Async result implementation.
	/// </summary>
	internal class AsyncResult : IAsyncResult
	{
		private object m_StateObject;
		private AsyncCallback m_Callback;
		private ManualResetEvent m_WaitHandle;
		private bool m_Completed;
		private object[] m_Parameters;

		/// <summary>
		/// Creates a new instance with default values.
		/// </summary>
		public AsyncResult()
		{
			m_WaitHandle = new ManualResetEvent(false);
			m_Completed = true;
		}

		/// <summary>
		/// Creates a new instance with a callback function.
		/// </summary>
		/// <param name="cb">The callback function.</param>
		public AsyncResult(AsyncCallback cb)
			: this() { m_Callback = cb; }

		/// <summary>
		/// Creates a new instance with a callback function and state bound object.
		/// </summary>
		/// <param name="cb">The callback function.</param>
		/// <param name="State">The state bound object.</param>
		public AsyncResult(AsyncCallback cb, object State)
			: this(cb) { m_StateObject = State; }

		~AsyncResult()
		{
			m_WaitHandle = null;
			m_Callback = null;
			m_StateObject = null;
			m_Parameters = null;
		}

		/// <summary>
		/// A user-defined object that qualifies or contains information about an asynchronous operation.
		/// </summary>
		public object AsyncState { get { return m_StateObject; } }

		/// <summary>
		/// Gets a value that indicates whether the asynchronous operation has completed.
		/// </summary>
		public bool IsCompleted { get { return m_Completed; } }

		/// <summary>
		/// Gets a value that indicates whether the asynchronous operation completed synchronously.
		/// </summary>
		public bool CompletedSynchronously { get { return false; } }

		/// <summary>
		/// Gets a WaitHandle that is used to wait for an asynchronous operation to complete.
		/// </summary>
		public WaitHandle AsyncWaitHandle { get { return m_WaitHandle; } }

		/// <summary>
		/// Retrieves the callback function.
		/// </summary>
		internal AsyncCallback Callback { get { return m_Callback; } }

		/// <summary>
		/// Retrieves or sets the call parameters.
		/// </summary>
		internal object[] Parameters
		{
			get { return m_Parameters; }
			set { m_Parameters = value; }
		}

		/// <summary>
		/// Sets the completion state.
		/// </summary>
		/// <param name="State">True if the call has completed.</param>
		internal void SetCompleted(bool State) { m_Completed = State; if (State) m_WaitHandle.Set(); else m_WaitHandle.Reset(); }
	}
}
