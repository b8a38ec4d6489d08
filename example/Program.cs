using System;
using HardwareFingerprinting;

// Prints the machine identity string and the machine code; given a settings file, its six paths.
internal static class Program
{
	private static void Main(string[] args)
	{
		Console.WriteLine(CryptoFileService.JoinIdentityPartsD(true, true, true, true));
		Console.WriteLine(CryptoFileService.BuildSampledFingerprintC(true, true, true, true));
		if (args.Length > 0)
		{
			var settings = new CryptoFileService.InfoSerializer();
			settings.LoadFromFile(args[0]);
			Console.WriteLine(settings.Description);
			Console.WriteLine(settings.CachePath);
			Console.WriteLine(settings.furdAu8J0I);
			Console.WriteLine(settings.ArchivePath);
			Console.WriteLine(settings.bnAdvlWarg);
			Console.WriteLine(settings.ClientVersion);
		}
	}
}
