/*
 * Entry point that allows one running instance: it starts the main form only when no window with
 * the product's main caption exists, and otherwise brings that window forward.
 */
using System;
using System.Reflection;
using System.Windows.Forms;


using CMControl;
using CMLicense;

namespace ConsoleManager
{
	static class Program
	{
		private static string _applicationPath = String.Empty;
		private static Version _version = null;
		private static MessageFilter _messageFilter = null;

		/// <summary>
		/// Application directory Path
		/// </summary>
		public static string ApplicationPath
		{
			get { return _applicationPath; }
		}

		public static Version Version
		{
			get { return _version; }
		}



		/// <summary>
		/// 해당 응용 프로그램의 주 진입점입니다.
		/// </summary>
		[STAThread]
		static void Main()
		{

			int a = ConsoleManager.FindWindow(null, "SELNONOR VTS Manager - Selnonor Technologies, Inc.");

			// Process가 이미 실행중인지 FindWindow API로 체크한다
			if(a == 0)
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				_version = System.Reflection.Assembly.LoadFrom(Application.ExecutablePath).GetName().Version;
				// Stored with forward slashes, and PortLiveCheckReport appends /portreport to it
				// to find its report folder.
				_applicationPath = Application.StartupPath.Replace('\\','/');

				ConsoleManager cm = new ConsoleManager();

				_messageFilter = new MessageFilter(cm);
				Application.AddMessageFilter(_messageFilter);

				Application.Run(cm);
				// Run returns only after the main form closes, so the filter stays installed for
				// the whole session.
				Application.RemoveMessageFilter(_messageFilter);
			}
			else
			{
				ConsoleManager.SetForegroundWindow(a);
			}
		}
	}
}
