/*
 * Exposes a token's PIN and serial-number operations to COM clients by wrapping functions exported
 * from unblockuserpin.dll. Each public method converts its PIN strings to byte arrays, checks that
 * the required PINs are not empty, makes one native call and turns the outcome into a string. On
 * success that string is "OK." plus any data, and on failure it is "ERR." plus a message. The
 * message comes either from the Russian constants below or, after a failed native call, from the
 * library's error buffer read by GetErrorText. No state is kept between calls, and the reader name
 * goes straight to every native function.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace SPComComponent
{
	/// <summary>
	/// This is the main class, which defines our com object, 
	/// and consists of all the implementation of the methods we defined in the 
	/// interface, i.e SPTokenFunc which implements interface ISPTokenFunc
	/// </summary>
	/// 
	[ComSourceInterfaces(typeof(ISPTokenEvents))]
	[Guid("BD7B3D77-6D19-4ED9-BA8C-0D94D440DCBE")]
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	public class SPTokenFunc : IObjectSafetyImpl, ISPTokenFunc
	{

		/// <summary>
		/// Native calls return 0 for success, and any other value sends the method to GetErrorText.
		/// </summary>
		const int UUP_OK = 0;
		const int UUP_ERR = 255;
		/// <summary>
		/// Highest value accepted from the two count functions; anything above it is treated as a
		/// failure.
		/// </summary>
		const int UUP_MAXCOUNT = 15;
		/// <summary>
		/// Returned before any native call when a required PIN is empty; they share the "ERR."
		/// prefix of native error messages, so callers parse one format.
		/// </summary>
		const string ERR_EMPTY_ADMIN =	"ERR.Пароль Администратора не указан.";
		const string ERR_EMPTY_NEWADMIN =	"ERR.Новый пароль Администратора не указан.";
		const string ERR_EMPTY_USER =		"ERR.Пароль Пользователя не указан.";
		const string ERR_EMPTY_NEWUSER =	"ERR.Новый пароль Пользователя не указан.";
		const string ERR_EMPTY_CONFIG =		"ERR.Пароль конфигурирования не указан.";
	
		#region unblockuserpin.dll functions

		[DllImport("unblockuserpin.dll", CharSet = CharSet.Ansi)]
		static extern int UUPGetTokenSN(string _reader, byte[] sn);

		[DllImport("unblockuserpin.dll", CharSet = CharSet.Ansi)]
		static extern int UUPChangeUserPIN(string _reader, byte[] _admin, int _admin_size, byte[] _new, int _new_size);

		[DllImport("unblockuserpin.dll", CharSet = CharSet.Ansi)]
		static extern int UUPUnblockUserPIN(string _reader, byte[] _admin, int _admin_size);

		[DllImport("unblockuserpin.dll", CharSet = CharSet.Ansi)]
		static extern int UUPChangeAdminPIN(string _reader, byte[] _admin, int _admin_size, byte[] _new, int _new_size);

		[DllImport("unblockuserpin.dll", CharSet = CharSet.Ansi)]
		static extern int UUPGetUserCount(string _reader);

		[DllImport("unblockuserpin.dll", CharSet = CharSet.Ansi)]
		static extern int UUPGetAdminCount(string _reader);

		[DllImport("unblockuserpin.dll", CharSet = CharSet.Ansi)]
		static extern int UUPFormatToken(string _reader, byte[] _admin, int _admin_size, byte[] _new_admin, int _new_admin_size, byte[] _new_user, int _new_user_size);

		[DllImport("unblockuserpin.dll", CharSet = CharSet.Ansi)]
		static extern int UUPEnableFreeFormat(string _reader, byte[] _configpin, int _configpin_size);

		[DllImport("unblockuserpin.dll", CharSet = CharSet.Ansi)]
		static extern void UUPGetErrorBuffer(byte[] _buf, ref int _buf_size);

		#endregion

		/// <summary>
		/// Reads the native library's error buffer. The size goes in as the 1024-byte capacity, and
		/// the value that comes back is used as the number of bytes to decode with Windows code
		/// page 1251 (Cyrillic).
		/// </summary>
		string GetErrorText()
		{
			byte[] errBuf;
			int errBufLength = 1024;

			errBuf = new byte[errBufLength];
			UUPGetErrorBuffer(errBuf, ref errBufLength);
			return "ERR." + System.Text.Encoding.GetEncoding(1251).GetString(errBuf, 0, errBufLength);
		}

		#region ISPTokenFunc Implementation

		public string GetTokenSN(string reader_name)
		{
			int ret = 0;
			string result = "";
			// Eight bytes are read back as the serial, and each is formatted as two uppercase hex
			// digits: bytes 01 AB ... give "OK.01AB..." with 16 digits in all.
			byte[] sn = new byte[8];

			ret = UUPGetTokenSN(reader_name, sn);

			if (ret != UUP_OK)
			{
				result = GetErrorText();
			}
			else
			{
				result = "OK.";
				for (int i = 0; i < sn.Length; i++) result += String.Format("{0:X2}", sn[i]);
			}

			return result;
		}

		public string ChangeUserPin(string reader_name, string admin_pin, string new_user_pin)
		{
			int ret = 0;
			string result = "";
			// PINs are re-encoded from UTF-16 to ASCII bytes, and the length passed with each
			// array is the string's character count.
			byte[] admin = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, System.Text.Encoding.ASCII, System.Text.Encoding.Unicode.GetBytes(admin_pin));
			byte[] newuser = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, System.Text.Encoding.ASCII, System.Text.Encoding.Unicode.GetBytes(new_user_pin));

			// These checks come after the conversion, so the encoding runs even when an empty PIN
			// is then rejected.
			if (admin_pin.Length == 0) return ERR_EMPTY_ADMIN;
			if (new_user_pin.Length == 0) return ERR_EMPTY_NEWUSER;

			ret = UUPChangeUserPIN(reader_name, admin, admin_pin.Length, newuser, new_user_pin.Length);

			if (ret != UUP_OK)
			{
				result = GetErrorText();
			}
			else
			{
				result = "OK.";
			}

			return result;
		}

		public string UnblockUserPin(string reader_name, string admin_pin)
		{
			int ret = 0;
			string result = "";
			byte[] admin = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, System.Text.Encoding.ASCII, System.Text.Encoding.Unicode.GetBytes(admin_pin));

			if (admin_pin.Length == 0) return ERR_EMPTY_ADMIN;

			ret = UUPUnblockUserPIN(reader_name, admin, admin_pin.Length);
			
			if (ret != UUP_OK)
			{
				result = GetErrorText();
			}
			else
			{
				result = "OK.";
			}

			return result;
		}

		public string ChangeAdminPin(string reader_name, string admin_pin, string new_admin_pin)
		{
			int ret = 0;
			string result = "";

			// Here the checks run before any encoding is done.
			if (admin_pin.Length == 0) return ERR_EMPTY_ADMIN;
			if (new_admin_pin.Length == 0) return ERR_EMPTY_NEWADMIN;

			byte[] admin = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, System.Text.Encoding.ASCII, System.Text.Encoding.Unicode.GetBytes(admin_pin));
			byte[] newadmin = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, System.Text.Encoding.ASCII, System.Text.Encoding.Unicode.GetBytes(new_admin_pin));

			ret = UUPChangeAdminPIN(reader_name, admin, admin_pin.Length, newadmin, new_admin_pin.Length);

			if (ret != UUP_OK)
			{
				result = GetErrorText();
			}
			else
			{
				result = "OK.";
			}

			return result;
		}

		public string GetUserPinCount(string reader_name)
		{
			int ret = 0;
			string result = "";

			ret = UUPGetUserCount(reader_name);

			// Values up to 15 are returned as the count, for example "OK.10". A value such as
			// UUP_ERR (255) exceeds the maximum and is reported through GetErrorText.
			if (ret > UUP_MAXCOUNT)
			{
				result = GetErrorText();
			}
			else
			{
				result = "OK." + ret.ToString();
			}

			return result;
		}

		public string GetAdminPinCount(string reader_name)
		{
			int ret = 0;
			string result = "";

			ret = UUPGetAdminCount(reader_name);

			if (ret > UUP_MAXCOUNT)
			{
				result = GetErrorText();
			}
			else
			{
				result = "OK." + ret.ToString();
			}

			return result;
		}

		public string FormatToken(string reader_name, string admin_pin, string new_admin_pin, string new_user_pin)
		{
			int ret = 0;
			string result = "";

			// Only the two new PINs are required. An empty current admin PIN is still passed to
			// the native call, with length 0.
			if (new_admin_pin.Length == 0)	return ERR_EMPTY_NEWADMIN;
			if (new_user_pin.Length == 0)	return ERR_EMPTY_NEWUSER;

			byte[] admin = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, System.Text.Encoding.ASCII, System.Text.Encoding.Unicode.GetBytes(admin_pin));
			byte[] newadmin = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, System.Text.Encoding.ASCII, System.Text.Encoding.Unicode.GetBytes(new_admin_pin));
			byte[] newuser = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, System.Text.Encoding.ASCII, System.Text.Encoding.Unicode.GetBytes(new_user_pin));

			ret = UUPFormatToken(reader_name, admin, admin_pin.Length, newadmin, new_admin_pin.Length, newuser, new_user_pin.Length);

			if (ret != UUP_OK)
			{
				result = GetErrorText();
			}
			else
			{
				result = "OK.";
			}

			return result;
		}
		
		public string EnableFreeFormat(string reader_name, string config_pin)
		{
			int ret = 0;
			string result = "";

			byte[] configpin = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, System.Text.Encoding.ASCII, System.Text.Encoding.Unicode.GetBytes(config_pin));

			if (config_pin.Length == 0) return ERR_EMPTY_CONFIG;

			ret = UUPEnableFreeFormat(reader_name, configpin, config_pin.Length);

			if (ret != UUP_OK)
			{
				result = GetErrorText();
			}
			else
			{
				result = "OK.";
			}

			return result;
		}

		#endregion

		/// <summary>
		/// Only shows a message box; the class holds no native handle, so nothing is released here.
		/// </summary>
		public void Dispose()
		{
			System.Windows.Forms.MessageBox.Show("MyComComponent is now disposed");
		}
	}
}
