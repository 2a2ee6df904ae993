/*
 * Tests the GarraLix signing tool in two ways: as a separate process, checking what it prints and
 * the layout of the container it writes, and in-process, through the SELBEVEXSignLib Sign and
 * Verify calls. Each corrupted container in the theory must make Verify return its own message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace GarraLix.Tests
{
	public class GarraLixTests
	{
		// Starts the built GarraLix as a user would and returns what it prints.
		static string Run(params string[] args)
		{
			ProcessStartInfo info = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "GarraLix"), args);
			info.RedirectStandardOutput = true;
			using (Process process = Process.Start(info))
			{
				// Reading all output before WaitForExit keeps a full output pipe from blocking
				// both the child and the wait.
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}

		[Fact]
		public void UsageAndMissingFile()
		{
			Assert.Equal("Usage:\n  GarraLix sign [key] [in] [out]\n  GarraLix verify [key] [in]\n", Run());
			Assert.StartsWith("Could not find file", Run("verify", "missing.blob", "missing.sx"));
		}

		[Fact]
		public void SignThenVerify()
		{
			string dir = Directory.CreateTempSubdirectory().FullName;
			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048);
			File.WriteAllBytes(Path.Combine(dir, "priv.blob"), rsa.ExportCspBlob(true));
			File.WriteAllBytes(Path.Combine(dir, "pub.blob"), rsa.ExportCspBlob(false));
			byte[] data = new byte[10000];
			// The fixed seed makes the 10000 input bytes the same on every run.
			new Random(1).NextBytes(data);
			File.WriteAllBytes(Path.Combine(dir, "in.bin"), data);

			Assert.Equal("Done.\n", Run("sign", Path.Combine(dir, "priv.blob"), Path.Combine(dir, "in.bin"), Path.Combine(dir, "out.sx")));
			byte[] output = File.ReadAllBytes(Path.Combine(dir, "out.sx"));
			// The header is 8 magic bytes plus three Int32 fields, 20 bytes in all, and a 2048-bit
			// key gives a 256-byte signature, so 10000 data bytes make 10276.
			Assert.Equal(20 + 256 + data.Length, output.Length);
			Assert.Equal("SELBEVEX", Encoding.ASCII.GetString(output, 0, 8));
			Assert.Equal(0, BitConverter.ToInt32(output, 8));
			Assert.Equal(data.Length, BitConverter.ToInt32(output, 12));
			Assert.Equal(256, BitConverter.ToInt32(output, 16));
			// The data starts after the header and the signature, at 20 + 256 = 276.
			Assert.Equal(data, output[276..]);
			Assert.Equal("OK\n", Run("verify", Path.Combine(dir, "pub.blob"), Path.Combine(dir, "out.sx")));
		}

		[Theory]
		[InlineData("magic", "Magic mismatch !!!")]
		[InlineData("version", "Version mismatch !!!")]
		[InlineData("cut", "File too small !!!")]
		[InlineData("data", "Signature mismatch !!!")]
		public void VerifyRejects(string fault, string message)
		{
			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048);
			MemoryStream signed = new MemoryStream();
			SELBEVEXSignLib.SELBEVEXSignLib.Sign(rsa, signed, new MemoryStream(Encoding.ASCII.GetBytes("some data to sign")));
			byte[] container = signed.ToArray();
			// Each fault spoils one part: magic byte 0, the version Int32 at offset 8, the length
			// by cutting 2 trailing bytes, or the last data bit.
			if (fault == "magic") container[0] = (byte)'X';
			if (fault == "version") container[8] = 1;
			if (fault == "cut") Array.Resize(ref container, container.Length - 2);
			if (fault == "data") container[container.Length - 1] ^= 1;
			// The same key object both signs and verifies because it holds both key halves.
			Assert.Equal(message, SELBEVEXSignLib.SELBEVEXSignLib.Verify(rsa, new MemoryStream(container)));
		}
	}
}
