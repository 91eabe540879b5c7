using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Lantevan.Lss.Logic.Implementation;

namespace Lantevan.LocalSignTray.Tests
{
	/// <summary>
	/// Test CA (ca), users it issued (user: digital signature and key encipherment; expired) and a
	/// self-signed untrusted user, made once with their keys (Data/*.pfx, password "test").
	/// </summary>
	internal static class TestCertificates
	{
		public static X509Certificate2 Load(string name)
		{
			return new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name + ".pfx"), "test", X509KeyStorageFlags.Exportable);
		}

		/// <summary>
		/// Trusts the test CA and leaves only these certificates in CurrentUser\My, each key in a CSP
		/// container linked through the program's PrivateKeyLinkStore.
		/// </summary>
		public static X509Certificate2[] Install(params string[] names)
		{
			Change(StoreName.Root, x => x.Add(new X509Certificate2(Load("ca").RawData)));
			Change(StoreName.My, x => x.Certificates.Cast<X509Certificate2>().ToList().ForEach(x.Remove));
			return names.Select(name =>
			{
				X509Certificate2 withKey = Load(name);
				string containerName = "lss-test-" + Guid.NewGuid().ToString("N");
				var key = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = containerName });
				key.ImportParameters(withKey.GetRSAPrivateKey().ExportParameters(true));
				key.PersistKeyInCsp = true;
				var certificate = new X509Certificate2(withKey.RawData);
				Change(StoreName.My, x => x.Add(certificate));
				new PrivateKeyLinkStore(StoreLocation.CurrentUser).Link(certificate.Thumbprint, containerName);
				return certificate;
			}).ToArray();
		}

		private static void Change(StoreName storeName, Action<X509Store> change)
		{
			var store = new X509Store(storeName, StoreLocation.CurrentUser);
			store.Open(OpenFlags.ReadWrite);
			change(store);
			store.Close();
		}
	}
}
