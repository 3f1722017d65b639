using System;
using System.Windows.Forms;
using CMControl.Controls;
using System.Diagnostics;

namespace ConsoleManager
{
    public partial class CMAboutDlg : FormEx
    {
        public CMAboutDlg()
        {
            InitializeComponent();

            // These are set after InitializeComponent, which creates the labels with placeholder
            // text.
            TxtLabel_01.Text = "VTS Manager Version 2.1.2";
            TxtLabel_02.Text = "Copyright © 2008 Selnonor Technologies, Inc.";
            LnkInc.Text = "Selnonor Technologies, Inc.";
        }

        private void LnkInc_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            String targetURL = "http://www.vendor.example";
            ProcessStartInfo startInfo = new ProcessStartInfo("IEXPLORE.EXE");
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            startInfo.Arguments = targetURL;
            Process.Start(startInfo);
            LnkInc.LinkVisited = true;
        }

        private void BtnOK_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
