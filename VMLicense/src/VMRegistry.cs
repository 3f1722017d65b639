/*
 * Wraps HKEY_CURRENT_USER\Software\Root so that an indexer path such as "VMLicense\\EndDate" names
 * a subkey and a value: the part before the last backslash is the subkey and the rest is the value
 * name. Each accessor opens or creates its key, uses it and closes it again, reusing the rKey
 * field. Errors are printed to the console rather than thrown.
 */
using System;
using System.Collections;
using Microsoft.Win32;

namespace VMLicense 
{
	// 레지스트리를 액세스하는 도우미 클래스
	// indexer : reg["ItemName\\..."] 
	// => 원도우즈의 CurrentUser하위에 Software\Root 라는 키를 만들고
	//    그 밑에 "ItemName\\....." 이라는 하위 밑에 Value 를 쓰거나 읽는다.

	public class VMRegistry
	{
		private Microsoft.Win32.RegistryKey rKey;
		private string sRootName;

		// 레지스트리의 Software 하위로 Root라는 키가 만들어진다.
		public VMRegistry(string Root)
		{
			sRootName = @"Software\" + Root;
			// An empty name opens the root itself, creating it if it is missing, and the handle is
			// closed at once.
			rKey = this.getRegKeyFromCurrentUser(""); // 루트 키 반환
			rKey.Close();
		}

		/// <summary>
		/// Reading an absent value returns null, while a read that throws returns an empty string.
		/// Writes swallow their exceptions. For example, reg["VMLicense\\EndDate"] opens
		/// Software\Microsoft\VMLicense and reads the value EndDate.
		/// </summary>
		public object this[string name]
		{
			get
			{
				try 
				{
					int last=name.LastIndexOf("\\");
					rKey=getRegKeyFromCurrentUser(name);
					Object result;

					if (last!=-1)
						result = rKey.GetValue(name.Substring(last+1,name.Length-last-1));
					else 
						result = rKey.GetValue(name);

                    rKey.Close();
					
					return result;
				}
				catch (System.Exception e)
				{
					Console.WriteLine(e.ToString());
					return "";
				}
			}
		
			set	
			{
				try 
				{
					int last=name.LastIndexOf("\\");
					rKey = getRegKeyFromCurrentUser(name);

					if (last!=-1)
						rKey.SetValue(name.Substring(last+1,name.Length-last-1),value);
					else 
						rKey.SetValue(name,value);
					
					rKey.Close();
					
				}
				catch (System.Exception e)
				{
					Console.WriteLine(e.ToString());
				}
			}
		
		}	
		
		// 형식 reg["ItemName\\test2"] = value 처럼 중첩된 키는 여기를 이용하자.
		// 마지막 항목을 뺀 경로의 키를 열고, 없으면 만든다.
		private Microsoft.Win32.RegistryKey getRegKeyFromCurrentUser(string name)
		{
			try 
			{
				// Drops the last segment, which is the value name, and a name without a backslash
				// maps to the root. The key is opened writable and created if it is missing. On
				// error null is returned, so the caller's next call throws and lands in its own
				// catch.
				int last=name.LastIndexOf("\\");
				if (last!=-1)
					name=name.Substring(0,last);	
				else 
					name="";
				
				Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(sRootName +"\\"+name,true);
				if (k==null) k=Microsoft.Win32.Registry.CurrentUser.CreateSubKey(sRootName +"\\"+name);

				return k;
			}
			catch (System.Exception e)
			{
				Console.WriteLine(e.ToString());
				return null;
			}
		}		
		
		/// <summary>
		/// Same path handling as getRegKeyFromCurrentUser, but under HKEY_CLASSES_ROOT.
		/// </summary>
		private Microsoft.Win32.RegistryKey getRegKeyFromClassesRoot(string name)
		{
			try 
			{
				int last=name.LastIndexOf("\\");
				if (last!=-1)
					name=name.Substring(0,last);
				else 
					name="";
				
				Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(sRootName+"\\"+name,true);
				if (k==null) k=Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(sRootName+"\\"+name);

				return k;
			}			
			catch (System.Exception e)
			{
				Console.WriteLine(e.ToString());
				return null;
			}
			
		}		
		
		///<summary>
		/// 가장 최근에 연 파일 목록을 레지스트리에 저장하거나 읽는다.
		///</summary>
		public System.Collections.ArrayList RecentFiles
		{
			get  {
				try 
				{
					System.Collections.ArrayList files = new System.Collections.ArrayList();
					// The trailing "a" is stripped as a value name, so this opens the Recent Files
					// subkey. Values file0, file1 and so on are read until the first missing
					// index.
					rKey = getRegKeyFromCurrentUser(@"Recent Files\a");
					int i=0;
					string s;

					while((s=(string)rKey.GetValue("file"+i))!= null)
					{	
						files.Add(s);
						i++; 
					}
                    rKey.Close();
					return files;
				}
				catch (System.Exception e)
				{
					Console.WriteLine(e.ToString());
					return null;
				}
			}

			set  {
				try 
				{
					// 기존 목록을 지우고 새 목록을 쓴다.
					rKey = getRegKeyFromCurrentUser("");
					// Deleting the whole subtree first removes stale higher-numbered entries. The
					// false argument suppresses the error when the subtree is absent.
					try { rKey.DeleteSubKeyTree(@"Recent Files", false); }
					finally { rKey.Close(); }

					rKey = getRegKeyFromCurrentUser(@"Recent Files\a");
						int i=0;
						foreach (string s in value)
						{
							rKey.SetValue("file"+i, s);
							i++;
						}
						rKey.Close();
				}
				catch (System.Exception e)
				{
					Console.WriteLine(e.ToString());
				}
			}
	}
        /// <summary>
        /// Removes the root key and everything under it; a failure, such as a missing key, is
        /// printed instead of thrown.
        /// </summary>
        public void Delete()
        {
            try
            {
                rKey = Registry.CurrentUser;
                rKey.DeleteSubKeyTree(sRootName);
                rKey.Close();
            }
            catch (Exception re)
            {
                Console.WriteLine(re.ToString());
            }
        }
   
		// 확장자를 실행할 프로그램에 연결하여 레지스트리에 저장한다.

		public void SaveOpenWith(string extention,string FileType,string ApplicationPath)
		{
			try 
			{
				// Maps .extention to FileType, then sets that type's open command to run the
				// quoted ApplicationPath with the chosen file as "%1".
				rKey = Registry.ClassesRoot.CreateSubKey("."+extention);
				rKey.SetValue("",FileType);
				rKey.Close();
				rKey = Registry.ClassesRoot.CreateSubKey(FileType + @"\Shell\open\command");
				rKey.SetValue("","\"" + ApplicationPath + "\" \"%1\"");
				rKey.Close();
			}
			catch (System.Exception e)
			{
				Console.WriteLine(e.ToString());
			}
		}
	}
}
