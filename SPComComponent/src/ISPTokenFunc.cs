using System;
using System.Runtime.InteropServices;

namespace SPComComponent
{
	/// <summary>
	/// This is where we define all the methods and properties the 
	/// component supports to outside world can communicate with it.
	/// </summary>
	[Guid("88CEBC0C-1E18-4EA0-BC9B-9430DA92A8A2")]
	[ComVisible(true)]
	
		public interface ISPTokenFunc
		{
			/// <summary>
			/// Ids run consecutively: 1 + 268435457 = 268435458 for this member, up to 268435466
			/// for Dispose. New members keep the same offset and take the next number, so existing
			/// ids never shift.
			/// </summary>
			[DispId(1 + 268435457)] //+ 268435457 fixes _fastcall problem
			string GetTokenSN(string reader_name);
			[DispId(2 + 268435457)] //+ 268435457 fixes _fastcall problem
			string ChangeUserPin(string reader_name, string admin_pin, string new_user_pin);
			[DispId(3 + 268435457)] //+ 268435457 fixes _fastcall problem
			string UnblockUserPin(string reader_name, string admin_pin);
			[DispId(4 + 268435457)] //+ 268435457 fixes _fastcall problem
			string ChangeAdminPin(string reader_name, string admin_pin, string new_admin_pin);
			[DispId(5 + 268435457)] //+ 268435457 fixes _fastcall problem
			string GetUserPinCount(string reader_name);
			[DispId(6 + 268435457)] //+ 268435457 fixes _fastcall problem
			string GetAdminPinCount(string reader_name);
			[DispId(7 + 268435457)] //+ 268435457 fixes _fastcall problem
			string FormatToken(string reader_name, string admin_pin, string new_admin_pin, string new_user_pin);
			[DispId(8 + 268435457)] //+ 268435457 fixes _fastcall problem
			string EnableFreeFormat(string reader_name, string config_pin);
			/// <summary>
			/// Exposed through COM only. SPTokenFunc does not implement IDisposable, so clients
			/// call this explicitly.
			/// </summary>
			[DispId(9 + 268435457)] //+ 268435457 fixes _fastcall problem
			void Dispose();
	}
}
