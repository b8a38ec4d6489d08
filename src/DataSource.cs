using System;
using System.Collections;
using System.Security.Cryptography;

namespace HardwareFingerprinting
{
	/// <summary>The key store: the RSA public keys that a signed licence is verified with.</summary>
	internal sealed class DataSource
	{
		private readonly ArrayList keys = new ArrayList();

		internal ArrayList GetKeys()
		{
			return this.keys;
		}

		/// <summary>Each '|'-separated part is the Base64 of an RSA CSP blob.</summary>
		internal void LoadKeys(string blobs)
		{
			if (string.IsNullOrEmpty(blobs))
			{
				return;
			}
			foreach (string blob in blobs.Split('|'))
			{
				RSACryptoServiceProvider key = new RSACryptoServiceProvider();
				key.ImportCspBlob(Convert.FromBase64String(blob));
				this.keys.Add(key);
			}
		}

		internal static bool VerifySignature(ArrayList keys, byte[] data, byte[] signature)
		{
			foreach (RSACryptoServiceProvider key in keys)
			{
				if (key.VerifyData(data, new SHA1CryptoServiceProvider(), signature))
				{
					return true;
				}
			}
			return false;
		}

		internal byte[] ExportKey()
		{
			using (RSACryptoServiceProvider key = new RSACryptoServiceProvider())
			{
				return key.ExportCspBlob(true);
			}
		}
	}

	internal static class LicenseEnums
	{
		internal enum ControlAnchor
		{
			Trial_Days
		}
	}
}
