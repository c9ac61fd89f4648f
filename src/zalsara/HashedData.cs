using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;

namespace zalsara
{
	/// <summary>
	/// HashedData。
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class HashedData
	{
		/// <summary>
		/// Holds every string given to Hash since construction; it is never cleared.
		/// </summary>
		private string m_in;
		private string m_hash;
		public HashedData()
		{
			m_in=String.Empty;
		}

		/// <summary>
		/// 获取哈希数据的字符表示
		/// </summary>
		public string Value
		{
		  // Each read rehashes the whole input: SHA-1 over its UTF-16 bytes, giving 20 bytes,
		  // which become 40 uppercase hex characters. With no input, this is the hash of zero
		  // bytes.
		  get
		  {    
             // Obtain a reference to an appropriate class created for computing the hashcode.
            HashAlgorithm hashValue=new SHA1CryptoServiceProvider();
            // Create a representation of the plaintext. 
            byte[]  byteData = Encoding.Unicode.GetBytes(m_in);
            // Compute the hashcode for the text.
            byte[] hashBytes = hashValue.ComputeHash(byteData);

                 // Create a StringBuilder to collect the bytes and create a string.
            StringBuilder sBuilder = new System.Text.StringBuilder(hashBytes.Length);
    
                 // Convert each byte in the hash computed.
            foreach (byte b in hashBytes)
            {
               // Convert the byte to a string representation.
               sBuilder.AppendFormat("{0:X2}", b);              
            }         
            
              
            // Convert the StringBuilder to a String and hold the String as
            // the hash of the text.
            m_hash = sBuilder.ToString();
            return m_hash;
		   }
		}

		/// <summary>
		/// 添加字符串用作生成哈希的数据
		/// </summary>
		/// <param name="strSource">数据字符串</param>
		public void Hash(string strSource)
		{
			// Joined with no separator, so Hash("ab") then Hash("c") gives the same Value as
			// Hash("abc").
			m_in += strSource;
		}
		
	}
}
