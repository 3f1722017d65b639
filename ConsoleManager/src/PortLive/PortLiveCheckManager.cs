/*
 * Runs a background polling loop that, on a schedule or on request, checks each configured device
 * port one at a time, then reports the results by e-mail and as an HTML file. Run is a state
 * machine (IDLE, LIVE_CHECK, SEND_EMAIL) that wakes every 5 seconds and does one step per wake
 * while holding _syncObject. The completion event handler takes the same lock, so it and the loop
 * never update the current port at the same time. Callers set ReloadConfig or ExecuteLiveCheck at
 * any time, call Start to launch the worker thread and Stop to end it; progress reaches them
 * through NotifyLogEvent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Net;
using System.Net.Mail;

using ConsoleManager.Database;
using ConsoleManager.PortLive.EventArguments;

namespace ConsoleManager.PortLive
{
    /// <summary>
    /// Only one port check is ever in flight: _portLiveCheck and _checkPort are set together when a
    /// port starts and cleared together when it finishes, fails to start or times out.
    /// </summary>
    public class PortLiveCheckManager
    {
        private Thread              _thread;
        /// <summary>
        /// Polled by the loop at each wake, so a stop request is noticed after at most one 5-second
        /// sleep plus whatever step is running.
        /// </summary>
        private bool                _isStop;
        /// <summary>
        /// One-shot request flags. They are read and cleared only in the IDLE state, so a request
        /// made during a round waits until that round has finished.
        /// </summary>
        private bool                _reloadConfig;
        private bool                _executeLiveCheck;
        
        /// <summary>
        /// Start time of the current round. It is used for the e-mail subject, the report heading
        /// and the report file name, so all three show the same time.
        /// </summary>
        private DateTime            _checkStartDateTime = DateTime.Now;

        private PortLiveConfig       _portLiveConfig;
        /// <summary>
        /// Devices loaded with their port lists. Each port's Status records its progress in a
        /// round: NONE means not yet checked.
        /// </summary>
        private List<PortLiveDevice> _portLiveDevice;

        private PortLiveCheck            _portLiveCheck;
        private PortLivePort             _checkPort;
        /// <summary>
        /// Defaults to IDLE (value 0), so a new manager waits for the schedule or a manual request
        /// before checking anything.
        /// </summary>
        private LiveCheckStatus          _status;

        /// <summary>
        /// Guards the round state shared by the loop and portLiveCheck_PortLiveCheckCompleteEvent.
        /// </summary>
        private object _syncObject = new object();

        private enum LiveCheckStatus
        {
            IDLE = 0,
            LIVE_CHECK = 1,
            SEND_EMAIL = 2,
        }

        #region Constructor
        public PortLiveCheckManager() {
        }
        #endregion

        #region Public interface
        /// <summary>
        /// Asks the loop to reread the config and the device list from the database at its next
        /// IDLE step.
        /// </summary>
        public bool ReloadConfig {
            set {
                _reloadConfig = value;
            }
        }
        /// <summary>
        /// Asks for a round to start at the next IDLE step even if the interval has not passed. The
        /// request is dropped if checking is turned off in the config.
        /// </summary>
        public bool ExecuteLiveCheck {
            set {
                _executeLiveCheck = value;
            }
        }
        #endregion

        #region Start / Stop method
        /// <summary>
        /// Returns true without doing anything when the worker is already alive. _isStop is reset
        /// before the new thread starts so that an earlier Stop does not end it at once.
        /// </summary>
        public bool Start() {
            try {
                if (_thread != null && _thread.IsAlive) {
                    return true;
                }

                _isStop = false;

                _thread = new Thread(new ThreadStart(this.Run));
                _thread.Start();
                return true;
            }
            catch(Exception) {
                _thread = null;
                return false;
            }
        }
        /// <summary>
        /// Waits up to 10 seconds for the loop to see _isStop and exit, then aborts the thread.
        /// Either way _thread is cleared so that Start can create a new one.
        /// </summary>
        public void Stop() {
            if (_thread == null || _thread.IsAlive == false) {
                _thread = null;
                return;
            }

            try {
                _isStop = true;

                if (!_thread.Join(10000)) {
                    _thread.Abort();
                    _thread.Join();
                }
            }
            catch(Exception) {}
            finally {
                _thread = null;
            }
        }
        #endregion

        #region Port Live Check thread method
        /// <summary>
        /// Thread body. If any exception escapes a step, the whole loop ends and the thread exits.
        /// Because IsAlive is then false, a later Start launches a fresh thread.
        /// </summary>
        public void Run() {
            try {
                try {
                    _portLiveConfig = DatabaseManager.Instance.GetPortLiveConfig();
                    _portLiveDevice = DatabaseManager.Instance.GetPortLiveDevice(true);

                    // If no check date has been stored yet, now is saved as the date. This gives
                    // the interval a starting point and keeps ParseExact below from getting an
                    // empty string.
                    if (String.IsNullOrEmpty(_portLiveConfig.CheckDate.Trim())) {
                        _portLiveConfig.CheckDate = DateTime.Now.ToString("yyyyMMddHHmmss");
                        DatabaseManager.Instance.UpdatePortLiveCheckDate(_portLiveConfig.CheckDate);
                    }

                    while (!_isStop) {
                        // A `continue` inside this block leaves the lock and skips the 5-second
                        // sleep, so the reloaded config is acted on at once.
                        lock (_syncObject) {
                            if (LiveCheckStatus.IDLE.Equals(_status)) {
                                if (_reloadConfig) {
                                    PortLiveConfig    checkPortLiveConfig       = DatabaseManager.Instance.GetPortLiveConfig();
                                    _portLiveDevice = DatabaseManager.Instance.GetPortLiveDevice(true);
                                    
                                    // If checking was switched on or off, or the stored check date
                                    // changed, the interval restarts from now. Otherwise the
                                    // previous date is kept, so a reload alone does not delay the
                                    // next scheduled round.
                                    if (checkPortLiveConfig.IsCheck != _portLiveConfig.IsCheck
                                            || !checkPortLiveConfig.CheckDate.Equals(_portLiveConfig.CheckDate)) {
                                        checkPortLiveConfig.CheckDate = DateTime.Now.ToString("yyyyMMddHHmmss");
                                        DatabaseManager.Instance.UpdatePortLiveCheckDate(checkPortLiveConfig.CheckDate);
                                    }
                                    
                                    _portLiveConfig     = checkPortLiveConfig;
                                    _reloadConfig   = false;
                                    continue;
                                }
                                
                                if (_portLiveConfig.IsCheck) {
                                    DateTime  dateTime   = DateTime.ParseExact(_portLiveConfig.CheckDate, "yyyyMMddHHmmss",
                                                                               System.Globalization.DateTimeFormatInfo.InvariantInfo,
                                                                               System.Globalization.DateTimeStyles.None);
                                    TimeSpan timeSpan = DateTime.Now - dateTime;
                                    // Example: with Hour 6 and the last check 6.5 hours ago, 6 <
                                    // 6.5 starts a round; at exactly 6.0 hours it waits. The new
                                    // date is saved before checking begins, so the next interval
                                    // is counted from the start of this round.
                                    if (_executeLiveCheck || _portLiveConfig.Hour < timeSpan.TotalHours) {
                                        _executeLiveCheck       = false;
                                        _checkStartDateTime   = DateTime.Now;
                                        _portLiveConfig.CheckDate = _checkStartDateTime.ToString("yyyyMMddHHmmss");
                                        DatabaseManager.Instance.UpdatePortLiveCheckDate(_portLiveConfig.CheckDate);
                                        
                                        // Setting every port back to NONE is what makes NextPort
                                        // walk the full list again in this round.
                                        InitPort(_portLiveDevice);
                                        
                                        _portLiveCheck    = null;
                                        _checkPort        = null;
                                        _status           = LiveCheckStatus.LIVE_CHECK;

                                        FireNotifyLogEvent("[Port Live Check] Start.");
                                    }
                                } else {
                                    // While checking is disabled, manual requests are discarded
                                    // instead of queued.
                                    _executeLiveCheck = false;
                                }
                            } else if (LiveCheckStatus.LIVE_CHECK.Equals(_status)) {
                                if (_portLiveCheck == null) {
                                    // Picks the first port still NONE. Every outcome below sets
                                    // the status to something else or clears the pair, so the next
                                    // wake moves on. A completion event that reports NONE leaves
                                    // the port to be picked again.
                                    _checkPort = NextPort(_portLiveDevice);
                                    if (_checkPort == null) {
                                        _portLiveCheck    = null;
                                        _checkPort        = null;
                                        _status           = LiveCheckStatus.SEND_EMAIL;
                                    } else {
                                        _portLiveCheck = new PortLiveCheck(_checkPort.Id);
                                        // Protocol codes map as follows: 3 is SSHAuto, 4 is Raw,
                                        // and any other value falls back to Telnet.
                                        Garmeto.Client.SSH.SupportedProtocols protocol = Garmeto.Client.SSH.SupportedProtocols.Telnet;
                                        if (3 == _checkPort.Protocol) {
                                            protocol = Garmeto.Client.SSH.SupportedProtocols.SSHAuto;
                                        } else if (4 == _checkPort.Protocol) {
                                            protocol = Garmeto.Client.SSH.SupportedProtocols.Raw;
                                        }
                                        
                                        _portLiveCheck.Host                 = _checkPort.Host;
                                        _portLiveCheck.Port                 = _checkPort.PortNo;
                                        _portLiveCheck.Login                = _checkPort.LoginId;
                                        _portLiveCheck.Password             = _checkPort.LoginPassword;
                                        _portLiveCheck.Protocol             = protocol;
                                        _portLiveCheck.Timeout              = 20;
                                        _portLiveCheck.KeepAlives           = 10;
                                        _portLiveCheck.LiveCheckCommand     = _checkPort.Command;
                                        // The handler is subscribed before Start so that a check
                                        // that finishes immediately still reports back.
                                        _portLiveCheck.PortLiveCheckCompleteEvent += new EventHandler<PortLiveCheckCompleteEventArgs>(portLiveCheck_PortLiveCheckCompleteEvent);

                                        // If the check cannot start, the port is marked FAIL with
                                        // an error string and the pair is cleared. The next wake
                                        // then goes on to the following port.
                                        if (!_portLiveCheck.Start()) {
                                            _checkPort.Status       = PortLiveStatus.FAIL;
                                            _checkPort.ErrorString  = "포트 체크 프로세서 실행 실패";

                                            _portLiveCheck    = null;
                                            _checkPort        = null;
                                        }
                                    }
                                } else {
                                    // Watchdog: if the running check has not updated AliveDateTime
                                    // for more than one minute, it is stopped and the port is
                                    // marked FAIL so the round can continue.
                                    DateTime  aliveDateTime = _portLiveCheck.AliveDateTime;
                                    TimeSpan  timeSpan      = DateTime.Now - aliveDateTime;
                                    
                                    if (1 < timeSpan.TotalMinutes) {
                                        _portLiveCheck.Stop();
                                        _checkPort.Status       = PortLiveStatus.FAIL;
                                        _checkPort.ErrorString  = "포트 체크 프로세서 처리시간 초과";

                                        _portLiveCheck    = null;
                                        _checkPort        = null;
                                    }
                                }
                            } else if (LiveCheckStatus.SEND_EMAIL.Equals(_status)) {
                                // With no ports configured, no report, mail or file is produced,
                                // and the state simply returns to IDLE.
                                if (0 < TotalPortCount(_portLiveDevice)) {
                                    // Port Live Check Report 가져오기
                                    string portLiveReport = PortLiveReport(_checkStartDateTime, _portLiveDevice);

                                    // 메일발송
                                    if (_portLiveConfig.IsEmail && 0 < _portLiveConfig.MailCount) {
                                        // The subject is the round start in brackets, formatted
                                        // yyyy-MM-dd HH:mm, followed by the fixed report title.
                                        StringBuilder subject = new StringBuilder();
                                        subject.Append("[");
                                        subject.Append(_checkStartDateTime.ToString("yyyy-MM-dd HH:mm"));
                                        subject.Append("] ");
                                        subject.Append("VTS Manager - Port Live Check Report");

                                        // A failed send is only logged. The report is still saved
                                        // to disk and the round still ends.
                                        if( SendMail(_portLiveConfig, subject.ToString(), portLiveReport) ) {
                                            FireNotifyLogEvent("[Port Live Check] Send mail successed.");
                                        }else {
                                            FireNotifyLogEvent("[Port Live Check] Send mail failed.");
                                        }
                                    }

                                    // Reports go in a portreport folder under the application
                                    // path, which is created on first use.
                                    StringBuilder reportPath = new StringBuilder();
                                    reportPath.Append(Program.ApplicationPath);
                                    reportPath.Append("/");
                                    reportPath.Append("portreport");

                                    if (!Directory.Exists(reportPath.ToString())) {
                                        Directory.CreateDirectory(reportPath.ToString());
                                    }

                                    // The name holds the round start to the minute, for example
                                    // "[yyyyMMdd HHmm]pr.html". FileMode.Create overwrites an
                                    // earlier report from the same minute.
                                    string reportName = "[{DATETIME}]pr.html".Replace("{DATETIME}", _checkStartDateTime.ToString("yyyyMMdd HHmm"));
                                    using (FileStream reportFile = new FileStream(reportPath.ToString()+"/"+reportName, FileMode.Create, FileAccess.Write, FileShare.Read)) {
                                        // The saved copy drops the notification-only footer line,
                                        // which only makes sense in the e-mail. Encoding.Default
                                        // writes the text in the system's ANSI code page.
                                        portLiveReport      = portLiveReport.Replace("※ This message is a notification-only email.", "");
                                        Byte[] info         = System.Text.Encoding.Default.GetBytes(portLiveReport);
                                        reportFile.Write(info, 0, info.Length);
                                    }
                                    FireNotifyLogEvent("[Port Live Check] Completed.");
                                }

                                // Going back to IDLE ends the round. The next round is again
                                // decided by the interval check or a manual request.
                                _portLiveCheck    = null;
                                _checkPort        = null;
                                _status           = LiveCheckStatus.IDLE;
                            }
                        }

                        Thread.Sleep(5 * 1000);
                    }
                }
                catch(Exception exception) {
                    // Only the stack trace is written to the console, and the loop has already
                    // ended at this point.
                    Console.WriteLine(exception.StackTrace);
                }
            }
            finally {
                // Runs however the loop exits, so a check still in flight is stopped along with
                // the thread.
                if (_portLiveCheck != null) {
                    _portLiveCheck.Stop();
                }
            }
        }

        /// <summary>
        /// Completion callback from PortLiveCheck. The Id comparison ignores late events from a
        /// check that was already abandoned by the watchdog, so that result cannot overwrite the
        /// port now being checked.
        /// </summary>
        private void portLiveCheck_PortLiveCheckCompleteEvent(object sender, PortLiveCheckCompleteEventArgs e) {
            lock (_syncObject) {
                if (_checkPort != null && _checkPort.Id.Equals(e.Id)) {
                    _checkPort.Status   = e.PortStatus;
                    _portLiveCheck      = null;
                    _checkPort          = null;
                }
            }
        }
        #endregion

        #region
        /// <summary>
        /// Resets every port of every device to NONE. NextPort relies on this to restart the round
        /// from the first port.
        /// </summary>
        public void InitPort(List<PortLiveDevice> portLiveDeviceList) {
            foreach (PortLiveDevice portLiveDevice in portLiveDeviceList) {
                foreach (PortLivePort portLivePort in portLiveDevice.PortList()) {
                    portLivePort.Status = PortLiveStatus.NONE;
                }
            }
        }

        /// <summary>
        /// Sums each device's PortCount. Zero causes the report and mail step to be skipped.
        /// </summary>
        public int TotalPortCount(List<PortLiveDevice> portLiveDeviceList) {
            int totalPortCount = 0;
            foreach (PortLiveDevice portLiveDevice in portLiveDeviceList) {
                totalPortCount += portLiveDevice.PortCount;
            }
            return totalPortCount;
        }

        /// <summary>
        /// Scans devices in list order, then ports in PortList order, and returns the first port
        /// still NONE. It returns null once every port has a result, which moves the loop to
        /// SEND_EMAIL.
        /// </summary>
        public PortLivePort NextPort(List<PortLiveDevice> portLiveDeviceList) {
            foreach (PortLiveDevice portLiveDevice in portLiveDeviceList) {
                foreach (PortLivePort portLivePort in portLiveDevice.PortList()) {
                    if (PortLiveStatus.NONE.Equals(portLivePort.Status)) {
                        return portLivePort;
                    }
                }
            }
            return null;
        }
        #endregion

        #region Create Report
        /// <summary>
        /// Builds the report as a single HTML string: a header with the check time, one table row
        /// per port grouped by device, then OK and Fail totals.
        /// </summary>
        public string PortLiveReport(DateTime startDateTime, List<PortLiveDevice> portLiveDeviceList) {
            StringBuilder buffer = new StringBuilder();

            buffer.Append("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">").Append("\r\n");
            buffer.Append("<html>").Append("\r\n");
            buffer.Append("<head>").Append("\r\n");
            buffer.Append("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=euc-kr\">").Append("\r\n");
            buffer.Append("\t<title>VTS Manager - Port Live Check Report</title>").Append("\r\n");
            buffer.Append("\t<style type=\"text/css\">").Append("\r\n");
            buffer.Append("\t\t* {margin:0; padding:0;}").Append("\r\n");
            buffer.Append("\t\tbody {margin-left:20;}").Append("\r\n");
            buffer.Append("\t\timg {border:0;}").Append("\r\n");
            buffer.Append("\t\t.bbs { font:25px arial; font-weight:bold; color:#666666;}").Append("\r\n");
            buffer.Append("\t\t.bbs_date { font:12px dotum; color:#999999;}").Append("\r\n");
            buffer.Append("\t\t.bbs_property {width:630; text-align:center; border-bottom:0px solid #aab9c8; font:12px Dotum; border-collapse:collapse;}").Append("\r\n");
            buffer.Append("\t\t.bbs_property caption {display:none;}").Append("\r\n");
            buffer.Append("\t\t.bbs_property th {padding:7px 0 4px 0; background-color:#cbd8e6; border-top:2px solid #aab9c8; border-left:1px solid #aab9c8; border-right:1px solid #aab9c8; font:12px dotum; font-weight:bold; color:#6490bf;}").Append("\r\n");
            buffer.Append("\t\t.bbs_property td {padding:6px 0 4px 0; border:1px solid #bfbfbf; color:#4C4C4C;}").Append("\r\n");
            buffer.Append("\t\t.bbs_property td.line\t{padding:7px 0 4px 0; border:1px solid #ffffff border-bottom:1px solid #ffffff border-right:1px solid #ffffff border-left:1px solid #bfbfbf background-color:#ffffff; border-top:1px solid #aab9c8;}").Append("\r\n");
            buffer.Append("\t\t.bbs_property td.total\t{padding:7px 0 4px 0; border:1px solid #aab9c8 border-left:1px solid #aab9c8;border-right:1px solid #aab9c8; background-color:#88aed7; border-top:1px solid #aab9c8;font-weight:bold; color:#ffffff;}").Append("\r\n");
            buffer.Append("\t\t.bbs_property td.txt\t{font-weight:bold; color:#ff0000;}").Append("\r\n");
            buffer.Append("\t\t.bbs_property td.num\t{font-weight:bold; color:#000000;background-color:#eaeef1;}").Append("\r\n");
            buffer.Append("\t</style>").Append("\r\n");
            buffer.Append("</head>").Append("\r\n");
            buffer.Append("<body>").Append("\r\n");
            buffer.Append("<table cellspacing=\"0\" width=630>").Append("\r\n");
            buffer.Append("\t<tr>").Append("\r\n");
            buffer.Append("\t\t<td align=center style='padding:40 0 30 0' class=bbs>VTS Manager - Port Live Check Report</td>").Append("\r\n");
            buffer.Append("\t</tr>").Append("\r\n");
            buffer.Append("\t<tr>").Append("\r\n");
            buffer.Append("\t\t<td align=right style='padding:10 0 10 20' class=bbs_date>Checking time : ").Append(startDateTime.ToString("yyyy-MM-dd HH:mm:ss")).Append("</td>").Append("\r\n");
            buffer.Append("\t</tr>").Append("\r\n");
            buffer.Append("</table>").Append("\r\n");
            buffer.Append("<table cellspacing=\"0\" class=\"bbs_property\">").Append("\r\n");
            buffer.Append("\t<thead>").Append("\r\n");
            buffer.Append("\t\t<tr>").Append("\r\n");
            buffer.Append("\t\t\t<th scope=\"col\">Device name</th>").Append("\r\n");
            buffer.Append("\t\t\t<th scope=\"col\">Device IP</th>").Append("\r\n");
            buffer.Append("\t\t\t<th scope=\"col\">Port title</th>").Append("\r\n");
            buffer.Append("\t\t\t<th scope=\"col\">Port No</th>").Append("\r\n");
            buffer.Append("\t\t\t<th scope=\"col\">Status</th>").Append("\r\n");
            buffer.Append("\t\t</tr>").Append("\r\n");
            buffer.Append("\t</thead>").Append("\r\n");
            buffer.Append("\t<tbody>").Append("\r\n");

            // Any status other than SUCCESS counts as Fail, including a port that was never
            // reached and is still NONE.
            int okCount = 0;
            int failCount = 0;


            // Devices with no ports are left out. Otherwise a rowspan of zero would leave the name
            // and IP cells without any port rows.
            foreach (PortLiveDevice device in portLiveDeviceList) {
                if (0 < device.PortCount) {
                    buffer.Append("\t\t<tr>").Append("\r\n");
                    // The name and IP cells span all of the device's ports, so they appear only in
                    // the first row. This relies on PortCount matching the number of entries
                    // PortList yields.
                    buffer.Append("\t\t\t<td scope=\"row\" rowspan=").Append(device.PortCount).Append(">").Append(device.Name).Append("</td>").Append("\r\n");
                    buffer.Append("\t\t\t<td rowspan=").Append(device.PortCount).Append(">").Append(device.Ip).Append("</td>").Append("\r\n");

                    // The first port reuses the row opened above. Later ports open their own rows.
                    // For a device with 3 ports, the table gets rowspan=3 and three closing </tr>.
                    bool first = true;
                    foreach (PortLivePort port in device.PortList()) {
                        if (first) {
                            first = false;
                        } else {
                            buffer.Append("\t\t<tr>").Append("\r\n");
                        }
                        buffer.Append("\t\t\t<td>")          .Append(port.Title).Append("</td>").Append("\r\n");
                        buffer.Append("\t\t\t<td>")          .Append(port.PortNo).Append("</td>").Append("\r\n");
                        // Example: two devices with two ports each, three SUCCESS and one FAIL,
                        // gives OK 3 and Fail 1 in the totals below.
                        if (PortLiveStatus.SUCCESS.Equals(port.Status)) {
                            okCount++;
                            buffer.Append("\t\t\t<td>OK</td>").Append("\r\n");
                        } else {
                            failCount++;
                            buffer.Append("\t\t\t<td class=txt>Fail</td>").Append("\r\n");
                        }
                        buffer.Append("\t\t</tr>").Append("\r\n");
                    }
                }
            }
            // The totals rows use two blank cells to line up under Device name and Device IP, and
            // colspan=2 so the count covers the Port No and Status columns.
            buffer.Append("\t\t<tr>").Append("\r\n");
            buffer.Append("\t\t\t<td class=line>&nbsp;</td>").Append("\r\n");
            buffer.Append("\t\t\t<td class=line>&nbsp;</td>").Append("\r\n");
            buffer.Append("\t\t\t<td class=total>OK</td>").Append("\r\n");
            buffer.Append("\t\t\t<td colspan=2 class=num>").Append(okCount).Append("</td>").Append("\r\n");
            buffer.Append("\t\t</tr>").Append("\r\n");
            buffer.Append("\t\t<tr>").Append("\r\n");
            buffer.Append("\t\t\t<td class=line>&nbsp;</td>").Append("\r\n");
            buffer.Append("\t\t\t<td class=line>&nbsp;</td>").Append("\r\n");
            buffer.Append("\t\t\t<td class=total>Fail</td>").Append("\r\n");
            buffer.Append("\t\t\t<td colspan=2 class=num>").Append(failCount).Append("</td>").Append("\r\n");
            buffer.Append("\t\t</tr>").Append("\r\n");

            buffer.Append("\t</tbody>").Append("\r\n");
            buffer.Append("</table>").Append("\r\n");
            buffer.Append("<br><br>").Append("\r\n");
            buffer.Append("<table cellspacing=\"0\" width=630>").Append("\r\n");
            buffer.Append("\t<tr>").Append("\r\n");
            // The saved file copy removes this exact footer text, so any change here must also be
            // made in that Replace call.
            buffer.Append("\t\t<td align=left style='padding:10 0 10 20' class=bbs_date>※ This message is a notification-only email.</td>").Append("\r\n");
            buffer.Append("\t</tr>").Append("\r\n");
            buffer.Append("</table>").Append("\r\n");
            buffer.Append("</body>").Append("\r\n");
            buffer.Append("</html>").Append("\r\n");            
            return buffer.ToString();
    	}
        #endregion

        #region Send Mail
        /// <summary>
        /// Sends one HTML message to every address in config.MailList through the SMTP server of the
        /// settings (Constants.SmtpServer, SmtpPort, SmtpSsl). It returns false on any exception, so
        /// the caller only logs the failure.
        /// </summary>
        private bool SendMail(PortLiveConfig config, string toSubject, string toBody) {
            try {
                string smtp             = Constants.SmtpServer;
                string gmailId          = Constants.SEND_MAIL_SMTP_ID;
                string gmailPassword    = Constants.SEND_MAIL_SMTP_PASSWORD;
                string fromEMail        = Constants.SEND_MAIL_ADDRESS;
                string fromName         = Constants.SEND_MAIL_NAME;

                // Configure the mail message
                using (MailMessage message = new MailMessage()) {
                // The sender name, subject and body are encoded as UTF-8 so that non-ASCII text
                // survives transport.
                message.From = new MailAddress(fromEMail, fromName, System.Text.Encoding.UTF8);

                message.Subject         = toSubject;
                message.Body            = toBody;
                message.IsBodyHtml      = true;
                message.BodyEncoding    = System.Text.Encoding.UTF8;
                message.SubjectEncoding = System.Text.Encoding.UTF8;

                foreach (string email in config.MailList()) {
                    message.To.Add(email);
                }


                using (SmtpClient smtpClient = new SmtpClient(smtp)) {
                smtpClient.Port         = Constants.SmtpPort;
                smtpClient.Credentials  = new NetworkCredential(gmailId, gmailPassword);
                smtpClient.EnableSsl    = Constants.SmtpSsl;
                smtpClient.Send(message);
                }
                }
                return true;
            }
            catch (System.Exception) {
                return false;
            }
        }
        #endregion

        #region Notify event
        /// <summary>
        /// Private backing event behind the public NotifyLogEvent accessors.
        /// </summary>
        private event EventHandler<PortLiveCheckManagerNotifyLogEventArgs> _notifyLogEvent;
        public event EventHandler<PortLiveCheckManagerNotifyLogEventArgs> NotifyLogEvent
        {
            add {
                _notifyLogEvent += value;
            }

            remove {
                _notifyLogEvent -= value;
            }
        }
        /// <summary>
        /// Handlers run on the worker thread and, when called from Run, inside _syncObject. A slow
        /// handler therefore holds up the loop and the completion callback.
        /// </summary>
        private void FireNotifyLogEvent(string log) {
            if (_notifyLogEvent != null) {
                _notifyLogEvent(this, new PortLiveCheckManagerNotifyLogEventArgs(log));
            }
        }
        #endregion


    }
}
