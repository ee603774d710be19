/*
 * Turns a password, given as an ASCII string or as raw bytes, plus a 32-bit random salt into a
 * 32-character lowercase hex MD5 digest. GenerateSaltForPassword supplies new salts. The out-salt
 * overloads create a salt and return it with the hash. The int-salt overload recomputes the hash
 * from a salt that is already known. Every variant hashes the salt bytes first and then the
 * password bytes.
 */
using System;



using System.Security.Cryptography;

using System.Security.Permissions;

using System.Linq;


using System.Collections.Generic;
using System.Text;

namespace ProtectorWeb.Helpers
{
	public class CyvonixSecurityProvider
	{
		internal string ApplicationName
		{
			get
			{
				return "Warden-Cyvonix";
			}
			// The assigned value is discarded, so the getter always returns the same constant.
			set
			{
			}
		}

		/// <summary>
		/// Packs four non-zero random bytes big-endian into an int. For example, bytes 01 02 03 04
		/// give 0x01020304, which is 16909060. A first byte of 0x80 or higher gives a negative
		/// salt. Zero is impossible, because every byte is non-zero.
		/// </summary>
		private static int GenerateSaltForPassword()
		{
			RNGCryptoServiceProvider rngCryptoServiceProvider = new RNGCryptoServiceProvider();
			byte[] array = new byte[4];
			rngCryptoServiceProvider.GetNonZeroBytes(array);
			return ((int)array[0] << 24) + ((int)array[1] << 16) + ((int)array[2] << 8) + (int)array[3];
		}

		public static string Encrypt(string passwordToEncrypt, out int salt)
		{
			return CyvonixSecurityProvider._Encrypt(passwordToEncrypt, out salt);
		}

		private static string _Encrypt(string passwordToEncrypt, out int salt)
		{
			MD5CryptoServiceProvider mD5CryptoServiceProvider = new MD5CryptoServiceProvider();
			// Encoding.ASCII turns each non-ASCII character into '?', so passwords that differ
			// only in those characters hash the same.
			byte[] bytes = Encoding.ASCII.GetBytes(passwordToEncrypt);
			salt = CyvonixSecurityProvider.GenerateSaltForPassword();
			// BitConverter uses machine byte order. On little-endian hardware, salt 0x01020304
			// becomes the bytes 04 03 02 01, which are hashed ahead of the password.
			byte[] bytes2 = BitConverter.GetBytes(salt);
			var source = new List<byte>(bytes2);
			source.AddRange(bytes);
			byte[] array = mD5CryptoServiceProvider.ComputeHash(source.ToArray());
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < array.Length; i++)
			{
				// Each of the 16 digest bytes becomes two lowercase hex digits. For example, 0x0A
				// becomes "0a", giving 32 characters in all.
				stringBuilder.AppendFormat("{0:x2}", array[i]);
			}
			return stringBuilder.ToString();
		}

		public static string Encrypt(byte[] pass, out int salt)
		{
			return CyvonixSecurityProvider._Encrypt(pass, out salt);
		}

		private static string _Encrypt(byte[] pass, out int salt)
		{
			MD5CryptoServiceProvider mD5CryptoServiceProvider = new MD5CryptoServiceProvider();
			salt = CyvonixSecurityProvider.GenerateSaltForPassword();
			byte[] bytes = BitConverter.GetBytes(salt);
			var source = new List<byte>(bytes);
			source.AddRange(pass);
			byte[] array2 = mD5CryptoServiceProvider.ComputeHash(source.ToArray());
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < array2.Length; i++)
			{
				stringBuilder.AppendFormat("{0:x2}", array2[i]);
			}
			return stringBuilder.ToString();
		}

		public static int GetSalt()
		{
			return CyvonixSecurityProvider.GenerateSaltForPassword();
		}
		public static string EncryptOld(string passwordToEncrypt, int salt)
		{
			return CyvonixSecurityProvider._EncryptOld(passwordToEncrypt, salt);
		}
		private static string _EncryptOld(string passwordToEncrypt, int salt)
		{
			MD5CryptoServiceProvider mD5CryptoServiceProvider = new MD5CryptoServiceProvider();
			byte[] bytes = Encoding.ASCII.GetBytes(passwordToEncrypt);
			byte[] bytes2 = BitConverter.GetBytes(salt);
			byte[] array = new byte[bytes.Length + bytes2.Length];
			var source = new List<byte>(bytes2);
			source.AddRange(array);
			byte[] array2 = mD5CryptoServiceProvider.ComputeHash(source.ToArray());
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < array2.Length; i++)
			{
				stringBuilder.AppendFormat("{0:x2}", array2[i]);
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Given the same salt and password, this returns exactly the string that Encrypt(string,
		/// out int) produced, so the stored salt is enough to recompute the hash.
		/// </summary>
		public static string Encrypt(string passwordToEncrypt, int salt)
		{
			return CyvonixSecurityProvider._Encrypt(passwordToEncrypt, salt);
		}
		private static string _Encrypt(string passwordToEncrypt, int salt)
		{
			MD5CryptoServiceProvider mD5CryptoServiceProvider = new MD5CryptoServiceProvider();
			byte[] bytes = Encoding.ASCII.GetBytes(passwordToEncrypt);
			byte[] bytes2 = BitConverter.GetBytes(salt);
			var source = new List<byte>(bytes2);
			source.AddRange(bytes);
			byte[] array = mD5CryptoServiceProvider.ComputeHash(source.ToArray());
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < array.Length; i++)
			{
				stringBuilder.AppendFormat("{0:x2}", array[i]);
			}
			return stringBuilder.ToString();
		}
	}
}
