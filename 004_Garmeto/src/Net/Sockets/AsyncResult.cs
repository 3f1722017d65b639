/*
 * Implements IAsyncResult for the socket code. An instance carries the caller's callback, state
 * object and a parameter array. The owning code reports progress through SetCompleted, which
 * updates the IsCompleted flag and the ManualResetEvent returned by AsyncWaitHandle in the same
 * call. CompletedSynchronously always reads false.
 */
using System;
using System.Net.Sockets;
using System.Threading;


namespace Garmeto.Net.Sockets
{
	class AsyncResult : IAsyncResult
	{
		// インスタンス変数
		private AsyncCallback m_Callback;
		private object m_StateObject;
		private ManualResetEvent m_WaitHandle;
		private bool m_Completed;
		private object [] m_Parameters;

		public AsyncResult()
		{
			m_WaitHandle	= new ManualResetEvent(false);
			m_Completed		= true;
		}

		public AsyncResult( AsyncCallback cb) : this()
		{
			m_Callback		= cb;
		}

		public AsyncResult( AsyncCallback cb, object State) : this(cb)
		{
			m_StateObject	= State;
		}

		~AsyncResult()
		{
			m_WaitHandle	= null;
			m_Callback		= null;
			m_StateObject	= null;
			m_Parameters	= null;
		}

		// IAsyncResult メンバ
		// ユーザ========================
		public object AsyncState
		{
			get {return m_StateObject;}
		}
		
		public bool IsCompleted
		{
			get {return m_Completed;}
		}

		public bool CompletedSynchronously
		{
			get {return false;}
		}

		public WaitHandle AsyncWaitHandle
		{
			get {return m_WaitHandle;}
		}
		// ユーザ========================

		// プログラム用=================
		internal AsyncCallback Callback
		{
			get {return m_Callback;}
		}

		internal object[] Parameters
		{
			get	{return m_Parameters;}
			set	{m_Parameters = value;}
		}

		/// <summary>
		/// True sets the event, so threads blocked on AsyncWaitHandle are released. False resets
		/// it, so later waits block again until the next SetCompleted(true).
		/// </summary>
		internal void	SetCompleted(bool State)
		{
			m_Completed		= State;
			if (State)
				m_WaitHandle.Set();
			else
				m_WaitHandle.Reset();
		}
		// プログラム用=================

	};
}
