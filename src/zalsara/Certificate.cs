/*
 * Shows the Windows certificate details dialog for one certificate, either decoded directly from
 * base64 DER bytes or picked by serial number out of a base64 PKCS#7 signed message. The second
 * path also checks the signature and stores the signed content, or an error text, in the field
 * that Content returns. So Content holds nothing useful until DisplayCertFromSignature has run.
 * Both paths fill the same viewer struct and call CryptUIDlgViewCertificate.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography.X509Certificates;

namespace zalsara
{
	/// <summary>
	/// Certificate 的摘要说明。
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class Certificate
	{
		/// <summary>
		/// Passed as dwFlags so the dialog does not offer to add the certificate to a store.
		/// </summary>
		public const int CRYPTUI_DISABLE_ADDTOSTORE = 0x00000010;
    
		/*
		 * Declaration of structure for call to CryptUIDlgViewCertificate.
		 * 
		 * Maps to CRYPTUI_VIEWCERTIFICATE_STRUCT
		 */
		public struct CRYPTUI_VIEWCERTIFICATE_STRUCT
		{
			/// <summary>
			/// Must hold the marshalled size of this struct. Field order has to match the native
			/// layout, because the struct is marshalled sequentially.
			/// </summary>
			public int dwSize;
			public IntPtr hwndParent;
			public int dwFlags;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string szTitle;
			public IntPtr pCertContext;
			public IntPtr rgszPurposes;
			public int cPurposes;
			public IntPtr pCryptProviderData;
			public bool fpCryptProviderDataTrustedUsage;
			public int idxSigner;
			public int idxCert;
			public bool fCounterSigner;
			public int idxCounterSigner;
			public int cStores;
			public IntPtr rghStores;
			public int cPropSheetPages;
			public IntPtr rgPropSheetPages;
			public int nStartPage;
		}
  
		/*
		 * Declaration of the function to view the certificate.
		 */
		[DllImport("CryptUI.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool CryptUIDlgViewCertificate(
			ref CRYPTUI_VIEWCERTIFICATE_STRUCT pCertViewInfo,
			ref bool pfPropertiesChanged
			);
		private string m_content;
		public Certificate()
		{
		}

		/// <summary>
		/// 获取签名的内容
		/// </summary>
		public string Content
		{
			get
			{
				return m_content;
			}
		}
		/// <summary>
		/// 显示证书信息
		/// </summary>
		/// <param name="CertData">证书链（base64编码的单个证书数据）</param>
		public void DisplayCert(string CertData)
		{
			// A malformed base64 string or non-certificate bytes throw here. There is no catch, so
			// the exception reaches the caller.
			X509Certificate2 cert = new X509Certificate2(Convert.FromBase64String(CertData));
			
			CRYPTUI_VIEWCERTIFICATE_STRUCT certViewStruct = new CRYPTUI_VIEWCERTIFICATE_STRUCT();
			certViewStruct.dwSize = Marshal.SizeOf(certViewStruct);
			// Native certificate context pointer, which stays valid while cert is referenced
			// through the call below.
			certViewStruct.pCertContext = cert.Handle;
            certViewStruct.szTitle = "证书信息";
            certViewStruct.dwFlags = CRYPTUI_DISABLE_ADDTOSTORE;
			certViewStruct.nStartPage = 0;
        
			bool didPropertiesChange = false;
			
			// Both the return value and the properties-changed flag are ignored.
			CryptUIDlgViewCertificate(ref certViewStruct, ref didPropertiesChange);
		}
		/// <summary>
		/// 根据签名信息显示证书信息
		/// </summary>
		/// <param name="Signature">签名数据</param>
		/// <param name="CertSN">证书序列号</param>
		public void DisplayCertFromSignature(string Signature, string CertSN)
		{
			// Set before Decode, which sits outside the try: if decoding throws, Content keeps
			// this failure text.
			m_content = "签名验证失败";
			System.Security.Cryptography.Pkcs.SignedCms cms = new System.Security.Cryptography.Pkcs.SignedCms();
			cms.Decode(Convert.FromBase64String(Signature));
			try
			{
				// Passing false also validates the signer certificate chain. Any failure throws
				// CryptographicException, which skips both the dialog and the content decoding.
				cms.CheckSignature(false);
              
				X509Certificate2 cert;
				X509Certificate2Enumerator enumerator = cms.Certificates.GetEnumerator();
              
				while (enumerator.MoveNext())
				{
					cert = enumerator.Current;
					// Compares serial numbers case-insensitively, so "0a1b" matches "0A1B". If no
					// certificate matches, no dialog appears, but the content is still decoded.
					if (cert.SerialNumber.ToLower() == CertSN.ToLower())
					{
						CRYPTUI_VIEWCERTIFICATE_STRUCT certViewStruct = new CRYPTUI_VIEWCERTIFICATE_STRUCT();
						certViewStruct.dwSize = Marshal.SizeOf(certViewStruct);
						certViewStruct.pCertContext = cert.Handle;
						certViewStruct.szTitle = "证书信息";
						certViewStruct.dwFlags = CRYPTUI_DISABLE_ADDTOSTORE;
						certViewStruct.nStartPage = 0;
				
						bool didPropertiesChange = false;
						CryptUIDlgViewCertificate(ref certViewStruct, ref didPropertiesChange);
						break;
					}
				}
				// Decoded as UTF-16, matching the Encoding.Unicode bytes that SignedData.Sign
				// signs.
				m_content = Encoding.Unicode.GetString(cms.ContentInfo.Content);
			}
			catch (System.Security.Cryptography.CryptographicException ex)
			{
				m_content = "异常：" + ex.Message;
			}
		}
	}
}
