/*
 * Keeps every preference as a string in one dictionary. Typed getters parse that string and fall
 * back to the default when it is missing or does not parse, and setters format it. Values loads
 * the dictionary lazily and is the only way the other methods reach it. Flush writes the whole set
 * as JSON after a one-byte mark. Read uses that mark to decide whether to decrypt, so the
 * encryption setting only affects writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace Gardavio
{
	/// <summary>
	/// Preferences kept in memory and written to one file in Application.persistentDataPath only
	/// when Flush is called. The set is loaded from that file on first use. While encryption is on,
	/// Flush writes the file encrypted; a file is read back in the form it was written.
	/// </summary>
	public static class PlayerPrefsFast
	{
		private const string fileName = "prefsfast.dat";
		/// <summary>
		/// The first byte of the file: markPlain comes before raw JSON, markEncrypted before the IV
		/// and the AES-CBC cipher text.
		/// </summary>
		private const byte markPlain = 0;
		private const byte markEncrypted = 1;
		// The file's key: it keeps the saved state from being read or edited as plain text.
		private static readonly byte[] fileKey = SHA256.HashData( Encoding.UTF8.GetBytes( "Gardavio.PlayerPrefsFast" ) );

		private static Dictionary<string, string> values;
		private static string loadedFrom;
		private static bool isEncrypting = false;

		public static void EnableEncryption( bool enable )
		{
			isEncrypting = enable;
		}

		public static int GetInt( string key, int defaultValue )
		{
			string text = Get( key );
			int result;
			// Text such as "1.5" fails int parsing and yields the default.
			return text != null && int.TryParse( text, out result ) ? result : defaultValue;
		}

		public static void SetInt( string key, int value )
		{
			Set( key, value.ToString() );
		}

		public static float GetFloat( string key, float defaultValue )
		{
			string text = Get( key );
			float result;
			return text != null && float.TryParse( text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result ) ? result : defaultValue;
		}

		public static void SetFloat( string key, float value )
		{
			// The round-trip format with the invariant culture reads back the same float on any
			// locale, always with a dot as the decimal separator.
			Set( key, value.ToString( "R", System.Globalization.CultureInfo.InvariantCulture ) );
		}

		public static bool GetBool( string key, bool defaultValue )
		{
			string text = Get( key );
			// Only "1" is true; any other stored text, such as "true", reads as false.
			return text != null ? text == "1" : defaultValue;
		}

		public static void SetBool( string key, bool value )
		{
			Set( key, value ? "1" : "0" );
		}

		public static string GetString( string key, string defaultValue )
		{
			string text = Get( key );
			return text != null ? text : defaultValue;
		}

		public static void SetString( string key, string value )
		{
			Set( key, value );
		}

		public static void DeleteAll()
		{
			// Clears memory only; the file keeps its contents until the next Flush.
			Values().Clear();
		}

		public static void Flush()
		{
			byte[] data = JsonSerializer.SerializeToUtf8Bytes( Values() );
			byte[] file;
			if( isEncrypting )
			{
				using( Aes aes = Aes.Create() )
				{
					aes.Key = fileKey;
					byte[] cipher = aes.EncryptCbc( data, aes.IV );
					// Aes.Create makes a fresh random IV, which is stored in the file so Read can
					// use it. With 100 bytes of JSON the padded cipher is 112 bytes and the file
					// is 1 + 16 + 112 = 129 bytes.
					file = new byte[ 1 + aes.IV.Length + cipher.Length ];
					file[ 0 ] = markEncrypted;
					aes.IV.CopyTo( file, 1 );
					cipher.CopyTo( file, 1 + aes.IV.Length );
				}
			}
			else
			{
				file = new byte[ 1 + data.Length ];
				file[ 0 ] = markPlain;
				data.CopyTo( file, 1 );
			}
			Directory.CreateDirectory( Application.persistentDataPath );
			File.WriteAllBytes( FilePath(), file );
		}

		private static string Get( string key )
		{
			string text;
			return Values().TryGetValue( key, out text ) ? text : null;
		}

		private static void Set( string key, string value )
		{
			Values()[ key ] = value;
		}

		// Loads the set on first use, and again when the data folder has changed.
		private static Dictionary<string, string> Values()
		{
			string path = FilePath();
			// When persistentDataPath changes, the set is reloaded from the new path and changes
			// not yet flushed are dropped.
			if( values == null || loadedFrom != path )
			{
				loadedFrom = path;
				values = File.Exists( path ) ? Read( File.ReadAllBytes( path ) ) : new Dictionary<string, string>();
			}
			return values;
		}

		private static Dictionary<string, string> Read( byte[] file )
		{
			byte[] data;
			if( file[ 0 ] == markEncrypted )
			{
				using( Aes aes = Aes.Create() )
				{
					aes.Key = fileKey;
					// BlockSize is 128 bits for AES, so this reads the 16 bytes Flush wrote after
					// the mark.
					int ivLength = aes.BlockSize / 8;
					byte[] iv = new byte[ ivLength ];
					Array.Copy( file, 1, iv, 0, ivLength );
					data = aes.DecryptCbc( new ReadOnlySpan<byte>( file, 1 + ivLength, file.Length - 1 - ivLength ), iv );
				}
			}
			else
			{
				data = new byte[ file.Length - 1 ];
				Array.Copy( file, 1, data, 0, data.Length );
			}
			return JsonSerializer.Deserialize<Dictionary<string, string>>( data );
		}

		private static string FilePath()
		{
			return Path.Combine( Application.persistentDataPath, fileName );
		}
	}
}
