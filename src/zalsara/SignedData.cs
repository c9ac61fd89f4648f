using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Text;

namespace zalsara
{
	/// <summary>
	/// SignedData。
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class SignedData
	{
		private string m_content;
		public SignedData()
		{
	
		}
		/// <summary>
		/// 签名使用时，获取签名的原始数据；
		/// 验证签名时，获取签名的原文
		/// </summary>
		public string Content
		{
			get
			{
				return m_content;
			}
		}

        /// <summary>
        /// Takes the first match in the current user's personal store. Passing false also accepts
        /// expired or untrusted certificates. Returns null when nothing matches, and the store is
        /// closed on both paths.
        /// </summary>
        private X509Certificate2 GetCert(string strSN)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);

            // Open the store.
            store.Open(OpenFlags.ReadOnly);

            // Find the certificate that will be used to sign the data.
            X509Certificate2Collection collection = store.Certificates.Find(
                X509FindType.FindBySerialNumber, strSN, false);
            if (collection.Count == 0)
            {
                store.Close();
                return null;
            }
            store.Close();
            return collection[0];
        }
		/// <summary>
		/// The content is embedded in the result rather than detached. Signing with silent false
		/// lets the system prompt the user, for example for a key PIN.
		/// </summary>
		private byte[] sign(byte[] sourceData,X509Certificate2 cert)
		{
			// Place message in a ContentInfo object.
			// This is required to build a SignedCms object.
            ContentInfo contentInfo = new ContentInfo(sourceData);

            // Instantiate SignedCms object with the ContentInfo above.
            // Has default SubjectIdentifierType of IssuerAndSerialNumber.
            SignedCms signedCms = new SignedCms(contentInfo);

            // Formulate a CmsSigner object for the signer.
            CmsSigner cmsSigner = new CmsSigner(cert);

            // Sign the PKCS #7 message.
            signedCms.ComputeSignature(cmsSigner, false);

            // Encode the PKCS #7 message.
            return signedCms.Encode();
		}

		/// <summary>
		/// 使用证书生成数据签名
		/// </summary>
		/// <param name="strSN">签名证书的序列号</param>
		/// <param name="strContent">需要签名的数据</param>
		/// <returns>签名后装载签名内容、证书链的PKCS#7数据段（base64编码）</returns>
		public string Sign(string strSN, string strContent)
		{
			// Always overwritten by one of the branches below.
			string result="签名验证失败";
			X509Certificate2 cert = GetCert(strSN); 
			if(cert!=null)
			{
				try
				{
					// The text is signed as UTF-16 bytes, so readers must decode with
					// Encoding.Unicode.
					result=System.Convert.ToBase64String(
						sign(Encoding.Unicode.GetBytes(strContent),cert)
						);
				}
				catch(Exception ex)
				{
					// Errors come back as the returned text rather than as exceptions, so callers
					// can tell them from base64 only by content.
					result="异常："+ex.Message;
				}
			}
			else
			{
				result="未找到签名证书";
			}
			return result;
		}

		/// <summary>
		/// 验证带签名数据，
		/// 可通过Content获取数据明文
		/// </summary>
		/// <param name="strSignature">签名数据块（base64编码）</param>
		public void Verify(string strSignature)
		{
			m_content="签名验证失败";
			SignedCms cms = new SignedCms();
			// Decode is outside the try, so bad base64 or a malformed block throws to the caller
			// with Content left as the failure text.
			cms.Decode(Convert.FromBase64String(strSignature));
			try
			{
				// Passing false also validates the signer certificates; a failure is reported
				// through Content.
				cms.CheckSignature(false);
				m_content=Encoding.Unicode.GetString(cms.ContentInfo.Content);
			}
			catch (System.Security.Cryptography.CryptographicException ex)
			{
				m_content = "异常：" + ex.Message;
			}
		}
		
		
	}
}
