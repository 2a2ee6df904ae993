/*
 * Signs or verifies files with an RSA key that is loaded from a CSP key blob file, handing the key
 * and file streams to SELBEVEXSignLib and printing its result. Any other verb or argument count
 * falls through to the usage text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using SELBEVEXSignLib;
using System.Diagnostics;

namespace GarraLix
{
	class Program
	{
		static void Main(string[] args)
		{
			try
			{
				if (args.Length > 0)
				{
					if (args[0] == "verify")
					{
						// Exactly three arguments are required; any other count drops through to
						// the usage message.
						if (args.Length == 3)
						{
							using BinaryReader fpub = new BinaryReader(new FileStream(args[1], FileMode.Open));
							RSACryptoServiceProvider pub = new RSACryptoServiceProvider();
							// The whole key file is read as one key blob and imported.
							pub.ImportCspBlob(fpub.ReadBytes((int)fpub.BaseStream.Length));
							using FileStream input = new FileStream(args[2], FileMode.Open);
							Console.WriteLine(SELBEVEXSignLib.SELBEVEXSignLib.Verify(pub, input));
							return;
						}
					}
					else if (args[0] == "sign")
					{
						if (args.Length == 4)
						{
							using BinaryReader fpriv = new BinaryReader(new FileStream(args[1], FileMode.Open));
							RSACryptoServiceProvider priv = new RSACryptoServiceProvider();
							priv.ImportCspBlob(fpriv.ReadBytes((int)fpriv.BaseStream.Length));
							using FileStream output = new FileStream(args[3], FileMode.Create), input = new FileStream(args[2], FileMode.Open);
							SELBEVEXSignLib.SELBEVEXSignLib.Sign(priv, output, input);
							Console.WriteLine("Done.");
							return;
						}
					}
				}
				Console.Write("Usage:\n  " + Process.GetCurrentProcess().MainModule.ModuleName + " sign [key] [in] [out]\n  " + Process.GetCurrentProcess().MainModule.ModuleName + " verify [key] [in]\n");
			}
			catch (Exception e)
			{
				// Failures such as a missing file or an unreadable key blob print only their
				// message.
				Console.WriteLine(e.Message);
			}
		}
	}
}
