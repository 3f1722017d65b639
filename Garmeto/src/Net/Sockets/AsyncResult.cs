using System;
using System.Threading;

namespace Garmeto.Net.Sockets
{
	/// <summary>Holds asynchronous callback object.</summary>
	internal class AsyncResult: IAsyncResult
	{
		private AsyncCallback m_Callback;
		private object m_StateObject;
		private ManualResetEvent m_WaitHandle;
		private bool m_Completed;
		private object[] m_Parameters;

		/// <summary>Initializes a new instance of the AsyncResult class.</summary>
		public AsyncResult()
		{
			// The wait handle starts unsignalled; SetCompleted(true) signals it.
			m_WaitHandle = new ManualResetEvent(false);
			// A new instance reports completed until SetCompleted(false) is called.
			m_Completed = true;
		}
		/// <summary>Initializes a new instance of the AsyncResult class.</summary>
		/// <param name="cb">An AsyncCallback object that represents the method to invoke when the operation completes.</param>
		public AsyncResult(AsyncCallback cb):this()
		{
			m_Callback = cb;
		}	
		/// <summary>Initializes a new instance of the AsyncResult class.</summary>
		/// <param name="cb">An AsyncCallback object that represents the method to invoke when the operation completes.</param>
		/// <param name="State">An Object containing state information for this asynchronous request.</param>
		public AsyncResult(AsyncCallback cb, object State):this(cb)
		{
			m_StateObject = State;
		}	
		/// <summary>
		/// Only drops references; the ManualResetEvent is not closed here.
		/// </summary>
		~AsyncResult()
		{
			m_WaitHandle = null;
			m_Callback = null;
			m_StateObject = null;
			m_Parameters = null;
		}

		#region IAsyncResult Interface properties
		/// <summary>Gets an System.Object that represents the user-defined object that qualifies or contains information about an asynchronous operation.</summary>
		public object AsyncState
		{
			get {
				return m_StateObject;
			}
		}

		/// <summary>Gets an indication of whether the asynchronous operation has completed.</summary>
		public bool IsCompleted
		{
			get {
				return m_Completed;
			}
		}
		/// <summary>Gets a value that indicates whether the asynchronous operation completed synchronously.</summary>
		public bool CompletedSynchronously
		{
			// Always false, whatever SetCompleted has set.
			get {
				return false;
			}
		}

		/// <summary>Gets the <see cref="ManualResetEvent"/> associated with this AsyncResult instance.</summary>
		public WaitHandle AsyncWaitHandle
		{
			get {
				return m_WaitHandle;
			}
		}
		#endregion

		/// <summary>Gets the AsyncCallback instance.</summary>
		internal AsyncCallback Callback
		{
			get {
				return m_Callback;
			}
		}
		/// <summary>Gets and sets optional function parameters.</summary>
		internal object[] Parameters
		{
			get {
				return m_Parameters;
			}
			set {
				m_Parameters = value;
			}
		}
		/// <summary>Sets the property indicating that the asynchronous operation has completed.</summary>
		/// <param name="State">true if the operation has completed.</param>
		internal void SetCompleted(bool State)
		{
			m_Completed = State;
			if (State)
				m_WaitHandle.Set();
			else
				m_WaitHandle.Reset();
		}
	}
}
