/*
 * Implements a machine-bound licence check kept in the current user's registry through VMRegistry
 * under the "Microsoft" root, with each value also copied into static fields of VMEvaluationDlg.
 * VaildLicense calls GetLicensePeriod, which first writes trial defaults for missing values, then
 * compares the stored end date with today and returns a status code. Keys and licence strings are
 * built from digit-wise sums modulo 10 and hex text tied to the C: volume serial. HasLicense
 * rebuilds the expected string and compares it with the decrypted contents of a VTS.pki file.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Management;
using System.Windows.Forms;


namespace VMLicense
{
    public class  VMLicenseManager
    {
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            private static extern bool GetVolumeInformation(
            string RootPathName, StringBuilder VolumeNameBuffer,
            int VolumeNameSize, out uint VolumeSerialNumber, 
            out uint MaximumComponentLength, 
            out uint FileSystemFlags,
            StringBuilder FileSystemNameBuffer, int nFileSystemNameSize);

        /// <summary>
        /// Prints the MACAddress of every Win32_NetworkAdapter WMI instance, one per line, skipping
        /// adapters whose MACAddress is null.
        /// </summary>
        internal static void Info()
        {
            // Query the Network Adapters
            ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_NetworkAdapter");
            
            // Create a searcher to find results from our query
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);

            // Loop through the MAC address results
            foreach (ManagementObject queryObj in searcher.Get())
            {
                if (queryObj["MACAddress"] != null)
                {
            // Write the results to the console
                    Console.WriteLine(queryObj["MACAddress"].ToString());
                }
            }
        }

        /// <summary>
        /// The uint serial is cast to int, so serials of 0x80000000 or more come back negative, and
        /// {0:X} on them gives the same eight-digit bit pattern. If the call fails, the last Win32
        /// error is turned into an HRESULT and thrown.
        /// </summary>
        internal static int GetHddSerial()
        {
            StringBuilder VolumeName = new StringBuilder(256);
            StringBuilder FileSystem = new StringBuilder(256);
            uint serialnum, mcl, flags;

            if (!GetVolumeInformation("c:\\", VolumeName, VolumeName.Capacity,
                                    out serialnum, out mcl, out flags,
                                    FileSystem, FileSystem.Capacity))
                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());

            return (int) serialnum;
        }
        /// <summary>
        /// 랜덤으로 라이센스키를 발생시키고 이를 레지스트이에 저장하고 
        /// VMEvaluationDlg.LicenseKey에 값을 지정한다.
        /// </summary>
        internal static void GetLicenseKey()
        {
            VMRegistry reg = new VMRegistry("Microsoft");
            Random rd = new Random();
            String key = "";
            // Builds eight random decimal digits as text, so leading zeros are kept, e.g.
            // "04719320".
            for (int i = 0; i < 8; i++)
            {
                key += (rd.Next(10)) + "";
            }
            Console.WriteLine(key);
            reg["VMLicense\\LicenseKey"] = key;
            VMEvaluationDlg.LicenseKey = key;
        }


        
        /// <summary>
        /// Adds key and enddate digit by digit modulo 10, e.g. key digit 7 and date digit 5 give 2.
        /// The loop follows enddate's length, so key needs at least as many digits, and any
        /// non-digit makes int.Parse throw.
        /// </summary>
        internal static String GetLicenseEncodeKeyInfo(String key, String enddate)
        {
            String result = "";
            for (int i = 0; i < enddate.Length ; i++)
            {
                int f1 = int.Parse(key.Substring(i, 1));
                int f2 = int.Parse(enddate.Substring(i, 1));
                int val = ( f1 + f2) % 10;
                result += val + "";
            }
            return result;
        }

        


        /// <summary>
        /// In a string shaped like HasLicense's "AAABB-AAABB-AAABB-AAABB", offsets 3, 9, 15 and 21
        /// pick each two-character BB pair, which together are the hex text of the encoded number.
        /// </summary>
        internal static String GetLicenseDecodeKey(String key, String license)
        {
            String result = "";

            int i;
            for (i = 3; i < key.Length ; i+=6)
            {
                result += key.Substring(i , 2);
            }
            
            
            // The hex is written back in decimal and left-padded to eight digits, because the
            // leading zeros were lost when the number was formatted.
            long number = Int64.Parse(result, System.Globalization.NumberStyles.HexNumber);
            String ret = number + "";
            String enddate = "";
            if(ret.Length < 8)
            {
                int pad = 8 - ret.Length;
                for (i = 0; i < pad; i++)
                {
                    ret = "0" + ret;
                }
            }
            // Undoes the modulo-10 addition, and adding 10 keeps the difference non-negative: a
            // date digit 9 with key digit 4 was encoded as (4+9)%10 = 3, and (3+10-4)%10 = 9
            // recovers it.
            for (i = 0; i < license.Length; i++)
            {
                int f1 = int.Parse(ret.Substring(i, 1));
                int f2 = int.Parse(license.Substring(i, 1));
                int val = (f1 +10-f2)% 10;
                enddate += val + "";
            }

            return enddate;
            
            

        }

        /// <summary>
        /// Returns three dash-separated hex fields: skey, skey plus the fixed seed, and skey plus
        /// the C: serial. skey must parse as an int, and the sums wrap on overflow because the
        /// arithmetic is unchecked.
        /// </summary>
        internal static String BuildLicenseKey(String skey)
        {
            int hddno = GetHddSerial();
            int seedkey = 0x26434A5;


            int key = int.Parse(skey);
            
            string l3 = "";
            String v1 = String.Format("{0:X}", (hddno + key)); ;
            String v2 = String.Format("{0:X}" , (seedkey + key));
            String v3 =  String.Format("{0:X}", key);
            l3 = v3 + "-" + v2 + "-" + v1;

            return l3;
        }



        /// <summary>
        /// Only the registry changes here, and VMEvaluationDlg keeps its old values until
        /// GetLicensePeriod runs again.
        /// </summary>
        internal static void SetLicensePeriod(String serialno, String enddate, String usetype)
        {
            VMRegistry reg = new VMRegistry("Microsoft");
            

            reg["VMLicense\\EndDate"] = enddate;
            reg["VMLicense\\SerialNo"] = serialno;
            reg["VMLicense\\UseType"] = usetype;
            
        
        }


        /// <summary>
        /// On a first run this starts a trial ending 30 days from now, with no serial and use type
        /// 1_USE. Dates are stored as yyyyMMdd text so they can be compared as integers.
        /// </summary>
        internal static void GetLicensePeriod()
        {
            VMRegistry reg = new VMRegistry("Microsoft");
           
            if (reg["VMLicense\\StartDate"] == null)
                reg["VMLicense\\StartDate"] = DateTime.Now.ToString("yyyyMMdd");
            if (reg["VMLicense\\EndDate"] == null)
                reg["VMLicense\\EndDate"] = DateTime.Now.AddDays(30).ToString("yyyyMMdd");
            if (reg["VMLicense\\LicenseKey"] == null)
                reg["VMLicense\\LicenseKey"] = "";
            if (reg["VMLicense\\SerialNo"] == null)
                reg["VMLicense\\SerialNo"] = "";
            if (reg["VMLicense\\UseType"] == null)
                reg["VMLicense\\UseType"] = "1_USE";
            
            VMEvaluationDlg.StartDate = reg["VMLicense\\StartDate"].ToString();
            VMEvaluationDlg.EndDate = reg["VMLicense\\EndDate"].ToString();
            VMEvaluationDlg.UseType = reg["VMLicense\\UseType"].ToString();
            VMEvaluationDlg.LicenseKey = reg["VMLicense\\LicenseKey"].ToString();
            VMEvaluationDlg.SerialNo = reg["VMLicense\\SerialNo"].ToString();
           
        }


        /// <summary>
        /// Returns 1 when a serial is stored and the end date is today or later, 3 when a serial is
        /// stored but the date has passed, 2 when there is no serial and the date has passed, and 0
        /// when there is no serial and the date has not passed. Both expired cases switch UseType
        /// to 2_XLS. Comparing yyyyMMdd as integers orders dates correctly because every field is
        /// fixed-width with the year first.
        /// </summary>
        public static int VaildLicense()
        {
            GetLicensePeriod();

            if (int.Parse(VMEvaluationDlg.EndDate) >= int.Parse(DateTime.Now.ToString("yyyyMMdd")) &&
                !VMEvaluationDlg.SerialNo.Equals(""))
                return 1;
            else if (int.Parse(VMEvaluationDlg.EndDate) < int.Parse(DateTime.Now.ToString("yyyyMMdd")) &&
                !VMEvaluationDlg.SerialNo.Equals(""))
            {
                EndLicense();
                return 3;
            }
            else if (int.Parse(VMEvaluationDlg.EndDate) < int.Parse(DateTime.Now.ToString("yyyyMMdd")) &&
                VMEvaluationDlg.SerialNo.Equals(""))
            {
                EndLicense();
                return 2;
            }
            return 0;
        }

        private static void EndLicense()
        {
            VMRegistry reg = new VMRegistry("Microsoft");
            reg["VMLicense\\UseType"] = "2_XLS";
            VMEvaluationDlg.UseType = reg["VMLicense\\UseType"].ToString();

        }

        /// <summary>
        /// Resets the use type to 1_USE and copies each stored value back into VMEvaluationDlg.
        /// </summary>
        internal static void SetEndDate(String date, String serialno)
        {
            VMRegistry reg = new VMRegistry("Microsoft");
            reg["VMLicense\\UseType"] = "1_USE";
            reg["VMLicense\\EndDate"] = date;
            reg["VMLicense\\SerialNo"] = serialno;
            VMEvaluationDlg.EndDate = reg["VMLicense\\EndDate"].ToString();
            VMEvaluationDlg.UseType = reg["VMLicense\\UseType"].ToString();
            VMEvaluationDlg.SerialNo = reg["VMLicense\\SerialNo"].ToString();
        }

        /// <summary>
        /// 조직의 라이센스 파일을 확인한다.
        /// </summary>
        public static bool HasLicense(string dir)
        {
            // l3 is the hex of the C: serial plus the fixed seed, padded to 12 characters. Because
            // an int has at most eight hex digits, its first four characters are zeros. l4 is the
            // hex of the stored LicenseKey digit-added to "99991231", padded to 8.
            string licenseFile = dir + "\\VTS.pki";

            if (System.IO.File.Exists(licenseFile))
            {
                string serial = LoadFile(licenseFile);

                VMEnc vmdec = new VMEnc();
                string enc = vmdec.Decrypt_String(serial);

                VMRegistry reg = new VMRegistry("Microsoft");
                String licenseKey = reg["VMLicense\\LicenseKey"].ToString();

                int hddno = GetHddSerial();
                int seedkey = 0x26434A5;


                int key = hddno + seedkey;


                string l3 = GetFormat(12, String.Format("{0:X}", key));
                // For a LicenseKey of 12345678, the digit sums give 01236809, which parses to
                // 1236809, becomes hex 12DF49 and is padded to 0012DF49.
                string l4 = GetFormat(8,GetEndDate(licenseKey, "99991231"));

                int t3, tt3;
                t3 = tt3 = 0;

                string ss3 = "";
                // Interleaves three l3 characters and two l4 characters per group. With l3
                // 0000ABCDEF12 and l4 0012DF49 this gives 00000-0AB12-CDEDF-F1249.
                for (int i = 0; i < 4; i++)
                {
                    ss3 += l3.Substring(t3, 3) + l4.Substring(tt3, 2);
                    if (i < 3) ss3 += "-";
                    t3 += 3;
                    tt3 += 2;
                }

                if (ss3.Equals(enc))
                    return true;
                else
                    return false;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Left-pads with zeros to size characters, with the loop bound fixed by the original
        /// length in valarr. Values already that long are returned unchanged.
        /// </summary>
        private static string GetFormat(int size, String val)
        {
            
            char[] valarr = val.ToCharArray();

            if (valarr.Length < size)
            {
                for (int i = 0; i < size - valarr.Length; i++)
                {
                    val = "0" + val;
                }
            }

            return val;
        }
        /// <summary>
        /// Sums the first eight digits of keycode and date modulo 10, reads the result as a decimal
        /// int and returns it in uppercase hex. If the loop throws, for example on a short keycode,
        /// the error is printed and ss keeps the digits built so far. If ss is then empty, the
        /// int.Parse after the try throws.
        /// </summary>
        private static string  GetEndDate(string keycode,String date)
        {
            
            char[] key = keycode.ToCharArray();
            char[] en = date.ToCharArray() ;
            string ss = "";
            int r1,m1;


            try
            {
                for (int i = 0; i < 8; i++)
                {
                    r1 = int.Parse(key[i] + "");
                    m1 = int.Parse(en[i] + "");
                    ss += ((r1 + m1) % 10);
                }
            }
            catch (Exception re)
            {
                Console.WriteLine(re.StackTrace);
            }

            String result = String.Format("{0:X}", int.Parse(ss));

            return result;

        }



        /// <summary>
        /// Uses Encoding.Default and appends every line without its line break, so text split over
        /// several lines compares as one string.
        /// </summary>
        private  static string LoadFile(string file)
        {
            System.IO.FileStream stream =
                System.IO.File.Open(file,
                 System.IO.FileMode.Open,
                 System.IO.FileAccess.Read);
            System.IO.StreamReader sr = new
                      System.IO.StreamReader(stream, System.Text.Encoding.Default);
            sr.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            while (sr.Peek() > -1)
            {
                string str = sr.ReadLine();
                sb.Append(str );
            }
            sr.Close();

            stream.Close();
            return sb.ToString();
        }
    }
}
