/*
 * Builds machine identity strings from Windows Management Instrumentation (WMI) hardware
 * properties, and decrypts AES streams with a fixed key and IV. The JoinIdentityParts methods
 * concatenate up to four raw hardware values with a separator. The BuildSampledFingerprint methods
 * hash each selected value and keep only two formatted bytes per part, then add a check pair
 * hashed over the whole string. The primary, secondary, WMI and machine-ID readers cache their
 * result in static flag and value fields on first use. The other readers go through
 * ReadWmiProperty on every call. DecryptStream stands apart from the identity code and shares only
 * the class.
 */
using System;
using System.Management;
using System.Collections;

namespace HardwareFingerprinting
{
	internal sealed partial class CryptoFileService
	{
		/// <summary>
		/// Concatenates the selected raw values in the fixed order processor ID, MAC address, OS
		/// serial, volume serial. The separator GetString(824) is added only when text is already
		/// non-empty. So with partA and partB set and an empty processor ID the result is just the
		/// MAC address. An empty value after a non-empty one still leaves a trailing separator. All
		/// four flags false gives "".
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static string JoinIdentityPartsA(bool partA, bool partB, bool partC, bool partD)
		{
			string text = "";
			if (partA)
			{
				// Assigning rather than appending is enough here because text is still empty at
				// this point.
				text = CryptoFileService.ReadProcessorId();
			}
			if (partB)
			{
				if (text.Length > 0)
				{
					text += ResourceTable.StringTable.GetString(824);
				}
				text += CryptoFileService.ReadMacAddress();
			}
			if (partC)
			{
				if (text.Length > 0)
				{
					text += ResourceTable.StringTable.GetString(824);
				}
				text += CryptoFileService.ReadOsSerial();
			}
			if (partD)
			{
				if (text.Length > 0)
				{
					text += ResourceTable.StringTable.GetString(824);
				}
				text += CryptoFileService.ReadVolumeSerial();
			}
			return text;
		}

		/// <summary>
		/// Joins values the same way as JoinIdentityPartsA, except that the first part is
		/// ReadMachineId instead of the processor ID. MAC address, OS serial and volume serial
		/// follow unchanged.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static string JoinIdentityPartsB(bool partA, bool partB, bool partC, bool partD)
		{
			string text = "";
			if (partA)
			{
				// ReadMachineId does not throw on a failed lookup; it returns the fallback
				// GetString(1250). Whatever it returns decides whether the next selected part gets
				// a separator.
				text = CryptoFileService.ReadMachineId();
			}
			if (partB)
			{
				if (text.Length > 0)
				{
					text += ResourceTable.StringTable.GetString(824);
				}
				text += CryptoFileService.ReadMacAddress();
			}
			if (partC)
			{
				if (text.Length > 0)
				{
					text += ResourceTable.StringTable.GetString(824);
				}
				text += CryptoFileService.ReadOsSerial();
			}
			if (partD)
			{
				if (text.Length > 0)
				{
					text += ResourceTable.StringTable.GetString(824);
				}
				text += CryptoFileService.ReadVolumeSerial();
			}
			return text;
		}

		/// <summary>
		/// Joins values the same way as JoinIdentityPartsA, in the order processor ID, base board
		/// serial, BIOS serial, machine ID. The last part comes from the cached ReadMachineId, so
		/// it is read once per process.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static string JoinIdentityPartsC(bool partA, bool partB, bool partC, bool partD)
		{
			string text = "";
			if (partA)
			{
				text = CryptoFileService.ReadProcessorId();
			}
			if (partB)
			{
				if (text.Length > 0)
				{
					text += ResourceTable.StringTable.GetString(824);
				}
				text += CryptoFileService.ReadBaseBoardSerial();
			}
			if (partC)
			{
				if (text.Length > 0)
				{
					text += ResourceTable.StringTable.GetString(824);
				}
				text += CryptoFileService.ReadBiosSerial();
			}
			if (partD)
			{
				if (text.Length > 0)
				{
					text += ResourceTable.StringTable.GetString(824);
				}
				text += CryptoFileService.ReadMachineId();
			}
			return text;
		}

		/// <summary>
		/// Joins values like JoinIdentityPartsC, but the fourth part is ReadPrimarySerial, the
		/// cached and filtered WMI value, instead of the machine ID.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static string JoinIdentityPartsD(bool partA, bool partB, bool partC, bool partD)
		{
			string text = "";
			if (partA)
			{
				text = CryptoFileService.ReadProcessorId();
			}
			if (partB)
			{
				if (text.Length > 0)
				{
					text += ResourceTable.StringTable.GetString(824);
				}
				text += CryptoFileService.ReadBaseBoardSerial();
			}
			if (partC)
			{
				if (text.Length > 0)
				{
					text += ResourceTable.StringTable.GetString(824);
				}
				text += CryptoFileService.ReadBiosSerial();
			}
			if (partD)
			{
				if (text.Length > 0)
				{
					text += ResourceTable.StringTable.GetString(824);
				}
				text += CryptoFileService.ReadPrimarySerial();
			}
			return text;
		}

		/// <summary>
		/// Builds four groups plus a check pair. For each selected part, the Unicode bytes of the
		/// raw value go through ComputeHash. Bytes 3 and 11 are formatted with GetString(830),
		/// followed by the separator GetString(824). For an unselected part, the hash is taken over
		/// the text built so far and other byte positions are used (15 and 7, then 2 and 14, then 1
		/// and 9). That group therefore still depends on every earlier group. Part D here comes
		/// from ReadSecondarySerial.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static string BuildSampledFingerprintA(bool partA, bool partB, bool partC, bool partD)
		{
			string text = "";
			// This static setting stays in force for the rest of the process. Every
			// RSACryptoServiceProvider created afterwards uses the machine key store, not only the
			// ones this method leads to.
			System.Security.Cryptography.RSACryptoServiceProvider.UseMachineKeyStore = true;
			byte[] hashA;
			if (partA)
			{
				// Indexes up to 15 are read from hash results, so ComputeHash must return at least
				// 16 bytes or this throws IndexOutOfRangeException.
				hashA = ResourceTable.StringTable.ComputeHash(System.Text.Encoding.Unicode.GetBytes(CryptoFileService.ReadProcessorId()));
				text += hashA[3].ToString(ResourceTable.StringTable.GetString(830));
				text = text + hashA[11].ToString(ResourceTable.StringTable.GetString(830)) + ResourceTable.StringTable.GetString(824);
			}
			else
			{
				// An unselected part A puts the fixed string GetString(838) in place of hash
				// bytes. Part B's fallback then hashes that string.
				text = ResourceTable.StringTable.GetString(838);
			}
			byte[] hashB;
			if (partB)
			{
				hashB = ResourceTable.StringTable.ComputeHash(System.Text.Encoding.Unicode.GetBytes(CryptoFileService.ReadBaseBoardSerial()));
				text += hashB[3].ToString(ResourceTable.StringTable.GetString(830));
				text = text + hashB[11].ToString(ResourceTable.StringTable.GetString(830)) + ResourceTable.StringTable.GetString(824);
			}
			else
			{
				// The byte positions and the order of parts fix the output. Changing either
				// changes every fingerprint this method produces for the same machine.
				hashB = ResourceTable.StringTable.ComputeHash(System.Text.Encoding.Unicode.GetBytes(text));
				text += hashB[15].ToString(ResourceTable.StringTable.GetString(830));
				text = text + hashB[7].ToString(ResourceTable.StringTable.GetString(830)) + ResourceTable.StringTable.GetString(824);
			}
			byte[] hashC;
			if (partC)
			{
				hashC = ResourceTable.StringTable.ComputeHash(System.Text.Encoding.Unicode.GetBytes(CryptoFileService.ReadBiosSerial()));
				text += hashC[3].ToString(ResourceTable.StringTable.GetString(830));
				text = text + hashC[11].ToString(ResourceTable.StringTable.GetString(830)) + ResourceTable.StringTable.GetString(824);
			}
			else
			{
				hashC = ResourceTable.StringTable.ComputeHash(System.Text.Encoding.Unicode.GetBytes(text));
				text += hashC[2].ToString(ResourceTable.StringTable.GetString(830));
				text = text + hashC[14].ToString(ResourceTable.StringTable.GetString(830)) + ResourceTable.StringTable.GetString(824);
			}
			byte[] hashD;
			if (partD)
			{
				hashD = ResourceTable.StringTable.ComputeHash(System.Text.Encoding.Unicode.GetBytes(CryptoFileService.ReadSecondarySerial()));
				text += hashD[3].ToString(ResourceTable.StringTable.GetString(830));
				text = text + hashD[11].ToString(ResourceTable.StringTable.GetString(830)) + ResourceTable.StringTable.GetString(824);
			}
			else
			{
				hashD = ResourceTable.StringTable.ComputeHash(System.Text.Encoding.Unicode.GetBytes(text));
				text += hashD[1].ToString(ResourceTable.StringTable.GetString(830));
				text = text + hashD[9].ToString(ResourceTable.StringTable.GetString(830)) + ResourceTable.StringTable.GetString(824);
			}
			// The check pair is bytes 1 and 9 of a hash over the full text, appended with no
			// separator. With all four parts set, the result is four groups of two formatted
			// bytes, each followed by GetString(824), and then the two check bytes.
			byte[] checkHash = ResourceTable.StringTable.ComputeHash(System.Text.Encoding.Unicode.GetBytes(text));
			text += checkHash[1].ToString(ResourceTable.StringTable.GetString(830));
			text += checkHash[9].ToString(ResourceTable.StringTable.GetString(830));
			return text;
		}

		/// <summary>
		/// Same steps and byte positions as BuildSampledFingerprintA, except that part D hashes
		/// ReadDiskDriveSerial. That is the first non-blank Win32_DiskDrive SerialNumber, read
		/// fresh on every call.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static string BuildSampledFingerprintB(bool partA, bool partB, bool partC, bool partD)
		{
			string text = "";
			System.Security.Cryptography.RSACryptoServiceProvider.UseMachineKeyStore = true;
			byte[] hashA;
			if (partA)
			{
				hashA = ResourceTable.StringTable.ComputeHash(System.Text.Encoding.Unicode.GetBytes(CryptoFileService.ReadProcessorId()));
				text += hashA[3].ToString(ResourceTable.StringTable.GetString(830));
				text = text + hashA[11].ToString(ResourceTable.StringTable.GetString(830)) + ResourceTable.StringTable.GetString(824);
			}
			else
			{
				text = ResourceTable.StringTable.GetString(838);
			}
			byte[] hashB;
			if (partB)
			{
				hashB = ResourceTable.StringTable.ComputeHash(System.Text.Encoding.Unicode.GetBytes(CryptoFileService.ReadBaseBoardSerial()));
				text += hashB[3].ToString(ResourceTable.StringTable.GetString(830));
				text = text + hashB[11].ToString(ResourceTable.StringTable.GetString(830)) + ResourceTable.StringTable.GetString(824);
			}
			else
			{
				hashB = ResourceTable.StringTable.ComputeHash(System.Text.Encoding.Unicode.GetBytes(text));
				text += hashB[15].ToString(ResourceTable.StringTable.GetString(830));
				text = text + hashB[7].ToString(ResourceTable.StringTable.GetString(830)) + ResourceTable.StringTable.GetString(824);
			}
			byte[] hashC;
			if (partC)
			{
				hashC = ResourceTable.StringTable.ComputeHash(System.Text.Encoding.Unicode.GetBytes(CryptoFileService.ReadBiosSerial()));
				text += hashC[3].ToString(ResourceTable.StringTable.GetString(830));
				text = text + hashC[11].ToString(ResourceTable.StringTable.GetString(830)) + ResourceTable.StringTable.GetString(824);
			}
			else
			{
				hashC = ResourceTable.StringTable.ComputeHash(System.Text.Encoding.Unicode.GetBytes(text));
				text += hashC[2].ToString(ResourceTable.StringTable.GetString(830));
				text = text + hashC[14].ToString(ResourceTable.StringTable.GetString(830)) + ResourceTable.StringTable.GetString(824);
			}
			byte[] hashD;
			if (partD)
			{
				hashD = ResourceTable.StringTable.ComputeHash(System.Text.Encoding.Unicode.GetBytes(CryptoFileService.ReadDiskDriveSerial()));
				text += hashD[3].ToString(ResourceTable.StringTable.GetString(830));
				text = text + hashD[11].ToString(ResourceTable.StringTable.GetString(830)) + ResourceTable.StringTable.GetString(824);
			}
			else
			{
				hashD = ResourceTable.StringTable.ComputeHash(System.Text.Encoding.Unicode.GetBytes(text));
				text += hashD[1].ToString(ResourceTable.StringTable.GetString(830));
				text = text + hashD[9].ToString(ResourceTable.StringTable.GetString(830)) + ResourceTable.StringTable.GetString(824);
			}
			byte[] checkHash = ResourceTable.StringTable.ComputeHash(System.Text.Encoding.Unicode.GetBytes(text));
			text += checkHash[1].ToString(ResourceTable.StringTable.GetString(830));
			text += checkHash[9].ToString(ResourceTable.StringTable.GetString(830));
			return text;
		}

		/// <summary>
		/// Same steps and byte positions as BuildSampledFingerprintA, except that part D hashes
		/// ReadWmiSerial, the cached result of the two-query disk lookup below.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static string BuildSampledFingerprintC(bool partA, bool partB, bool partC, bool partD)
		{
			string text = "";
			System.Security.Cryptography.RSACryptoServiceProvider.UseMachineKeyStore = true;
			byte[] hashA;
			if (partA)
			{
				hashA = ResourceTable.StringTable.ComputeHash(System.Text.Encoding.Unicode.GetBytes(CryptoFileService.ReadProcessorId()));
				text += hashA[3].ToString(ResourceTable.StringTable.GetString(830));
				text = text + hashA[11].ToString(ResourceTable.StringTable.GetString(830)) + ResourceTable.StringTable.GetString(824);
			}
			else
			{
				text = ResourceTable.StringTable.GetString(838);
			}
			byte[] hashB;
			if (partB)
			{
				hashB = ResourceTable.StringTable.ComputeHash(System.Text.Encoding.Unicode.GetBytes(CryptoFileService.ReadBaseBoardSerial()));
				text += hashB[3].ToString(ResourceTable.StringTable.GetString(830));
				text = text + hashB[11].ToString(ResourceTable.StringTable.GetString(830)) + ResourceTable.StringTable.GetString(824);
			}
			else
			{
				hashB = ResourceTable.StringTable.ComputeHash(System.Text.Encoding.Unicode.GetBytes(text));
				text += hashB[15].ToString(ResourceTable.StringTable.GetString(830));
				text = text + hashB[7].ToString(ResourceTable.StringTable.GetString(830)) + ResourceTable.StringTable.GetString(824);
			}
			byte[] hashC;
			if (partC)
			{
				hashC = ResourceTable.StringTable.ComputeHash(System.Text.Encoding.Unicode.GetBytes(CryptoFileService.ReadBiosSerial()));
				text += hashC[3].ToString(ResourceTable.StringTable.GetString(830));
				text = text + hashC[11].ToString(ResourceTable.StringTable.GetString(830)) + ResourceTable.StringTable.GetString(824);
			}
			else
			{
				hashC = ResourceTable.StringTable.ComputeHash(System.Text.Encoding.Unicode.GetBytes(text));
				text += hashC[2].ToString(ResourceTable.StringTable.GetString(830));
				text = text + hashC[14].ToString(ResourceTable.StringTable.GetString(830)) + ResourceTable.StringTable.GetString(824);
			}
			byte[] hashD;
			if (partD)
			{
				hashD = ResourceTable.StringTable.ComputeHash(System.Text.Encoding.Unicode.GetBytes(CryptoFileService.ReadWmiSerial()));
				text += hashD[3].ToString(ResourceTable.StringTable.GetString(830));
				text = text + hashD[11].ToString(ResourceTable.StringTable.GetString(830)) + ResourceTable.StringTable.GetString(824);
			}
			else
			{
				hashD = ResourceTable.StringTable.ComputeHash(System.Text.Encoding.Unicode.GetBytes(text));
				text += hashD[1].ToString(ResourceTable.StringTable.GetString(830));
				text = text + hashD[9].ToString(ResourceTable.StringTable.GetString(830)) + ResourceTable.StringTable.GetString(824);
			}
			byte[] checkHash = ResourceTable.StringTable.ComputeHash(System.Text.Encoding.Unicode.GetBytes(text));
			text += checkHash[1].ToString(ResourceTable.StringTable.GetString(830));
			text += checkHash[9].ToString(ResourceTable.StringTable.GetString(830));
			return text;
		}

		/// <summary>
		/// Queries only once per process. The flag is set before the query, so later calls return
		/// the stored value even when this one failed or found nothing. Walks the instances of WMI
		/// class GetString(852) and keeps property GetString(886) from the first instance that
		/// passes every filter. The value is dropped if it contains GetString(912), if
		/// GetString(930) upper-cased contains GetString(952), or if GetString(974) equals
		/// GetString(1004) or GetString(1014).
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static string ReadPrimarySerial()
		{
			if (!CryptoFileService.primarySerialRead)
			{
				CryptoFileService.primarySerialRead = true;
				try
				{
					string text = string.Empty;
					ManagementClass managementClass = new ManagementClass(ResourceTable.StringTable.GetString(852));
					ManagementObjectCollection instances = managementClass.GetInstances();
					foreach (ManagementObject managementObject in instances)
					{
						// An exception while reading one instance is swallowed here, and the loop
						// goes on to the next instance.
						try
						{
							if (text == string.Empty && managementObject.Properties[ResourceTable.StringTable.GetString(886)] != null && managementObject.Properties[ResourceTable.StringTable.GetString(886)].Value != null)
							{
								text = managementObject.Properties[ResourceTable.StringTable.GetString(886)].Value.ToString();
								if (text.Length > 0 && text.IndexOf(ResourceTable.StringTable.GetString(912)) >= 0)
								{
									text = "";
								}
								if (managementObject.Properties[ResourceTable.StringTable.GetString(930)] != null && managementObject.Properties[ResourceTable.StringTable.GetString(930)].Value != null && managementObject.Properties[ResourceTable.StringTable.GetString(930)].Value.ToString().ToUpper().IndexOf(ResourceTable.StringTable.GetString(952)) >= 0)
								{
									text = "";
								}
								if (managementObject.Properties[ResourceTable.StringTable.GetString(974)] != null && managementObject.Properties[ResourceTable.StringTable.GetString(974)].Value != null)
								{
									if (managementObject.Properties[ResourceTable.StringTable.GetString(974)].Value.ToString() == ResourceTable.StringTable.GetString(1004))
									{
										text = "";
									}
									if (managementObject.Properties[ResourceTable.StringTable.GetString(974)].Value.ToString() == ResourceTable.StringTable.GetString(1014))
									{
										text = "";
									}
								}
								// A value that survived the filters ends the search. A rejected
								// one is reset so the next instance is tried.
								if (text.Length != 0)
								{
									break;
								}
								text = string.Empty;
							}
						}
						catch
						{
						}
					}
					// If no instance passed, text is empty, the split is skipped, and "" is cached
					// for all later calls.
					CryptoFileService.primarySerial = text;
					if (CryptoFileService.primarySerial.Length > 0)
					{
						// Keeps only the last backslash-separated segment. For example, "A\B\C"
						// becomes "C" and a value without a backslash is kept whole. A trailing
						// backslash leaves an empty last segment, so the result is "".
						string[] segments = CryptoFileService.primarySerial.Split('\\');
						CryptoFileService.primarySerial = segments[segments.Length - 1];
					}
				}
				catch
				{
					// A failure creating or enumerating the class leaves "", cached like a real
					// result.
					CryptoFileService.primarySerial = "";
				}
			}
			return CryptoFileService.primarySerial;
		}

		/// <summary>
		/// Follows ReadPrimarySerial but omits the GetString(930)/GetString(952) filter and uses
		/// its own cache fields. The two readers can therefore return different values on the same
		/// machine.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static string ReadSecondarySerial()
		{
			if (!CryptoFileService.secondarySerialRead)
			{
				CryptoFileService.secondarySerialRead = true;
				try
				{
					string text = string.Empty;
					ManagementClass managementClass = new ManagementClass(ResourceTable.StringTable.GetString(852));
					ManagementObjectCollection instances = managementClass.GetInstances();
					foreach (ManagementObject managementObject in instances)
					{
						try
						{
							if (text == string.Empty && managementObject.Properties[ResourceTable.StringTable.GetString(886)] != null && managementObject.Properties[ResourceTable.StringTable.GetString(886)].Value != null)
							{
								text = managementObject.Properties[ResourceTable.StringTable.GetString(886)].Value.ToString();
								if (text.Length > 0 && text.IndexOf(ResourceTable.StringTable.GetString(912)) >= 0)
								{
									text = "";
								}
								if (managementObject.Properties[ResourceTable.StringTable.GetString(974)] != null && managementObject.Properties[ResourceTable.StringTable.GetString(974)].Value != null)
								{
									if (managementObject.Properties[ResourceTable.StringTable.GetString(974)].Value.ToString() == ResourceTable.StringTable.GetString(1004))
									{
										text = "";
									}
									if (managementObject.Properties[ResourceTable.StringTable.GetString(974)].Value.ToString() == ResourceTable.StringTable.GetString(1014))
									{
										text = "";
									}
								}
								if (text.Length != 0)
								{
									break;
								}
								text = string.Empty;
							}
						}
						catch
						{
						}
					}
					CryptoFileService.secondarySerial = text;
					if (CryptoFileService.secondarySerial.Length > 0)
					{
						string[] segments = CryptoFileService.secondarySerial.Split('\\');
						CryptoFileService.secondarySerial = segments[segments.Length - 1];
					}
				}
				catch
				{
					CryptoFileService.secondarySerial = "";
				}
			}
			return CryptoFileService.secondarySerial;
		}

		/// <summary>
		/// Cached like the other serial readers, but it returns straight from the cache. The first
		/// pass runs query GetString(1026). Results need a non-null GetString(1088), a
		/// GetString(974) that is neither GetString(1004) nor GetString(1014), and a GetString(930)
		/// other than GetString(1108). A passing result returns its trimmed GetString(1142) when
		/// usable. Otherwise its GetString(1088) is kept as a candidate for the second pass.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static string ReadWmiSerial()
		{
			if (CryptoFileService.wmiSerialRead)
			{
				return CryptoFileService.wmiSerial;
			}
			CryptoFileService.wmiSerialRead = true;
			try
			{
				ArrayList candidates = new ArrayList();
				ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(ResourceTable.StringTable.GetString(1026));
				foreach (ManagementObject managementObject in managementObjectSearcher.Get())
				{
					if (managementObject[ResourceTable.StringTable.GetString(1088)] != null && managementObject[ResourceTable.StringTable.GetString(974)] != null && managementObject[ResourceTable.StringTable.GetString(974)].ToString() != ResourceTable.StringTable.GetString(1004) && managementObject[ResourceTable.StringTable.GetString(974)].ToString() != ResourceTable.StringTable.GetString(1014))
					{
						bool usable = true;
						if (managementObject[ResourceTable.StringTable.GetString(930)] != null && managementObject[ResourceTable.StringTable.GetString(930)].ToString() == ResourceTable.StringTable.GetString(1108))
						{
							usable = false;
						}
						if (usable)
						{
							if (managementObject[ResourceTable.StringTable.GetString(1142)] != null)
							{
								object serial = managementObject[ResourceTable.StringTable.GetString(1142)];
								// Trim is checked first, so indexing [0] runs only on a non-blank
								// value. A value with leading spaces is tested on its first space,
								// not on character code 31.
								if (serial != null && serial.ToString().Trim() != string.Empty && serial.ToString()[0] != Convert.ToChar(31))
								{
									CryptoFileService.wmiSerial = serial.ToString().Trim();
									return CryptoFileService.wmiSerial;
								}
							}
							candidates.Add(managementObject[ResourceTable.StringTable.GetString(1088)].ToString());
						}
					}
				}
				// The second pass runs query GetString(1170) once, then, in candidate order, looks
				// for a result whose GetString(1240) equals the candidate. A match whose
				// GetString(1142) is null is passed over and the inner loop continues.
				managementObjectSearcher = new ManagementObjectSearcher(ResourceTable.StringTable.GetString(1170));
				ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get();
				foreach (string candidate in candidates)
				{
					foreach (ManagementObject managementObject2 in managementObjectCollection)
					{
						if (managementObject2[ResourceTable.StringTable.GetString(1240)] != null)
						{
							string key = managementObject2[ResourceTable.StringTable.GetString(1240)].ToString();
							if (key == candidate && managementObject2[ResourceTable.StringTable.GetString(1142)] != null)
							{
								object serial = managementObject2[ResourceTable.StringTable.GetString(1142)];
								// This test uses the untrimmed string. A blank or
								// character-31-leading value ends the inner loop for this
								// candidate only, and the next candidate is tried.
								if (serial == null || serial.ToString() == string.Empty || serial.ToString()[0] == Convert.ToChar(31))
								{
									break;
								}
								// Returns the trimmed value with every occurrence of
								// GetString(244) removed.
								CryptoFileService.wmiSerial = serial.ToString().Trim().Replace(ResourceTable.StringTable.GetString(244), "");
								return CryptoFileService.wmiSerial;
							}
						}
					}
				}
			}
			catch
			{
				// Both the exception path and the no-match path end with an empty wmiSerial.
				// Because wmiSerialRead is already set, later calls return "" without querying
				// again.
				CryptoFileService.wmiSerial = "";
			}
			CryptoFileService.wmiSerial = "";
			return "";
		}

		/// <summary>
		/// Cached like the serial readers. MachineIdProvider.ReadUuid throws when no non-blank UUID
		/// is found. So the fallback GetString(1250) is stored both when WMI fails and when it
		/// returns nothing usable.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static string ReadMachineId()
		{
			if (!CryptoFileService.machineIdRead)
			{
				CryptoFileService.machineIdRead = true;
				try
				{
					CryptoFileService.machineId = CryptoFileService.MachineIdProvider.ReadUuid();
				}
				catch
				{
					CryptoFileService.machineId = ResourceTable.StringTable.GetString(1250);
				}
			}
			return CryptoFileService.machineId;
		}

		/// <summary>
		/// Static cache shared by every caller. Each flag is set before its reader's first query,
		/// and its string then holds the result, possibly "". Each string stays null until its
		/// reader first runs.
		/// </summary>
		internal static bool primarySerialRead;
		internal static bool secondarySerialRead;
		internal static bool wmiSerialRead;
		internal static bool machineIdRead;
		internal static string primarySerial;
		internal static string secondarySerial;
		internal static string wmiSerial;
		internal static string machineId;

		// The AES key and IV of the files that the library reads.
		internal static readonly byte[] FileKey = new byte[] { 0x4B, 0x9F, 0x11, 0x49, 0xB0, 0x27, 0xE7, 0x38, 0x76, 0xE6, 0x4C, 0xA6, 0x13, 0x92, 0x69, 0xD2 };
		internal static readonly byte[] FileIV = new byte[] { 0x6B, 0x1F, 0xE2, 0x94, 0x38, 0xCD, 0x70, 0x0A, 0xB9, 0x57, 0x2E, 0xF3, 0x81, 0x4C, 0xD5, 0x19 };

		/// <summary>Decrypts the stream (AES, CBC, PKCS7), from its start when fromStart is set.</summary>
		internal byte[] DecryptStream(System.IO.Stream stream, bool fromStart)
		{
			// With fromStart false, decryption starts at the stream's current position, so the
			// ciphertext must begin there. Setting Position requires a seekable stream.
			if (fromStart)
			{
				stream.Position = 0;
			}
			// Disposing the CryptoStream also disposes the stream passed in, so the caller's
			// stream is closed when this returns. A wrong key, truncated data or bad padding makes
			// the read throw CryptographicException.
			using (System.Security.Cryptography.Aes aes = System.Security.Cryptography.Aes.Create())
			using (System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(stream, aes.CreateDecryptor(CryptoFileService.FileKey, CryptoFileService.FileIV), System.Security.Cryptography.CryptoStreamMode.Read))
			using (System.IO.MemoryStream plain = new System.IO.MemoryStream())
			{
				// CopyTo reads to the end, and the final block has its PKCS7 padding removed, so
				// the array holds only plaintext.
				cryptoStream.CopyTo(plain);
				return plain.ToArray();
			}
		}

		/// <summary>The trimmed value of a WMI class's property from the first instance where it is
		/// not blank, else "" (also when the query throws).</summary>
		private static string ReadWmiProperty(string className, string propertyName)
		{
			// A missing class or property throws inside the loop, and the empty catch turns that
			// into "".
			try
			{
				// Instances are read in enumeration order and the first non-blank value wins. For
				// example, if the first network adapter has no MAC address, the second one's is
				// returned.
				foreach (ManagementObject managementObject in new ManagementClass(className).GetInstances())
				{
					object value = managementObject[propertyName];
					if (value != null && value.ToString().Trim().Length > 0)
					{
						return value.ToString().Trim();
					}
				}
			}
			catch
			{
			}
			return "";
		}

		/// <summary>
		/// These per-property readers, down to ReadDiskDriveSerial, query WMI on every call and
		/// cache nothing, unlike the serial readers above.
		/// </summary>
		private static string ReadProcessorId()
		{
			return CryptoFileService.ReadWmiProperty("Win32_Processor", "ProcessorId");
		}

		private static string ReadMacAddress()
		{
			return CryptoFileService.ReadWmiProperty("Win32_NetworkAdapterConfiguration", "MACAddress");
		}

		private static string ReadOsSerial()
		{
			return CryptoFileService.ReadWmiProperty("Win32_OperatingSystem", "SerialNumber");
		}

		private static string ReadVolumeSerial()
		{
			return CryptoFileService.ReadWmiProperty("Win32_LogicalDisk", "VolumeSerialNumber");
		}

		private static string ReadBaseBoardSerial()
		{
			return CryptoFileService.ReadWmiProperty("Win32_BaseBoard", "SerialNumber");
		}

		private static string ReadBiosSerial()
		{
			return CryptoFileService.ReadWmiProperty("Win32_BIOS", "SerialNumber");
		}

		private static string ReadDiskDriveSerial()
		{
			return CryptoFileService.ReadWmiProperty("Win32_DiskDrive", "SerialNumber");
		}

		private static class MachineIdProvider
		{
			/// <summary>The product UUID; throws when it is blank, so that ReadMachineId's fallback applies.</summary>
			internal static string ReadUuid()
			{
				// ReadWmiProperty already maps errors and blanks to "". This length test is
				// therefore the only way a failed lookup reaches ReadMachineId's catch.
				string uuid = CryptoFileService.ReadWmiProperty("Win32_ComputerSystemProduct", "UUID");
				if (uuid.Length == 0)
				{
					throw new InvalidOperationException();
				}
				return uuid;
			}
		}
	}
}
