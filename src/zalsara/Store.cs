/*
 * Lists current-user certificates as one '@'-terminated string. It returns serial numbers from the
 * personal store, or the issuer simple names of certificates in the CA store. Every entry ends
 * with '@', so two serials 01AB and 02CD give "01AB@02CD@", and an empty store gives an empty
 * string.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


namespace zalsara
{
	/// <summary>
	/// Store。
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class Store
	{
		public Store()
		{
	
		}
        /// <summary>
        /// 获取本地个人证书列表
        /// </summary>
        /// <returns>证书序列号列表</returns>
        public string GetLocalCertSNs()
        {
            StringBuilder sbResult = new StringBuilder();
            // "My" is the personal certificate store.
            X509Store store = new X509Store("My", StoreLocation.CurrentUser);

            // Open the store.
            store.Open(OpenFlags.ReadOnly);

            X509Certificate2 cert;
            X509Certificate2Enumerator enumerator = store.Certificates.GetEnumerator();
            while (enumerator.MoveNext())
            {
                cert = enumerator.Current;
                sbResult.Append(cert.SerialNumber);
                sbResult.Append("@");
            }
            store.Close();
            return sbResult.ToString();
        }
        /// <summary>
        /// 获取本地中级证书颁发机构证书列表
        /// </summary>
        /// <returns>证书名称列表</returns>
        public string GetLocalRootCertSNs()
        {
            StringBuilder sbResult = new StringBuilder();
            // "CA" is the intermediate certification authorities store.
            X509Store store = new X509Store("CA", StoreLocation.CurrentUser);
            // Open the store.
            store.Open(OpenFlags.ReadOnly);

            X509Certificate2 cert;
            X509Certificate2Enumerator enumerator = store.Certificates.GetEnumerator();
            while (enumerator.MoveNext())
            {
                cert = enumerator.Current;
                // Passing true returns the issuer's simple name, not the certificate's own subject
                // name.
                sbResult.Append(cert.GetNameInfo(X509NameType.SimpleName, true));
                sbResult.Append("@");
            }
            store.Close();
            return sbResult.ToString();
        }
	}
}
