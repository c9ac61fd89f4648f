/*
 * Exercises the library's store listing, hashing, signing, verification and certificate display
 * against the real CurrentUser certificate stores. Each test makes fresh RSA certificates and,
 * through InStores, keeps them in the needed stores only while its body runs. Dialog output is
 * captured by pointing file descriptor 1 at a temporary file through libc, so these tests need
 * libc.so.6. Tampered signatures come from flipping one bit of the signed text inside the encoded
 * signature.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Xunit;

namespace zalsara.Tests
{
	public class JobTests
	{
		const string Text = "签名的文字 signed text";

		/// <summary>
		/// Every certificate is a CA with a GUID in its subject, so repeated runs never match
		/// leftover store entries; self-signed ones are valid from a day back to a day ahead, and
		/// issued ones copy the issuer's validity and take a fixed three-byte serial.
		/// </summary>
		static X509Certificate2 MakeCert(string name, X509Certificate2 issuer = null)
		{
			using RSA rsa = RSA.Create(2048);
			var request = new CertificateRequest("CN=" + name + " " + Guid.NewGuid(), rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
			request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, false));
			if (issuer == null)
				return request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
			return request.Create(issuer, issuer.NotBefore, issuer.NotAfter, new byte[] { 0x11, 0x22, 0x33 });
		}

		// Puts the certificate into the CurrentUser stores named, runs the body, then takes it out again.
		static void InStores(X509Certificate2 cert, Action body, params StoreName[] names)
		{
			foreach (StoreName name in names)
				Change(name, store => store.Add(cert));
			// The finally block removes the certificate even when an assertion throws, so a
			// failing test leaves nothing in the stores.
			try { body(); }
			finally
			{
				foreach (StoreName name in names)
					Change(name, store => store.Remove(cert));
			}
		}

		static void Change(StoreName name, Action<X509Store> change)
		{
			using var store = new X509Store(name, StoreLocation.CurrentUser);
			store.Open(OpenFlags.ReadWrite);
			change(store);
		}

		[DllImport("libc.so.6")] static extern int dup(int fd);
		[DllImport("libc.so.6")] static extern int dup2(int fd, int to);
		[DllImport("libc.so.6")] static extern int close(int fd);

		// Runs the body with standard output sent to a file, and gives back the dialog lines the CryptUI stand-in wrote.
		static string Dialogs(Action body)
		{
			string path = Path.GetTempFileName();
			// The saved copy of descriptor 1 is what restores standard output afterwards; without
			// it later output would keep going to the file.
			int saved = dup(1);
			using (FileStream file = File.OpenWrite(path))
			{
				// Replacing descriptor 1 itself catches native writes to standard output as well
				// as Console writes.
				dup2((int)file.SafeFileHandle.DangerousGetHandle(), 1);
				try { body(); }
				finally { dup2(saved, 1); close(saved); }
			}
			// The file is read only after the using block has closed its stream.
			string lines = File.ReadAllText(path);
			File.Delete(path);
			return lines;
		}

		const string Dialog = "title \"证书信息\", flags 0x10, certificate handed in";

		// A signature of Text whose signed text has one byte changed.
		static string Altered(string signature)
		{
			byte[] data = Convert.FromBase64String(signature);
			byte[] text = Encoding.Unicode.GetBytes(Text);
			// Relies on the signed content sitting in the signature as UTF-16 bytes; if it is
			// absent, at is -1 and the next line throws.
			int at = data.AsSpan().IndexOf(text);
			// Flipping the lowest bit keeps the signature parseable while the content no longer
			// matches its digest.
			data[at] ^= 1;
			return Convert.ToBase64String(data);
		}

		[Fact]
		public void Hash_covers_all_text_added()
		{
			HashedData hash = new HashedData();
			hash.Hash("签名");
			hash.Hash(" abc");
			// Forty hex digits, a 160-bit digest, covering both pieces added.
			Assert.Equal("629A34955E0F2E58E217304D7EB706D599172CA2", hash.Value);
		}

		[Fact]
		public void Personal_certificates_are_listed_by_serial()
		{
			X509Certificate2 cert = MakeCert("zalsara personal");
			// Each listed serial is followed by "@".
			InStores(cert, () => Assert.Contains(cert.SerialNumber + "@", new Store().GetLocalCertSNs()), StoreName.My);
		}

		[Fact]
		public void CA_certificates_are_listed_by_issuer_name()
		{
			X509Certificate2 issuer = MakeCert("zalsara issuer");
			X509Certificate2 cert = MakeCert("zalsara subject", issuer);
			InStores(cert, () =>
			{
				string names = new Store().GetLocalRootCertSNs();
				Assert.Contains(issuer.GetNameInfo(X509NameType.SimpleName, false) + "@", names);
				// Only the issuer's name appears, never the issued certificate's.
				Assert.DoesNotContain("zalsara subject", names);
			}, StoreName.CertificateAuthority);
		}

		[Fact]
		public void Signed_text_verifies_back()
		{
			X509Certificate2 cert = MakeCert("zalsara signer");
			InStores(cert, () =>
			{
				SignedData data = new SignedData();
				string signature = data.Sign(cert.SerialNumber, Text);
				SignedCms cms = new SignedCms();
				cms.Decode(Convert.FromBase64String(signature));
				Assert.Equal(cert.Thumbprint, cms.SignerInfos[0].Certificate.Thumbprint);

				data.Verify(signature);
				Assert.Equal(Text, data.Content);

				data.Verify(Altered(signature));
				Assert.StartsWith("异常：", data.Content);
				// More than the three-character prefix shows that a message follows it.
				Assert.True(data.Content.Length > 3);
			}, StoreName.My, StoreName.Root);
		}

		[Fact]
		public void Untrusted_signer_does_not_verify()
		{
			X509Certificate2 cert = MakeCert("zalsara untrusted");
			InStores(cert, () =>
			{
				SignedData data = new SignedData();
				data.Verify(data.Sign(cert.SerialNumber, Text));
				Assert.StartsWith("异常：", data.Content);
			}, StoreName.My);
		}

		[Fact]
		public void Sign_reports_a_missing_certificate_or_key()
		{
			Assert.Equal("未找到签名证书", new SignedData().Sign("0123456789ABCDEF", Text));

			X509Certificate2 cert = MakeCert("zalsara public only");
			// Loading from the raw bytes gives a copy without the private key.
			X509Certificate2 publicOnly = X509CertificateLoader.LoadCertificate(cert.RawData);
			InStores(publicOnly, () => Assert.StartsWith("异常：", new SignedData().Sign(cert.SerialNumber, Text)), StoreName.My);
		}

		[Fact]
		public void Signer_certificate_is_shown_from_the_signature()
		{
			X509Certificate2 cert = MakeCert("zalsara shown");
			InStores(cert, () =>
			{
				string signature = new SignedData().Sign(cert.SerialNumber, Text);
				Certificate certificate = new Certificate();
				// The lowercase serial checks that matching ignores case.
				Assert.Contains(Dialog, Dialogs(() => certificate.DisplayCertFromSignature(signature, cert.SerialNumber.ToLower())));
				Assert.Equal(Text, certificate.Content);

				// A signature that fails verification opens no dialog.
				Assert.Empty(Dialogs(() => certificate.DisplayCertFromSignature(Altered(signature), cert.SerialNumber)));
				Assert.StartsWith("异常：", certificate.Content);
			}, StoreName.My, StoreName.Root);
		}

		[Fact]
		public void Certificate_is_shown_from_base64()
		{
			string base64 = Convert.ToBase64String(MakeCert("zalsara display").RawData);
			Assert.Contains(Dialog, Dialogs(() => new Certificate().DisplayCert(base64)));
		}
	}
}
