/*
 * Checks the trial state and the registration dialog of the license library against the current
 * user's registry. The constructor saves the values of the license key and deletes the key, so
 * each test starts without it. Dispose deletes the key again and writes the saved values back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using VMLicense;
using Xunit;

namespace Security.Tests
{
	// The trial check at login and the registration dialog. They work on the current user's registry
	// key HKCU\Software\Microsoft\VMLicense (under Mono: $HOME/.mono/registry, fixed at process
	// start), so each test starts from a fresh machine and puts back whatever was there before.
	public class LicenseTests : IDisposable
	{
		const string Key = @"Software\Microsoft\VMLicense";
		/// <summary>
		/// Stays null when the key did not exist, so Dispose then leaves no key behind.
		/// </summary>
		readonly Dictionary<string, object> saved;

		public LicenseTests()
		{
			using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Key))
			{
				if (k != null)
				{
					saved = new Dictionary<string, object>();
					foreach (string name in k.GetValueNames())
						saved[name] = k.GetValue(name);
				}
			}
			// With throwOnMissingSubKey false, a key that is already absent is no error.
			Registry.CurrentUser.DeleteSubKeyTree(Key, false);
		}

		public void Dispose()
		{
			Registry.CurrentUser.DeleteSubKeyTree(Key, false);
			if (saved != null)
				using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Key))
					foreach (KeyValuePair<string, object> v in saved)
						k.SetValue(v.Key, v.Value);
		}

		static object Value(string name)
		{
			using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Key))
				return k.GetValue(name);
		}

		static T Find<T>(Form form, string name) where T : Control
		{
			// Searches nested controls too and takes the first match; no match throws.
			return (T)form.Controls.Find(name, true)[0];
		}

		[Fact]
		public void Trial_IsZeroWhenFresh_AndTwoWithAgreeDisabledOnceEndDatePassed()
		{
			// A fresh machine gives 0 and writes an end date 30 days ahead, in yyyyMMdd form.
			Assert.Equal(0, VMLicenseManager.VaildLicense());
			Assert.Equal(DateTime.Today.AddDays(30).ToString("yyyyMMdd"), Value("EndDate"));

			using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Key, true))
				k.SetValue("EndDate", DateTime.Today.AddDays(-1).ToString("yyyyMMdd"));
			// Once the end date is yesterday, the result becomes 2.
			Assert.Equal(2, VMLicenseManager.VaildLicense());
			Assert.Equal("2_XLS", Value("UseType"));

			using (var dlg = new VMEvaluationDlg())
			{
				dlg.Show();
				Assert.False(Find<Button>(dlg, "BtnLicenseAgree").Enabled);
			}
		}

		[Fact]
		public void Registration_RefusesAWrongCode_AndTheTrialStays()
		{
			using (var dlg = new VMLicenseDlg())
			{
				dlg.Show();
				// Just showing the dialog writes a non-empty LicenseKey.
				Assert.NotEqual("", Value("LicenseKey"));
				Find<TextBox>(dlg, "TxtLicenseCode").Text = "12345-67890-ABCDE-F0123";
				Find<Button>(dlg, "BtnLicenseOK").PerformClick();

				// A wrong code keeps the dialog open, writes no serial number, and leaves the
				// result at 0.
				Assert.True(dlg.Visible);
				Assert.Equal("등록코드가 올바르지 않습니다.", Find<Label>(dlg, "LabMessage").Text);
			}
			Assert.Equal("", Value("SerialNo"));
			Assert.Equal(0, VMLicenseManager.VaildLicense());
		}
	}
}
