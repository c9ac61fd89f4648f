// Does the web page's part: creates the library's classes (directly, as there is no COM here) and prints what each call gives.
// dotnet run --project example -- <serial> <text> <base64 certificate>
using System;
using zalsara;

string serial = args[0], text = args[1], certData = args[2];

Store store = new Store();
Console.WriteLine("Store.GetLocalCertSNs: " + store.GetLocalCertSNs());
Console.WriteLine("Store.GetLocalRootCertSNs: " + store.GetLocalRootCertSNs());

HashedData hash = new HashedData();
hash.Hash(text);
Console.WriteLine("HashedData.Value: " + hash.Value);

SignedData signedData = new SignedData();
string signature = signedData.Sign(serial, text);
Console.WriteLine("SignedData.Sign: " + signature);
signedData.Verify(signature);
Console.WriteLine("SignedData.Content after Verify: " + signedData.Content);

Certificate certificate = new Certificate();
certificate.DisplayCertFromSignature(signature, serial);
Console.WriteLine("Certificate.Content after DisplayCertFromSignature: " + certificate.Content);
Console.WriteLine("Certificate.DisplayCert:");
certificate.DisplayCert(certData);
