using System;
using System.Collections;

namespace VMTerminal
{
	/// <summary>
	/// vm을 원격으로 제어하기 위해 SUITE에서 사용하는 메세지를 해석하는 클래스
	/// </summary>
	public class VMMessageParser
	{
		//single message의 리스트
		public static ArrayList MsgList = new ArrayList();

		
		
		public VMMessageParser()
		{
		}

		#region 구문별 해석 스태틱 함수들...
		/// <summary>
		/// SUITE의 메세지중 Status를 구별해 낸후, 각 SubStatus별로 분리해 MsgList에 저장
		/// </summary>
		/// <param name="msg"></param>
		/// <returns></returns>
		public static bool ParseStatusMsg(string msg)
		{
			Console.WriteLine(msg);
			char []sep = new char[2];
			sep[0] = '\r';
			sep[1] = '\n';

			string []status = msg.Split(sep);
		
			bool isFind = false;
			try
			{
				for(int i=0; i<status.Length ; i++)
				{
					// The length check runs on the trimmed line, so it guards both Substring(0,8)
					// and the Substring(9) below.
					if( ( status[i].Trim().Length > 8 ) && ( status[i].Trim().Substring(0,8).Equals("Status |") == true ) )
					{
						// Each matching line clears the list first, so when several status lines
						// arrive only the last one's fields remain.
						MsgList.Clear();
						// Skips the eight-character "Status |" prefix plus one more character,
						// normally the space after the bar.
						string item = status[i].Trim().Substring(9).Trim();
						MsgStatusSplit(item);
						isFind = true;
					}
				}
			}
			catch(Exception)
			{
				isFind = false;
			}
			return isFind;
		}

		/// <summary>
		/// Status 항목을 하나의 단위로 구분
		/// </summary>
		/// <param name="Msg">
		/// host msg 중 상태 메세지
		/// "Stauts | Server : master Random : 501 Acess : W CPUCnt : 32"
		/// </param>
		/// <returns></returns>
		private static void MsgStatusSplit(string Msg)
		{

			char []tmp = Msg.ToCharArray();

			string strbuff = "";
			
			for(int i=0; i<tmp.Length ; i++)
			{
				if(tmp[i] != ' ')
					strbuff = strbuff+tmp[i];
				// Runs of spaces yield no empty entries, because a field is only added when the
				// buffer holds something.
				if( (tmp[i] == ' ') && ( strbuff.Equals("") == false ) )
				{
					MsgList.Add(strbuff);
					strbuff ="";
				}
				
			}
			//new line or last element  
			MsgList.Add(strbuff);
			
		}
		#endregion
	}
}
