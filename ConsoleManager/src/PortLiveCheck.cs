/*
 * Loads the live-check settings and the device list from DatabaseManager once, on Load, and then
 * every handler edits those in-memory objects directly: the flags, hour and mail list on
 * _portLiveConfig, and login data on the PortLivePort objects held in lsvPort item tags. Nothing
 * reaches the database until Apply or OK passes both objects to UpdatePortLiveConfig, and only a
 * successful save raises the change event. Cancel just closes, without saving. Editing ports takes
 * two steps: clicking or selecting a row fills the edit fields, and Modify copies those fields
 * onto every ticked row.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ConsoleManager.Database;

namespace ConsoleManager
{
    public partial class PortLiveCheck : Form
    {
        #region PortLiveConfigChangeEvent 이벤트

        /// <summary>
        /// Raised by both Apply and OK, only after UpdatePortLiveConfig reports success, with this
        /// form as sender and empty arguments.
        /// </summary>
        public event EventHandler<EventArgs> PortLiveConfigChangeEvent;
        private void FirePortLiveConfigChangeEvent()
        {
            // Invoking a delegate with no subscribers would throw a NullReferenceException, so the
            // event is only raised when at least one handler is attached.
            if (PortLiveConfigChangeEvent != null)
            {
                PortLiveConfigChangeEvent(this, new EventArgs());
            }
        }

        #endregion

        /// <summary>
        /// The change handlers dereference this field. Load assigns it before it sets the controls,
        /// because setting each control fires its handler, which writes the same value back here.
        /// </summary>
        private PortLiveConfig _portLiveConfig;
        /// <summary>
        /// The same device objects become the cboDevice items. Apply and OK save this list together
        /// with the config.
        /// </summary>
        private List<PortLiveDevice> _portLiveDeviceList;

        public PortLiveCheck()
        {
            InitializeComponent();
        }

        private void PortLiveCheck_Load(object sender, EventArgs e)
        {
            _portLiveConfig = DatabaseManager.Instance.GetPortLiveConfig();
            chkCheckUse.Checked = _portLiveConfig.IsCheck;
            nudCheckHour.Value = _portLiveConfig.Hour;
            chkMailUse.Checked = _portLiveConfig.IsEmail;
            foreach (string mail in _portLiveConfig.MailList())
            {
                ListViewItem lviItem = new ListViewItem(mail);
                lsvMail.Items.Add(lviItem);
            }

            // With no DisplayMember set, the combo box shows each device through its ToString. No
            // device is selected here, so lsvPort stays empty until the user picks one.
            _portLiveDeviceList = DatabaseManager.Instance.GetPortLiveDevice(false);
            foreach (PortLiveDevice portLiveDevice in _portLiveDeviceList)
            {
                cboDevice.Items.Add(portLiveDevice);
            }
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            // Apply leaves the dialog open. On failure it shows an error and returns before the
            // event, so listeners only hear about settings that were saved.
            if (!DatabaseManager.Instance.UpdatePortLiveConfig(_portLiveConfig, _portLiveDeviceList))
            {
                MessageBox.Show("설정값 적용에 실패하였습니다.", "VTS Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            MessageBox.Show("설정값이 적용되었습니다.", "VTS Manager", MessageBoxButtons.OK, MessageBoxIcon.Information);
            FirePortLiveConfigChangeEvent();
        }

        /// <summary>
        /// Does the same save as Apply, without a success message. The dialog closes only on
        /// success, so a failed save keeps it open with the edits still in place.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!DatabaseManager.Instance.UpdatePortLiveConfig(_portLiveConfig, _portLiveDeviceList))
            {
                MessageBox.Show("설정값 적용에 실패하였습니다.", "VTS Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            FirePortLiveConfigChangeEvent();
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void chkCheckUse_CheckedChanged(object sender, EventArgs e)
        {
            _portLiveConfig.IsCheck = chkCheckUse.Checked;
        }

        private void nudCheckHour_ValueChanged(object sender, EventArgs e)
        {
            // The up-down allows whole numbers from 1 to 9999 only, so the cast drops nothing. For
            // example, 24 is stored as 24.
            _portLiveConfig.Hour = (int)nudCheckHour.Value;
        }

        private void chkMailUse_CheckedChanged(object sender, EventArgs e)
        {
            _portLiveConfig.IsEmail = chkMailUse.Checked;
        }

        /// <summary>
        /// Checks run in order: empty after trimming, then format, then duplicates. An entry is
        /// added only after all three pass, and it goes into both the list view and the config so
        /// the two stay in step.
        /// </summary>
        private void btnMailInsert_Click(object sender, EventArgs e)
        {
            string mail = txtMail.Text.Trim();
            if (string.IsNullOrEmpty(mail))
            {
                MessageBox.Show("이메일을 입력해주세요.", "VTS Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtMail.Focus();
                return;
            }
            if (!EmailRegex(mail))
            {
                MessageBox.Show("이메일 형식이 정확하지않습니다.\r\n다시 입력해주세요.", "VTS Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtMail.Focus();
                return;
            }
            
            for (int i = 0; i < lsvMail.Items.Count; i++)
            {
                if (mail.Equals(lsvMail.Items[i].SubItems[0].Text))
                {
                    MessageBox.Show("이미 등록되어있는 이메일입니다.", "VTS Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    txtMail.Focus();
                    return;
                }
            }

            ListViewItem lviItem = new ListViewItem(mail);
            lsvMail.Items.Add(lviItem);
            _portLiveConfig.AddMail(mail);
            txtMail.Text = string.Empty;
        }

        private void btnMailDelete_Click(object sender, EventArgs e)
        {
            // lsvMail is single-select, so only the first selected item is ever removed. The
            // config entry is removed by the item's text.
            if (lsvMail.SelectedItems == null || 0 >= lsvMail.SelectedItems.Count
                || lsvMail.SelectedItems[0] == null)
            {
                MessageBox.Show("삭제할 항목을 선택하여주세요.", "VTS Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            ListViewItem lviItem = lsvMail.SelectedItems[0];
            string mail = lviItem.Text;
            lsvMail.Items.Remove(lviItem);
            _portLiveConfig.RemoveMail(mail);
            lsvMail.Focus();
        }

        private void cboDevice_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing the fields first means Modify can't copy values shown for the previous
            // device onto the new device's ports. Unticking chkAll fires its handler, but the list
            // is already empty by then.
            lsvPort.Items.Clear();
            chkAll.Checked = false;
            chkPortCheckUse.Checked = false;
            txtPortId.Text = string.Empty;
            txtPortPassword.Text = string.Empty;
            txtPortCommand.Text = string.Empty;
            if (-1 == cboDevice.SelectedIndex)
            {
                return;
            }
            PortLiveDevice portLiveDevice = (PortLiveDevice)cboDevice.SelectedItem;
            foreach (PortLivePort portLivePort in portLiveDevice.PortList())
            {
                // With CheckBoxes on, the tick box sits in the first column, so its text is left
                // empty. Subitems 1 to 4 match the header order, and Modify rewrites indexes 3
                // (User ID) and 4 (Command).
                ListViewItem lviItem = new ListViewItem(""); // 체크박스 추가 공간
                lviItem.SubItems.Add(portLivePort.Title);
                lviItem.SubItems.Add(portLivePort.PortNo.ToString());
                lviItem.SubItems.Add(portLivePort.LoginId);
                lviItem.SubItems.Add(portLivePort.Command);
                lviItem.Checked = false;
                // MouseDown, SelectedIndexChanged and Modify all cast this tag back to reach and
                // change the port.
                lviItem.Tag = portLivePort;
                lsvPort.Items.Add(lviItem);
            }
        }

        private void lsvPort_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
        }

        /// <summary>
        /// Refills the fields even when a click doesn't change the selection. Setting Selected also
        /// raises SelectedIndexChanged, which loads the same values. Clicking empty space clears
        /// the fields but keeps the current selection.
        /// </summary>
        private void lsvPort_MouseDown(object sender, MouseEventArgs e)
        {
            //특정 좌표에서의 ListViewItem을 반환받는다.
            if ((lsvPort.GetItemAt(e.X, e.Y) != null))
            {
                ListViewItem lsvItem = null;
                //특정 좌표에서의 ListViewItem을 반환받는다.
                lsvItem = lsvPort.GetItemAt(e.X, e.Y);
                //ListViewItem을 선택한다. 
                lsvItem.Selected = true;
                PortLivePort portLivePort = (PortLivePort)lsvItem.Tag;
                
                chkPortCheckUse.Checked = portLivePort.IsCheck;
                txtPortId.Text = portLivePort.LoginId.Trim();
                txtPortPassword.Text = portLivePort.LoginPassword.Trim();
                txtPortCommand.Text = portLivePort.Command.Trim();
            }
            else
            {
                chkPortCheckUse.Checked = false;
                txtPortId.Text = string.Empty;
                txtPortPassword.Text = string.Empty;
                txtPortCommand.Text = string.Empty;
            }
        }

        /// <summary>
        /// Also covers selection changes made with the keyboard. When nothing is selected, the
        /// fields are reset.
        /// </summary>
        private void lsvPort_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListView.SelectedIndexCollection selecteds = lsvPort.SelectedIndices;
            if (0 < selecteds.Count)
            {
                PortLivePort portLivePort = (PortLivePort)lsvPort.Items[selecteds[0]].Tag;
                chkPortCheckUse.Checked = portLivePort.IsCheck;
                txtPortId.Text = portLivePort.LoginId.Trim();
                txtPortPassword.Text = portLivePort.LoginPassword.Trim();
                txtPortCommand.Text = portLivePort.Command.Trim();
            }
            else
            {
                chkPortCheckUse.Checked = false;
                txtPortId.Text = string.Empty;
                txtPortPassword.Text = string.Empty;
                txtPortCommand.Text = string.Empty;
            }
        }

        /// <summary>
        /// Works on ticked rows, not on the selected row. The ticked rows are counted first so that
        /// nothing changes when none is ticked. One set of field values is copied to every ticked
        /// port, so ticking three rows gives all three the same flag, login and command.
        /// </summary>
        private void btnPortModify_Click(object sender, EventArgs e)
        {
            if (0 >= lsvPort.Items.Count)
            {
                MessageBox.Show("수정할 항목이 존재하지않습니다.", "VTS Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            int checkCount = 0;
            for (int i = 0; i < lsvPort.Items.Count; i++)
            {
                ListViewItem lviItem = lsvPort.Items[i];
                if (lviItem.Checked)
                {
                    checkCount++;
                }
            }
            if (0 >= checkCount)
            {
                MessageBox.Show("수정할 항목을 선택하여주세요.", "VTS Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            for (int i = 0; i < lsvPort.Items.Count; i++)
            {
                ListViewItem lviItem = lsvPort.Items[i];
                
                if (lviItem.Checked)
                {
                    PortLivePort portLivePort = (PortLivePort)lviItem.Tag;

                    portLivePort.IsCheck = chkPortCheckUse.Checked;
                    // The chained assignment puts the same trimmed text in both the port and the
                    // visible column. The password is stored on the port only, since the list has
                    // no column for it.
                    lviItem.SubItems[3].Text = portLivePort.LoginId = txtPortId.Text.Trim();
                    portLivePort.LoginPassword = txtPortPassword.Text.Trim();
                    lviItem.SubItems[4].Text = portLivePort.Command = txtPortCommand.Text.Trim();
                }
            }
            MessageBox.Show("정상적으로 수정되었습니다.", "VTS Manager", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void chkAll_CheckedChanged(object sender, EventArgs e)
        {
            // Sets every row to match chkAll. Ticking rows one by one never updates chkAll itself.
            for (int i = 0; i < lsvPort.Items.Count; i++)
            {
                ListViewItem lviItem = lsvPort.Items[i];
               
                lviItem.Checked = chkAll.Checked;
            }
        }

        private bool EmailRegex(string email)
        {
            string pattern = @"^(([^<>()[\]\\.,;:\s@\""]+(\.[^<>()[\]\\.,;:\s@\""]+)*)|(\"".+\""))@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\])|(([a-zA-Z\-0-9]+\.)+[a-zA-Z]{2,}))$";
            System.Text.RegularExpressions.Regex exp = new System.Text.RegularExpressions.Regex(pattern);
            return exp.IsMatch(email);
        }

    }
}
