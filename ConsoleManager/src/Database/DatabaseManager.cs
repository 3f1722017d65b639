/*
 * Keeps one shared instance that opens a new OLE DB connection to a Jet database file on every
 * call, using a connection string built once in the constructor. InitTable prepares the schema by
 * creating CONFIG_INFO, seeding its PORT_LIVE row and adding the port-live columns to VTS_PORT, so
 * it must have run before the other methods can find the table and columns they query. In
 * CONFIG_INFO, the PORT_LIVE row holds the global settings in EX1 to EX4: enabled flag, hour, last
 * check date and e-mail flag. Each PORT_LIVE_EMAIL row holds one address in EX1. Devices are read
 * from VTS_DEVICE and their ports from VTS_PORT, and port settings are written back per device and
 * port.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Data.OleDb;
using System.Security.Cryptography;

namespace ConsoleManager.Database
{
    /// <summary>
    /// The private constructor makes Instance the only way to reach this class. It holds no open
    /// connection, only the connection string, and each method disposes its connection and command
    /// through using blocks.
    /// </summary>
    public sealed class DatabaseManager
    {
        //==================================================
        // Field
        //==================================================
        StringBuilder _connectionString;

        //==================================================
        // singleton
        //==================================================
        private DatabaseManager()
        {
            // The data source is the CM_DATA.vme file in a data folder under
            // Program.ApplicationPath, quoted so that paths with spaces work. The string also
            // carries the Jet database password needed to open the file.
            this._connectionString = new StringBuilder();
            _connectionString.Append("Provider=Microsoft.Jet.OLEDB.4.0;");
            _connectionString.Append("Data Source=\"");
            _connectionString.Append(Program.ApplicationPath);
            _connectionString.Append("/data\\CM_DATA.vme\";");
            _connectionString.Append("Persist ");
            _connectionString.Append("Security Info=True;");
            _connectionString.Append("Jet OLEDB:Database Password=<DB_PASSWORD>");
        }

        /// <summary>
        /// Created by the static initializer, so every caller shares this one instance and its
        /// connection string.
        /// </summary>
        private static DatabaseManager _databaseManager = new DatabaseManager();

        public static DatabaseManager Instance
        {
            get { return _databaseManager; }
        }

        /// <summary>
        /// Brings a database up to the schema the other methods expect and can be called
        /// repeatedly, because each step that may already have been done is tolerated rather than
        /// repeated.
        /// </summary>
        public void InitTable()
        {
            // The seed row turns port live off (EX1 'N'), sets the hour to 24, stores a single
            // space as the check date and turns e-mail off (EX4 'N'). These match the defaults
            // GetPortLiveConfig falls back to for nulls.
            string QUERY_PORT_LIVE_COUNT = "SELECT COUNT(*) FROM CONFIG_INFO WHERE NAME = 'PORT_LIVE'";
            string INSERT_PORT_LIVE = "INSERT INTO CONFIG_INFO (NAME, EX1, EX2, EX3, EX4) VALUES ('PORT_LIVE', 'N', '24', ' ', 'N')";

            string CREATE_CONFIG_INFO = "CREATE TABLE CONFIG_INFO (" +
                                        "NAME VARCHAR(255), " +
                                        "EX1 VARCHAR(255), " +
                                        "EX2 VARCHAR(255), " +
                                        "EX3 VARCHAR(255), " +
                                        "EX4 VARCHAR(255), " +
                                        "EX5 VARCHAR(255))";

            string[] ALTER = new string[]{
                                            "ALTER TABLE VTS_PORT ADD PORT_LIVE_YN VARCHAR(1)"
                                            ,"ALTER TABLE VTS_PORT ADD PORT_LIVE_LOGIN_ID VARCHAR(32)"
                                            ,"ALTER TABLE VTS_PORT ADD PORT_LIVE_LOGIN_PASSWORD VARCHAR(32)"
                                            ,"ALTER TABLE VTS_PORT ADD PORT_LIVE_COMMAND VARCHAR(255)"};

            using (OleDbConnection dbConnection = new OleDbConnection())
            using (OleDbCommand command = new OleDbCommand())
            {
                dbConnection.ConnectionString = this._connectionString.ToString();
                try
                {
                    dbConnection.Open();
                    command.Connection = dbConnection;
                    command.CommandText = CREATE_CONFIG_INFO;
                    // Any failure, such as the table already existing, is swallowed so that the
                    // seeding and column steps still run.
                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (Exception) { }
                    // count stays 0 if the query yields no row or a null, which leads to seeding
                    // below. A second call sees 1 and skips the insert, so the row is not
                    // duplicated.
                    int count = 0;
                    command.CommandText = QUERY_PORT_LIVE_COUNT;
                    using (OleDbDataReader dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read()) count = (dataReader.IsDBNull(0) ? 0 : (int)dataReader.GetValue(0));
                    }

                    if (0 >= count)
                    {
                        command.CommandText = INSERT_PORT_LIVE;
                        try
                        {
                            command.ExecuteNonQuery();
                        }
                        catch { }
                    }
                    // Each ALTER has its own try, so a column that already exists makes only that
                    // statement fail and the remaining columns are still added.
                    foreach (string sql in ALTER)
                    {
                        command.CommandText = sql;
                        try
                        {
                            command.ExecuteNonQuery();
                        }
                        catch { }
                    }
                }
                catch (Exception e)
                {
                    // Errors from opening the connection or from the count query are only printed
                    // and not rethrown, and the method returns normally.
                    System.Console.WriteLine(e.StackTrace);
                }
            }
        }
        /// <summary>
        /// 포트 라이브 설정 정보를 조회합니다.
        /// </summary>
        /// <returns>포트 라이브 설정 정보</returns>
        public PortLiveConfig GetPortLiveConfig()
        {
            // Starts from PortLiveConfig's own defaults, which are returned unchanged if no
            // PORT_LIVE row exists.
            PortLiveConfig item = new PortLiveConfig();
            using (OleDbConnection dbConnection = new OleDbConnection())
            using (OleDbCommand command = new OleDbCommand())
            {
                dbConnection.ConnectionString = this._connectionString.ToString();
                try
                {
                    dbConnection.Open();
                    command.Connection = dbConnection;
                    StringBuilder query = new StringBuilder();
                    query.Append("SELECT EX1, EX2, EX3, EX4 ");
                    query.Append("  FROM CONFIG_INFO ");
                    query.Append(" WHERE NAME = '").Append("PORT_LIVE").Append("'");

                    command.CommandText = query.ToString();
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Nulls fall back to the same defaults the seed row uses. If several
                            // PORT_LIVE rows exist, the loop leaves the values of the last one
                            // read.
                            string checkBoolean = (reader.IsDBNull(0) ? "N" : reader.GetString(0));
                            string time = (reader.IsDBNull(1) ? "24" : reader.GetString(1));
                            string date = (reader.IsDBNull(2) ? string.Empty : reader.GetString(2));
                            string emailBoolean = (reader.IsDBNull(3) ? "N" : reader.GetString(3));
                            // Only an exact "Y" counts as true; "y", "N" or a blank all give
                            // false.
                            item.IsCheck = ("Y".Equals(checkBoolean) ? true : false);
                            try
                            {
                                // A non-numeric hour, for example a blank, falls back to 24
                                // instead of failing the whole read.
                                item.Hour = int.Parse(time);
                            }
                            catch (Exception) { item.Hour = 24; }
                            // The date is kept as read, so a blank date saved as a single space
                            // comes back as " " rather than as an empty string.
                            item.CheckDate = date;
                            item.IsEmail = ("Y".Equals(emailBoolean) ? true : false);
                        }
                    }

                    // 이메일 정보 조회
                    query = new StringBuilder();
                    // Ordering by EX1 returns the addresses alphabetically. Rows whose address is
                    // null or only whitespace are skipped, and the others are added untrimmed.
                    query.Append("  SELECT EX1 ");
                    query.Append("    FROM CONFIG_INFO ");
                    query.Append("   WHERE NAME = '").Append("PORT_LIVE_EMAIL").Append("' ");
                    query.Append("ORDER BY EX1 ASC");

                    command.CommandText = query.ToString();
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string email = (reader.IsDBNull(0) ? string.Empty : reader.GetString(0));
                            if (!string.IsNullOrEmpty(email.Trim()))
                            {
                                item.AddMail(email);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e.StackTrace);
                    // Read failures are printed and then rethrown, so the caller never receives a
                    // partly filled config.
                    throw;
                }
                return item;
            }
        }
        /// <summary>
        /// 포트 라이브 설정을 업데이트 한다.
        /// </summary>
        /// <param name="portLiveConfig">포트 라이브 설정</param>
        /// <param name="portLiveDeviceList">포트 라이브 장비 리스트</param>
        /// <returns>성공여부</returns>
        public bool UpdatePortLiveConfig(PortLiveConfig portLiveConfig, List<PortLiveDevice> portLiveDeviceList)
        {
            // Every change runs in one transaction: the settings row, the full replacement of the
            // e-mail rows and each port's settings either all commit or all roll back.
            using (OleDbConnection dbConnection = new OleDbConnection())
            using (OleDbCommand command = new OleDbCommand())
            {
                OleDbTransaction transaction = null;
                dbConnection.ConnectionString = this._connectionString.ToString();
                try
                {
                    dbConnection.Open();
                    // BeginTransaction must follow Open, and the command is enlisted in the
                    // transaction because OLE DB refuses to run a command on a connection with a
                    // pending transaction unless it is enlisted.
                    transaction = dbConnection.BeginTransaction();

                    command.Connection = dbConnection;
                    command.Transaction = transaction;

                    // 포트 라이브 설정을 변경한다.
                    string isPortLive = (portLiveConfig.IsCheck ? "Y" : "N");
                    string hour = portLiveConfig.Hour.ToString();
                    // A blank check date is stored as a single space, as in the seed row. A null
                    // CheckDate makes Trim throw, which lands in the catch and returns false.
                    string checkDate = (string.IsNullOrEmpty(portLiveConfig.CheckDate.Trim()) ? " " : portLiveConfig.CheckDate);
                    string isEmail = (portLiveConfig.IsEmail ? "Y" : "N");
                    StringBuilder query = new StringBuilder();
                    query.Append("UPDATE CONFIG_INFO ");
                    query.Append("   SET EX1 = ?, ");
                    query.Append("       EX2 = ?, ");
                    query.Append("       EX3 = ?, ");
                    query.Append("       EX4 = ? ");
                    query.Append(" WHERE NAME = '").Append("PORT_LIVE").Append("'");
                    command.CommandText = query.ToString();
                    // OLE DB binds '?' markers by position, not by name, so these four values must
                    // stay in the order EX1 to EX4 used in the SQL; the @ names are only labels.
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@EX1", isPortLive);
                    command.Parameters.AddWithValue("@EX2", hour);
                    command.Parameters.AddWithValue("@EX3", checkDate);
                    command.Parameters.AddWithValue("@EX4", isEmail);
                    command.ExecuteNonQuery();

                    // 이전 메일 정보를 삭제한다.
                    query = new StringBuilder();
                    // Deleting every PORT_LIVE_EMAIL row and then inserting the current list
                    // replaces the stored addresses. Removed addresses disappear, and an address
                    // listed twice is stored twice.
                    query.Append("DELETE FROM CONFIG_INFO ");
                    query.Append("      WHERE NAME = '").Append("PORT_LIVE_EMAIL").Append("'");
                    command.CommandText = query.ToString();
                    // Drops the four parameters left over from the update, because this statement
                    // has no markers.
                    command.Parameters.Clear();
                    command.ExecuteNonQuery();

                    // 메일정보를 입력한다
                    List<string> mailList = new List<string>(portLiveConfig.MailList());
                    foreach (string mail in mailList)
                    {
                        // Each address is trimmed before it is stored, and blank ones are skipped.
                        if (!string.IsNullOrEmpty(mail.Trim()))
                        {
                            query = new StringBuilder();
                            query.Append("INSERT INTO CONFIG_INFO (NAME, EX1) ");
                            query.Append("     VALUES ('").Append("PORT_LIVE_EMAIL").Append("', ");
                            query.Append("             ?)");
                            command.CommandText = query.ToString();
                            command.Parameters.Clear();
                            command.Parameters.AddWithValue("@EX1", mail.Trim());
                            command.ExecuteNonQuery();
                        }
                    }

                    // 장비의 포트에 대한 라이브 설정을 변경한다.
                    foreach (PortLiveDevice device in portLiveDeviceList)
                    {
                        string deviceId = device.Id;
                        // Each port of each device is updated. A port with no matching REAL row in
                        // VTS_PORT changes nothing and raises no error.
                        foreach (PortLivePort port in device.PortList())
                        {
                            string portId = port.Id;
                            string isPort = (port.IsCheck ? "Y" : "N");
                            // Blank login, password and command values are stored as a single
                            // space, the same convention used for the check date; non-blank values
                            // are stored trimmed.
                            string loginId = (string.IsNullOrEmpty(port.LoginId.Trim()) ? " " : port.LoginId.Trim());
                            string loginPassword = (string.IsNullOrEmpty(port.LoginPassword.Trim()) ? " " : port.LoginPassword.Trim());
                            string portCommand = (string.IsNullOrEmpty(port.Command.Trim()) ? " " : port.Command.Trim());
                            query = new StringBuilder();
                            query.Append("UPDATE VTS_PORT ");
                            query.Append("   SET PORT_LIVE_YN = ?, ");
                            query.Append("       PORT_LIVE_LOGIN_ID = ?, ");
                            query.Append("       PORT_LIVE_LOGIN_PASSWORD = ?, ");
                            query.Append("       PORT_LIVE_COMMAND = ? ");
                            query.Append(" WHERE DEVICE_ID = ? ");
                            query.Append("   AND PORT_ID = ? ");
                            query.Append("   AND PORT_TYPE = '").Append("REAL").Append("'");
                            command.CommandText = query.ToString();
                            // The six parameters follow the order of the markers: the four SET
                            // values, then DEVICE_ID, then PORT_ID.
                            command.Parameters.Clear();
                            command.Parameters.AddWithValue("@PORT_LIVE_YN", isPort);
                            command.Parameters.AddWithValue("@PORT_LIVE_LOGIN_ID", loginId);
                            command.Parameters.AddWithValue("@PORT_LIVE_LOGIN_PASSWORD", loginPassword);
                            command.Parameters.AddWithValue("@PORT_LIVE_COMMAND", portCommand);
                            command.Parameters.AddWithValue("@DEVICE_ID", deviceId);
                            command.Parameters.AddWithValue("@PORT_ID", portId);
                            command.ExecuteNonQuery();
                        }
                    }

                    // Reaching Commit means every statement succeeded. Any exception before this
                    // point rolls back all of them, including the e-mail delete.
                    transaction.Commit();
                    return true;
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e.StackTrace);
                    // transaction is null when Open or BeginTransaction failed, and then there is
                    // nothing to roll back.
                    if (transaction != null) transaction.Rollback();
                    return false;
                }
            }
        }
        /// <summary>
        /// 포트 라이브 체크를 실행한 날짜를 업데이트 한다.
        /// </summary>
        /// <param name="date">날짜</param>
        /// <returns>성공여부</returns>
        public bool UpdatePortLiveCheckDate(string date)
        {
            // Updates only the EX3 date of the PORT_LIVE row, without a transaction, and reports
            // failure as false instead of throwing.
            using (OleDbConnection dbConnection = new OleDbConnection())
            using (OleDbCommand command = new OleDbCommand())
            {
                dbConnection.ConnectionString = this._connectionString.ToString();
                try
                {
                    dbConnection.Open();
                    command.Connection = dbConnection;
                    // A null date throws inside the try and returns false. A blank date is stored
                    // as a single space, like the other blanks.
                    if (string.IsNullOrEmpty(date.Trim())) date = " ";
                    StringBuilder query = new StringBuilder();
                    query.Append("UPDATE CONFIG_INFO ");
                    query.Append("   SET EX3 = ? ");
                    query.Append(" WHERE NAME = '").Append("PORT_LIVE").Append("'");
                    command.CommandText = query.ToString();
                    command.Parameters.AddWithValue("@EX3", date);
                    // If no PORT_LIVE row exists, the update affects nothing and the method still
                    // returns true.
                    command.ExecuteNonQuery();

                    return true;
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e.StackTrace);
                    return false;
                }
            }
        }
        /// <summary>
        /// 포트 라이브 장비 정보를 가져온다.
        /// </summary>
        /// <param name="isCheckPort">체크 여부</param>
        /// <returns>포트 라이브 장비 정보 리스트</returns>
        public List<PortLiveDevice> GetPortLiveDevice(bool isCheckPort)
        {
            // Loads the REAL_DEV devices first and then their ports. With isCheckPort true, only
            // ports whose PORT_LIVE_YN is 'Y' are attached.
            List<PortLiveDevice> list = new List<PortLiveDevice>();
            using (OleDbConnection dbConnection = new OleDbConnection())
            using (OleDbCommand command = new OleDbCommand())
            {
                dbConnection.ConnectionString = this._connectionString.ToString();
                try
                {
                    dbConnection.Open();
                    command.Connection = dbConnection;
                    StringBuilder query = new StringBuilder();
                    query.Append("SELECT DEVICE_NO, DEVICE_TYPE, DEVICE_NAME, DEVICE_IP, DEVICE_LOGIN_ID, DEVICE_PASSWD ");
                    query.Append("  FROM VTS_DEVICE ");
                    query.Append(" WHERE DEVICE_TYPE = '").Append("REAL_DEV").Append("'");

                    command.CommandText = query.ToString();
                    // This reader is disposed before the port queries start, which lets the same
                    // command and connection run those queries afterwards.
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string id = (reader.IsDBNull(0) ? string.Empty : reader.GetString(0));
                            string type = (reader.IsDBNull(1) ? string.Empty : reader.GetString(1));
                            string name = (reader.IsDBNull(2) ? string.Empty : reader.GetString(2));
                            string ip = (reader.IsDBNull(3) ? string.Empty : reader.GetString(3));
                            string loginId = (reader.IsDBNull(4) ? string.Empty : reader.GetString(4));
                            string loginPassword = (reader.IsDBNull(5) ? string.Empty : reader.GetString(5));
                            PortLiveDevice item = new PortLiveDevice();
                            item.Id = id;
                            item.Type = type;
                            item.Name = name;
                            item.Ip = ip;
                            item.LoginId = loginId;
                            item.LoginPassword = loginPassword;

                            list.Add(item);
                        }
                    }
                    // Runs one query per device. DEVICE_ID is compared with the device's DEVICE_NO
                    // value, which was read into Id above.
                    foreach (PortLiveDevice device in list)
                    {
                        query = new StringBuilder();
                        query.Append("  SELECT PORT_ID, PORT_TYPE, PORT_NO, PORT_NAME, LOCAL_PORT, LOCAL_PROTOCOL, PORT_LIVE_YN, PORT_LIVE_LOGIN_ID, PORT_LIVE_LOGIN_PASSWORD, PORT_LIVE_COMMAND ");
                        query.Append("    FROM VTS_PORT ");
                        query.Append("   WHERE DEVICE_ID = ? ");
                        query.Append("     AND DEVICE_TYPE = '").Append("REAL").Append("' ");
                        if (isCheckPort)
                        {
                            query.Append(" AND PORT_LIVE_YN = 'Y' ");
                        }
                        query.Append("ORDER BY PORT_ID");

                        command.CommandText = query.ToString();
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@DEVICE_ID", device.Id);
                        using (OleDbDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string id = (reader.IsDBNull(0) ? string.Empty : reader.GetString(0));
                                string type = (reader.IsDBNull(1) ? string.Empty : reader.GetString(1));
                                // PORT_NO, LOCAL_PORT and LOCAL_PROTOCOL are read as strings and
                                // parsed, defaulting to 0, 7000 and 0 when null. A non-numeric
                                // value throws, which ends loading in the catch below.
                                int index = (reader.IsDBNull(2) ? 0 : int.Parse(reader.GetString(2)));
                                string title = (reader.IsDBNull(3) ? string.Empty : reader.GetString(3));
                                int port = (reader.IsDBNull(4) ? 7000 : int.Parse(reader.GetString(4)));
                                int protocol = (reader.IsDBNull(5) ? 0 : int.Parse(reader.GetString(5)));
                                bool isCheck = (reader.IsDBNull(6) ? false : ("Y".Equals(reader.GetString(6)) ? true : false));
                                string loginId = (reader.IsDBNull(7) ? string.Empty : reader.GetString(7));
                                string loginPassword = (reader.IsDBNull(8) ? string.Empty : reader.GetString(8));
                                string portCommand = (reader.IsDBNull(9) ? string.Empty : reader.GetString(9));

                                PortLivePort item = new PortLivePort();
                                item.Id = id;
                                item.Type = type;
                                item.Index = index;
                                item.Title = title;
                                // Each port takes its host from the owning device's IP address.
                                item.Host = device.Ip;
                                item.PortNo = port;
                                item.Protocol = protocol;
                                item.IsCheck = isCheck;
                                item.LoginId = loginId;
                                item.LoginPassword = loginPassword;
                                item.Command = portCommand;

                                device.AddPort(item);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors are only printed and not rethrown, so the caller receives whatever
                    // devices and ports were loaded before the failure, possibly an empty list.
                    System.Console.WriteLine(e.StackTrace);
                }
            }
            return list;
        }
    }
}
