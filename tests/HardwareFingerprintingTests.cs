/*
 * Tests drive CryptoFileService against WMI data that each test writes to its own temporary file.
 * They check identity strings and machine codes built from that data, settings documents stored
 * either plain or encrypted with the service's file key, and licences signed with a freshly
 * generated RSA key. Wmi must run before any reading call, because it also clears the service's
 * read flags. Encrypt, TempFile, Caller and Licence build inputs in the formats the loaders
 * expect.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using HardwareFingerprinting;
using Xunit;

// The tests share WMI_DATA and the readers' static caches.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class HardwareFingerprintingTests
{
	// With the string table's stand-in, entry 824 (the separator) reads "824" and class 852 is "852".
	private static void Wmi(params string[] lines)
	{
		string file = Path.GetTempFileName();
		File.WriteAllLines(file, lines);
		Environment.SetEnvironmentVariable("WMI_DATA", file);
		// Without clearing these flags, the readers would keep serials cached from an earlier
		// file. SecondarySerial and WmiSerial tests depend on this reset between their two Wmi
		// calls.
		CryptoFileService.primarySerialRead = CryptoFileService.secondarySerialRead = false;
		CryptoFileService.wmiSerialRead = CryptoFileService.machineIdRead = false;
	}

	private static byte[] Encrypt(string xml)
	{
		// Aes.Create defaults to CBC with PKCS7 padding; the loading tests expect the service to
		// read this output using the same FileKey and FileIV.
		using (Aes aes = Aes.Create())
		{
			byte[] plain = Encoding.UTF8.GetBytes(xml);
			return aes.CreateEncryptor(CryptoFileService.FileKey, CryptoFileService.FileIV).TransformFinalBlock(plain, 0, plain.Length);
		}
	}

	private static string TempFile(string name, byte[] content)
	{
		// A new folder per call lets tests reuse a file name, and gives each settings file its own
		// directory for relative paths to resolve against.
		string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		Directory.CreateDirectory(folder);
		File.WriteAllBytes(Path.Combine(folder, name), content);
		return Path.Combine(folder, name);
	}

	/// <summary>
	/// The blank MAC line and the space-padded MAC line test skipping and trimming, since the
	/// expected text contains only "MAC-1". The 852 and 1026 lines make all three serial readers
	/// yield SER-1.
	/// </summary>
	private static readonly string[] Machine =
	{
		"Win32_Processor|ProcessorId=CPU-1",
		"Win32_NetworkAdapterConfiguration|MACAddress=",
		"Win32_NetworkAdapterConfiguration|MACAddress= MAC-1 ",
		"Win32_OperatingSystem|SerialNumber=OS-1",
		"Win32_LogicalDisk|VolumeSerialNumber=VOL-1",
		"Win32_BaseBoard|SerialNumber=BOARD-1",
		"Win32_BIOS|SerialNumber=BIOS-1",
		"Win32_DiskDrive|SerialNumber=SER-1",
		"Win32_ComputerSystemProduct|UUID=UUID-1",
		"852|886=SER-1",
		"1026|1088=K|974=ok|1142=SER-1",
	};

	[Fact]
	public void IdentityStringJoinsPresentPartsInOrder()
	{
		Wmi(Machine);
		// Parts appear in a fixed order with "824" only between present parts, so an all-false
		// call gives an empty string rather than separators.
		Assert.Equal("CPU-1824MAC-1824OS-1824VOL-1", CryptoFileService.JoinIdentityPartsA(true, true, true, true));
		Assert.Equal("MAC-1824OS-1", CryptoFileService.JoinIdentityPartsA(false, true, true, false));
		Assert.Equal("", CryptoFileService.JoinIdentityPartsA(false, false, false, false));
		Assert.Equal("UUID-1824VOL-1", CryptoFileService.JoinIdentityPartsB(true, false, false, true));
		Assert.Equal("CPU-1824BOARD-1824BIOS-1824UUID-1", CryptoFileService.JoinIdentityPartsC(true, true, true, true));
		Assert.Equal("BOARD-1824SER-1", CryptoFileService.JoinIdentityPartsD(false, true, false, true));
	}

	[Fact]
	public void MachineCodeHashesEachPartOrTheRunningText()
	{
		Wmi(Machine);
		// Expected values worked out apart from the library: MD5 over UTF-16LE, bytes formatted with "830".
		Assert.Equal("831558325082483137831008248313483157824838683219824838583237", CryptoFileService.BuildSampledFingerprintA(true, true, true, true));
		// The all-false call still returns a non-empty code, so the result never depends only on
		// the chosen parts.
		Assert.Equal("83883458312824838283201824831183145824832008361", CryptoFileService.BuildSampledFingerprintA(false, false, false, false));
		// B and C differ from A only in where the fourth part comes from; here all three read SER-1.
		Assert.Equal(CryptoFileService.BuildSampledFingerprintA(true, true, true, true), CryptoFileService.BuildSampledFingerprintB(true, true, true, true));
		Assert.Equal(CryptoFileService.BuildSampledFingerprintA(true, true, true, true), CryptoFileService.BuildSampledFingerprintC(true, true, true, true));
	}

	[Fact]
	public void PrimarySerialSkipsDiscardedInstancesAndKeepsLastSegment()
	{
		// The first four instances are expected to be skipped. "PCI\VEN\GOOD" is cut to its last
		// backslash segment, and "LATER" is never reached, so the first kept instance wins.
		Wmi("852|886=X912Y", "852|886=A|930=abc952", "852|886=B|974=1004", "852|886=C|974=1014", "852|886=PCI\\VEN\\GOOD", "852|886=LATER");
		Assert.Equal("GOOD", CryptoFileService.JoinIdentityPartsD(false, false, false, true));
	}

	[Fact]
	public void SecondarySerialFiltersAllButProperty930()
	{
		Wmi("852|886=X912Y", "852|886=B|974=1004", "852|886=dev\\SER|930=952");
		// The code from the filtered instances must equal the code from a lone "SER" instance,
		// showing the first two instances drop out and "dev\SER" reduces to "SER".
		string filtered = CryptoFileService.BuildSampledFingerprintA(false, false, false, true);
		Wmi("852|886=SER");
		Assert.Equal(CryptoFileService.BuildSampledFingerprintA(false, false, false, true), filtered);
	}

	[Fact]
	public void WmiSerialFallsBackToSecondQueryWithEntry244Removed()
	{
		// None of the 1026 instances is usable, so the value comes from the 1170 query. Its result
		// is expected to equal the one from a direct "ABCD", with "244" removed from "AB244CD".
		Wmi("1026|974=ok|1142=NOKEY", "1026|1088=K0|974=1004|1142=BAD", "1026|1088=K1|974=ok|930=1108|1142=BAD",
			"1026|1088=K2|974=ok|1142= ", "1170|1240=K1|1142=BAD", "1170|1240=K2|1142=AB244CD");
		string fallback = CryptoFileService.BuildSampledFingerprintC(false, false, false, true);
		Wmi("1026|1088=K|974=ok|1142=ABCD");
		Assert.Equal(CryptoFileService.BuildSampledFingerprintC(false, false, false, true), fallback);
	}

	[Fact]
	public void MachineIdFallsBackToEntry1250()
	{
		Wmi("Win32_ComputerSystemProduct|UUID= ");
		// A UUID of only a space counts as absent, and the table entry's text is used instead.
		Assert.Equal("1250", CryptoFileService.JoinIdentityPartsB(true, false, false, false));
	}

	/// <summary>
	/// One relative and one absolute path, so the tests can show which paths get resolved.
	/// </summary>
	private const string Settings = "<settings Description=\"docs/readme.txt\" CachePath=\"/var/cache/app\" />";

	[Fact]
	public void EncryptedSettingsLoadWithPathsResolvedAgainstTheFile()
	{
		string file = TempFile("settings.bin", Encrypt(Settings));
		var settings = new CryptoFileService.InfoSerializer();
		settings.LoadFromFile(file);
		// The relative Description is combined with the file's folder, the absolute CachePath is
		// kept as written, and the missing ArchivePath reads as "" rather than null.
		Assert.Equal(Path.Combine(Path.GetDirectoryName(file), "docs/readme.txt"), settings.Description);
		Assert.Equal("/var/cache/app", settings.CachePath);
		Assert.Equal("", settings.ArchivePath);

		var fromBytes = new CryptoFileService.InfoSerializer();
		fromBytes.ImportBytes(Encrypt(Settings));
		// Loading from bytes gives no folder to resolve against, so the path stays as written.
		Assert.Equal("docs/readme.txt", fromBytes.Description);
		fromBytes = new CryptoFileService.InfoSerializer();
		fromBytes.ParseBytes(Encrypt(Settings));
		Assert.Equal("/var/cache/app", fromBytes.CachePath);
	}

	[Fact]
	public void PlainSettingsLoadWithPathsResolved()
	{
		string file = TempFile("settings.xml", Encoding.UTF8.GetBytes(Settings));
		var settings = new CryptoFileService.InfoSerializer();
		settings.LoadFromPlainFile(file);
		Assert.Equal(Path.Combine(Path.GetDirectoryName(file), "docs/readme.txt"), settings.Description);
	}

	[Fact]
	public void EncryptedDocumentDecodes()
	{
		var reader = new CryptoFileService.InfoSerializer();
		Assert.Equal("docs/readme.txt", reader.DecodeDocument(Encrypt(Settings)).GetRoot().GetAttribute("Description"));
		string file = TempFile("document.bin", Encrypt(Settings));
		Assert.Equal("/var/cache/app", reader.ReadDocumentFile(file).GetRoot().GetAttribute("CachePath"));
	}

	// A program hands in its public key through its own document (attribute 8676) and verifies with it.
	private static CryptoFileService.InfoSerializer Caller(RSACryptoServiceProvider key)
	{
		// ExportCspBlob(false) exports only the public key, in the Base64 CSP blob form that
		// DataSource.LoadKeys imports.
		string blob = Convert.ToBase64String(key.ExportCspBlob(false));
		var caller = new CryptoFileService.InfoSerializer();
		// A name beginning with a digit is written as _x0031_ and so on, the form
		// XmlConvert.EncodeLocalName produces, so LicenseNode lookups by number match it.
		caller.ApplyDocument(new LicenseDocument(new MemoryStream(Encoding.UTF8.GetBytes("<l><_x0031_1852 _x0038_676=\"" + blob + "\" /></l>"))));
		return caller;
	}

	private static byte[] Licence(RSACryptoServiceProvider key, bool tamper)
	{
		byte[] terms = Encrypt("<l><_x0031_1852 _x0031_0380=\"7\" /></l>");
		// The signature covers the encrypted terms bytes with SHA1, as DataSource.VerifySignature
		// checks them.
		byte[] signature = key.SignData(terms, new SHA1CryptoServiceProvider());
		if (tamper)
		{
			// Flipping one bit makes every key's VerifyData fail.
			signature[0] ^= 1;
		}
		return Encrypt("<l><_x0031_1976 _x0031_2024=\"" + Convert.ToBase64String(terms) + "\" _x0031_2054=\"" + Convert.ToBase64String(signature) + "\" /></l>");
	}

	[Fact]
	public void SignedLicenceAppliesItsTerms()
	{
		using (var key = new RSACryptoServiceProvider())
		{
			var caller = Caller(key);
			var licence = new CryptoFileService.InfoSerializer();
			// DecodeAndVerify, VerifyBytes and ReadFileAndVerify are each expected to verify
			// against the caller's keys and apply MaxUsers 7.
			licence.DecodeAndVerify(Licence(key, false), true, caller);
			Assert.Equal(7, licence.MaxUsers);
			Assert.True(licence.Ifld8hJ4S4);

			licence = new CryptoFileService.InfoSerializer();
			licence.VerifyBytes(Licence(key, false), true, caller);
			Assert.Equal(7, licence.MaxUsers);

			licence = new CryptoFileService.InfoSerializer();
			licence.ReadFileAndVerify(TempFile("licence.bin", Licence(key, false)), true, caller);
			Assert.Equal(7, licence.MaxUsers);
		}
	}

	[Fact]
	public void BadSignatureOrMissingFileClearsKeysAndAppliesNothing()
	{
		using (var key = new RSACryptoServiceProvider())
		{
			var caller = Caller(key);
			// A failed signature is expected to empty the key store and leave MaxUsers at its
			// default of 1.
			caller.VerifyBytes(Licence(key, true), true, caller);
			Assert.Empty(caller.KeyStore.GetKeys());
			Assert.Equal(1, caller.MaxUsers);

			caller = Caller(key);
			// The path is a fresh GUID, so the file cannot exist, and the keys are still expected
			// to be cleared.
			caller.ReadFileAndVerify(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), true, caller);
			Assert.Empty(caller.KeyStore.GetKeys());
		}
	}

	[Fact]
	public void LicenceTermsTakeDefaultsWhereAbsentOrUnreadable()
	{
		var terms = new CryptoFileService.InfoSerializer();
		terms.ApplyDocument(new LicenseDocument(new MemoryStream(Encoding.UTF8.GetBytes(
			"<l><_x0031_1852 _x0039_732=\"maybe\" _x0031_1058=\"x\" _x0031_0428=\"12\" _x0039_892=\"20270315\" _x0038_890=\"k1|v1|k2|v2\" _x0031_1936=\"060097047062\" /></l>"))));
		Assert.True(terms.IsVerified);
		Assert.Equal(1, terms.LicenseCount);
		Assert.Equal(12, terms.MaxActivations);
		Assert.Equal(new DateTime(2027, 3, 15), terms.ExpiryDate);
		Assert.Equal("v2", terms.Attributes["k2"]);
		Assert.NotNull(terms.Document);
		Assert.True(terms.AllowExtension && terms.EnableTrialMode && !terms.IsExpired);
		Assert.Equal(1, terms.MaxUsers);
		Assert.Equal(LicenseEnums.ControlAnchor.Trial_Days, terms.Alignment);
		Assert.NotEmpty(terms.KeyData);
	}
}
