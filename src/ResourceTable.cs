// Stand-in for the program's hidden string table: its entries are hidden and are not decoded here.
// GetString returns the entry's number as text (824 gives "824").
// ComputeHash is not hidden: it is the MD5 hash of its input.
using System.Security.Cryptography;

namespace HardwareFingerprinting
{
	internal static class ResourceTable
	{
		internal static class StringTable
		{
			internal static string GetString(int entry)
			{
				return entry.ToString();
			}

			internal static byte[] ComputeHash(byte[] data)
			{
				using (MD5 md5 = MD5.Create())
				{
					return md5.ComputeHash(data);
				}
			}
		}
	}
}
