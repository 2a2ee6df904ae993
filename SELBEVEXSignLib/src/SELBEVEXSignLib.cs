/*
 * Wraps a data stream in a signed container and checks such containers with an RSA key over a
 * SHA-1 digest. Sign writes the 8-byte ASCII magic, an int32 version of 0, the int32 data length,
 * the int32 signature length, the signature with its bytes reversed, and then the data. Verify
 * reads the same layout in the same order and reverses the signature back before checking it.
 * Verify returns a status string rather than throwing.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SELBEVEXSignLib
{
	public class SELBEVEXSignLib
	{
        public static String Verify(RSACryptoServiceProvider rsa, Stream input)
        {
            // Rewinds so the header is read from the start of the stream, whatever its current
            // position.
            input.Seek(0, SeekOrigin.Begin);
            BinaryReader reader = new BinaryReader(input);

            byte[] magic = new byte[8];
            reader.Read(magic, 0, magic.Length);

            if (!BytesEqual(magic, (new ASCIIEncoding().GetBytes("SELBEVEX"))))
            {
                return "Magic mismatch !!!";
            }

            if (reader.ReadInt32() != 0)
            {
                return "Version mismatch !!!";
            }

            int datalen = reader.ReadInt32();
            int signlen = reader.ReadInt32();

            // The cast to long keeps the sum from overflowing int. The 20 is the header size (8
            // magic bytes plus three 4-byte ints), so datalen 100 and signlen 128 need at least
            // 248 bytes.
            if (datalen < 0 || signlen < 0 || reader.BaseStream.Length < (long)datalen + signlen + 20)
            {
                return "File too small !!!";
            }

            byte[] sign = reader.ReadBytes(signlen);
            // Undoes the reversal Sign applies before storing the signature.
            Array.Reverse(sign);
            byte[] data = reader.ReadBytes(datalen);

            if (rsa.VerifyData(data, new SHA1CryptoServiceProvider(), sign) == true)
            {
                return "OK";
            }
            else
            {
                return "Signature mismatch !!!";
            }
        }

        /// <summary>
        /// Compares byte by byte; arrays of different lengths are unequal.
        /// </summary>
        private static bool BytesEqual(byte[] left, byte[] right)
        {
            if (left.Length != right.Length)
            {
                return false;
            }

            for (int i = 0; i < left.Length; i++)
            {
                if (left[i] != right[i])
                {
                    return false;
                }
            }

            return true;
        }

        public static void Sign(RSACryptoServiceProvider rsa, Stream output, Stream input)
        {
            BinaryWriter writer = new BinaryWriter(output);
            byte[] magic = (new ASCIIEncoding().GetBytes("SELBEVEX"));

            writer.Write(magic);

            // version
            writer.Write(0);
            input.Seek(0, SeekOrigin.Begin);
            writer.Write((int)input.Length);
            // SignData reads the input through to its end, so the stream is rewound again before
            // the data is copied.
            byte[] rgbSignature = rsa.SignData(input, new SHA1CryptoServiceProvider());
            Array.Reverse(rgbSignature);
            writer.Write(rgbSignature.Length);
            writer.Write(rgbSignature);
            input.Seek(0, SeekOrigin.Begin);
            byte[] rgbFile = new byte[8192];
            int read;
            while ((read = input.Read(rgbFile, 0, rgbFile.Length)) != 0) writer.Write(rgbFile, 0, read);
            writer.Flush();
        }
	}
}
