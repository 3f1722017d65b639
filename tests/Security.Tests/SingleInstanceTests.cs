// Program.Main starts the main form only when no window with its caption exists (user32 FindWindow,
// the libuser32.so stand-in); a second start brings that window forward and ends.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Security.Tests
{
	public class SingleInstanceTests
	{
		const string Caption = "SELNONOR VTS Manager - Selnonor Technologies, Inc.";

		[DllImport("user32.dll")]
		static extern int FindWindow(string lpClassName, string lpWindowName);

		static Process Start()
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "ConsoleManager.exe") { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false };
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			info.EnvironmentVariables["DISPLAY"] = Environment.GetEnvironmentVariable("DISPLAY");
			return Process.Start(info);
		}

		// Pumps this process's messages, which also sends the X requests of forms other tests disposed.
		static bool Until(Func<bool> done)
		{
			for (Stopwatch watch = Stopwatch.StartNew(); !done() && watch.Elapsed.TotalSeconds < 30; Thread.Sleep(200))
				Application.DoEvents();
			return done();
		}

		[Fact]
		public void SecondStartEndsWhileTheFirstWindowStays()
		{
			Assert.True(Until(() => FindWindow(null, Caption) == 0));
			Process first = Start(), second = null;
			try
			{
				Assert.True(Until(() => FindWindow(null, Caption) != 0));
				second = Start();
				Assert.True(second.WaitForExit(10000));
				Assert.Equal(0, second.ExitCode);
				Assert.False(first.HasExited);
				Assert.NotEqual(0, FindWindow(null, Caption));
			}
			finally
			{
				if (second != null && !second.HasExited) second.Kill();
				if (!first.HasExited) first.Kill();
				first.WaitForExit(10000);
			}
		}
	}
}
