/*
 * Converts a string to Triple DES ciphertext wrapped in a SOAP-serialized MemoryStream, and back
 * again. Encrypt_String encodes the text with the default encoding and encrypts it into a memory
 * stream. It then SOAP-serializes that stream object and returns the XML as text. Decrypt_String
 * deserializes that shape through MemoryStreamOnlyBinder and decrypts the bytes. Both methods
 * build key and IV from the same literals via GetKeyByteArray, so they round-trip only while those
 * literals match.
 */
using System ;
using System.IO;
using System.Security.Cryptography;
using System.Management;
using System.Runtime.Serialization.Formatters.Soap;

namespace VMLicense
{
	/// <summary>
	/// 此类可以实现字符串的3次DES加密和解密
	/// </summary>
	public class VMEnc
	{
        // 加密改成三次
        protected string Key = "REPLACE_KEY_16CH";
        protected string IV  = "REPLACE_IV_16CHR"; 

        /// <summary>
		/// 初始化DES对象
		/// </summary>
		public VMEnc()
		{
		}

		/// <summary>
		/// 3次DES字符串加密
		/// </summary>
		/// <param name="str">需要加密的字符串</param>
		/// <returns>加密后的字符串</returns>
		public string Encrypt_String(string str)
		{
			//构造TripleDES加密对象
			string k1="REPLACE_WITH_24CHAR_KEY!";
			string k2="REPLACE_WITH_IV_23CHARS";
			// Key and IV must stay identical to those in Decrypt_String, or earlier output can no
			// longer be decrypted.
			byte[] desKey=GetKeyByteArray(k1); 
			byte[] desIV=GetKeyByteArray(k2);
			
			//获取要加密4字符串大小
			byte[] desString=System.Text.Encoding.Default.GetBytes(str);
			System.IO.MemoryStream MStream=new MemoryStream(desString);

			//产生缓冲大小
			byte[] ByteArray=new byte[1024];
			Int64 current=0;
			Int64 SizeOfFile=MStream.Length;
			int SelectedByte;

			System.Security.Cryptography.TripleDESCryptoServiceProvider tDESP=new TripleDESCryptoServiceProvider();
			System.Security.Cryptography.CryptoStream CryptStream=null;
			
			MemoryStream mStream1 = new MemoryStream(ByteArray,0,1024,true,true);
			// The stream starts at the buffer's full 1024-byte length, so truncating it to zero
			// makes Length and ToArray cover only the ciphertext written.
			mStream1.SetLength(0);

			CryptStream=new System.Security.Cryptography.CryptoStream(mStream1,tDESP.CreateEncryptor(desKey,desIV),System.Security.Cryptography.CryptoStreamMode.Write);
			
			// On empty input, Read returns 0, nothing is written and current equals SizeOfFile at
			// 0, so the loop exits after one pass.
			do
			{
				SelectedByte=MStream.Read(ByteArray,0,1024);
				CryptStream.Write(ByteArray,0,SelectedByte);
				current += System.Int64.Parse(SelectedByte.ToString());
			}while(current<SizeOfFile);
			
			// Closing flushes the final padded block, so 5 input bytes give 8 ciphertext bytes and
			// 8 give 16.
			CryptStream.Close();
			MStream.Close();
			mStream1.Close();

			//转换为Soap格式
			System.IO.MemoryStream MStream2=new System.IO.MemoryStream();
			System.Runtime.Serialization.IFormatter Formatter=new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
			// The stream object itself is serialized, so the result is SOAP XML rather than raw
			// ciphertext, the shape Decrypt_String expects.
			Formatter.Serialize(MStream2,mStream1);
			MStream2.Close();
			
			// MemoryStream.ToArray still returns the contents after Close.
			return System.Text.Encoding.Default.GetString(MStream2.ToArray()); ;
		}

        /// <summary>
		/// 3次DES字符串解密
		/// </summary>
		/// <param name="str">需要解密的字符串</param>
		/// <returns>解密后的字符串</returns>
		public string Decrypt_String(string str)
		{
			//构造TripleDES加密对象
			string k1="REPLACE_WITH_24CHAR_KEY!";
			string k2="REPLACE_WITH_IV_23CHARS";
			byte[] desKey=GetKeyByteArray(k1); 
			byte[] desIV=GetKeyByteArray(k2);

			//获取要加密4字符串大小
			byte[] desString=System.Text.Encoding.Default.GetBytes(str);

			System.IO.MemoryStream MStream1=new System.IO.MemoryStream(desString);

			System.Runtime.Serialization.IFormatter Formatter=new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
			// Any type other than MemoryStream in the SOAP input throws SerializationException
			// instead of being instantiated.
			Formatter.Binder=new MemoryStreamOnlyBinder();

			MemoryStream MStream0 =(MemoryStream)Formatter.Deserialize(MStream1);
			MStream1.Close();

			System.IO.MemoryStream MStream2=new System.IO.MemoryStream(MStream0.ToArray());
			MStream0.Close();
			
			//产生缓冲区大小
			byte[] ByteArray=new byte[1024];
			Int64 current=0;
			Int64 SizeOfFile=MStream2.Length;
			int SelelctedByte;

			System.Security.Cryptography.TripleDESCryptoServiceProvider tDESP=new System.Security.Cryptography.TripleDESCryptoServiceProvider();
			System.Security.Cryptography.CryptoStream cStream=null;
			MemoryStream mStream3 = new MemoryStream(ByteArray,0,1024,true,true);
			mStream3.SetLength(0);

			cStream =new System.Security.Cryptography.CryptoStream(mStream3,tDESP.CreateDecryptor(desKey,desIV),System.Security.Cryptography.CryptoStreamMode.Write);

			//将加密后的数据写向CryptoStream
			do
			{
				SelelctedByte=MStream2.Read(ByteArray,0,1024);
				cStream.Write(ByteArray,0,SelelctedByte);
				current+=System.Int64.Parse(SelelctedByte.ToString());
			}while(current<SizeOfFile);

			// Close processes the final block and strips the padding; a mismatched key or altered
			// ciphertext can raise CryptographicException here.
			cStream.Close();
			MStream2.Close();
			mStream3.Close() ;

			return System.Text.Encoding.Default.GetString(mStream3.ToArray());;
		}


		/// <summary>
		/// 由指定的字符串生成一字节数组
		/// </summary>
		/// <param name="str">长度不小于16的字符串（取前16个字符用来生成数组）</param>
		/// <returns>一个长度是16个字节的字节数组</returns>
		
		private byte[] GetKeyByteArray(string str)
		{
			byte[] temp = new byte[16];
			//取不够16个字符用空格填满
			str = str.PadRight(16); 
			//把str转换成字节数组
			temp=System.Text.Encoding.Default.GetBytes(str);
			return temp;
		}

		/// <summary>
		/// 反序列化时只允许MemoryStream类型
		/// </summary>
		private sealed class MemoryStreamOnlyBinder : System.Runtime.Serialization.SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				// Only the type name is compared, and assemblyName is ignored.
				if (typeName == typeof(MemoryStream).FullName)
				{
					return typeof(MemoryStream);
				}
				throw new System.Runtime.Serialization.SerializationException("Unexpected type: " + typeName);
			}
		}
	}
}
