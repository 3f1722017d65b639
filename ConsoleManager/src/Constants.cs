namespace ConsoleManager
{
    public abstract class Constants
    {
        /// <summary>
        /// API 서버의 이메일(SMTP) 설정
        /// </summary>

        // 메일 서버 IP, Gmail 사용
        public const string SEND_MAIL_SMTP_ADDRESS = "smtp.gmail.com";
        // 메일 서버 포트, Gmail 사용
        public const int    SEND_MAIL_SMTP_PORT = 587;
        // 메일 서버 SSL(STARTTLS) 사용, Gmail 사용
        public const bool   SEND_MAIL_SMTP_SSL = true;
        // 메일 서버 접속 ID, 
        //   [사용자 설정 옵션] Gmail 별도 계정 사용 - 보안 상 변경 권장.
        public const string SEND_MAIL_SMTP_ID = "<SMTP_USER>";
        // 메일 서버 접속 암호,
        //   [사용자 설정 옵션] Gmail 별도 계정 사용 - 보안 상 변경 권장
        public const string SEND_MAIL_SMTP_PASSWORD = "<SMTP_PASSWORD>";
        // 메일 주소,
        //   [사용자 설정 옵션] 보내는 사람, 실 Gmail 계정 아니여도 됨
        public const string SEND_MAIL_ADDRESS = "alert.sender@mail.example";
        // 메일 이름,
        //   [사용자 설정 옵션] 보내는 사람
        public const string SEND_MAIL_NAME = "VTS Manager";

        // 메일 서버 설정, 레지스트리(HKCU\Software\SELNONOR\VTSManager)의 SmtpServer, SmtpPort,
        // SmtpSsl(1/0) 값, 없으면 위 값
        public static string SmtpServer { get { return Setting("SmtpServer", SEND_MAIL_SMTP_ADDRESS); } }
        public static int SmtpPort { get { return int.Parse(Setting("SmtpPort", SEND_MAIL_SMTP_PORT.ToString())); } }
        public static bool SmtpSsl { get { return "1".Equals(Setting("SmtpSsl", SEND_MAIL_SMTP_SSL ? "1" : "0")); } }

        private static string Setting(string name, string defaultValue)
        {
            object value = new VMLicense.VMRegistry("SELNONOR")["VTSManager\\" + name];
            return (value == null || 0 == value.ToString().Length ? defaultValue : value.ToString());
        }

        // 설정 DB에서 PORT 방화벽 경고 설정 이름
        public const string DATABASE_PORT_LIVE_CONFIG_NAME = "PORT_LIVE";
        // 설정 DB에서 PORT 방화벽 경고 이메일 설정 이름
        public const string DATABASE_PORT_LIVE_EMAIL_CONFIG_NAME = "PORT_LIVE_EMAIL";

        // DEV 테이블에서 실장비, PORT 테이블에서 실 장비 타입
        public const string DEVICE_TYPE_REAL = "REAL_DEV";
        // PORT 테이블 포트 타입
        public const string DEVICE_PORT_TYPE_REAL = "REAL";

        // 포트 방화벽 Live 결과 리포트 저장 Directory
        public const string PORT_LIVE_REPORT_DIR = "portreport";
        // 포트 방화벽 Live 결과 리포트 파일명
        public const string PORT_LIVE_REPORT_FILE_NAME = "[{DATETIME}]pr.html";
        // 포트 방화벽 Live 결과 리포트 파일명에속한 일시 문자열
        public const string STRING_PORT_LIVE_REPORT_FILE_NAME_DATETIME = "{DATETIME}";
    }
}
