/*
 * Calls SPTokenFunc directly and checks its replies, which are "OK." plus a value or "ERR." plus a
 * message. With the token file absent, the tests expect serial 0123456789ABCDEF, admin PIN
 * 87654321 and 10 admin tries. Tests that need other state write the file themselves through
 * SetUserPinTries.
 */
using System;
using System.IO;
using System.Windows.Forms;
using SPComComponent;
using Xunit;

// SPTokenFunc over the stand-in token of stubs/unblockuserpin, each test from a fresh token file.
public class SPTokenFuncTests
{
	const string Reader = "Reader 0";
	const string Admin = "87654321";
	const string WrongAdmin = "Неверный пароль Администратора.";
	/// <summary>
	/// GetTempFileName creates the file, and the constructor deletes it, so only the path is kept.
	/// </summary>
	readonly string tokenFile = Path.GetTempFileName();
	readonly SPTokenFunc token = new SPTokenFunc();

	public SPTokenFuncTests()
	{
		File.Delete(tokenFile);
		// The variable is process-wide and is set before any token call, so SPTokenFunc reads this
		// instance's file.
		Environment.SetEnvironmentVariable("UUP_TOKEN", tokenFile);
	}

	void SetUserPinTries(int tries)
	{
		// The fields are space-separated: serial, user PIN, admin PIN, configuration password,
		// user tries, admin tries, and a last field.
		File.WriteAllText(tokenFile, "0123456789ABCDEF 12345678 " + Admin + " 00000000 " + tries + " 10 0");
	}

	[Fact]
	public void GetTokenSN()
	{
		Assert.Equal("OK.0123456789ABCDEF", token.GetTokenSN(Reader));
	}

	[Fact]
	public void ChangeUserPinStandsInTheToken()
	{
		Assert.Equal("OK.", token.ChangeUserPin(Reader, Admin, "1111"));
		// Field 1 of the file is the user PIN.
		Assert.Equal("1111", File.ReadAllText(tokenFile).Split(' ')[1]);
	}

	[Fact]
	public void UnblockUserPinRestoresItsTries()
	{
		SetUserPinTries(0);
		Assert.Equal("OK.", token.UnblockUserPin(Reader, Admin));
		// Unblocking raises the user tries from 0 back to 10.
		Assert.Equal("OK.10", token.GetUserPinCount(Reader));
	}

	[Fact]
	public void ChangeAdminPinTakesEffect()
	{
		Assert.Equal("OK.", token.ChangeAdminPin(Reader, Admin, "2222"));
		// Once the admin PIN has changed, the old one is refused.
		Assert.Equal("ERR." + WrongAdmin, token.UnblockUserPin(Reader, Admin));
		Assert.Equal("OK.", token.UnblockUserPin(Reader, "2222"));
	}

	[Fact]
	public void GetUserPinCount()
	{
		SetUserPinTries(2);
		Assert.Equal("OK.2", token.GetUserPinCount(Reader));
	}

	[Fact]
	public void WrongAdminPinFailsAndLowersGetAdminPinCount()
	{
		Assert.Equal("OK.10", token.GetAdminPinCount(Reader));
		Assert.Equal("ERR." + WrongAdmin, token.ChangeAdminPin(Reader, "0000", "2222"));
		// One wrong admin PIN lowers the admin tries from 10 to 9.
		Assert.Equal("OK.9", token.GetAdminPinCount(Reader));
	}

	[Fact]
	public void FormatTokenSetsBothPins()
	{
		Assert.Equal("OK.", token.FormatToken(Reader, Admin, "3333", "4444"));
		// The argument order is admin, new admin, new user, while the file stores the user PIN
		// before the admin PIN.
		Assert.StartsWith("0123456789ABCDEF 4444 3333 ", File.ReadAllText(tokenFile));
	}

	[Fact]
	public void FormatTokenWithoutAdminPinNeedsEnableFreeFormat()
	{
		Assert.Equal("ERR." + WrongAdmin, token.FormatToken(Reader, "", "3333", "4444"));
		Assert.Equal("ERR.Неверный пароль конфигурирования.", token.EnableFreeFormat(Reader, "1"));
		// "00000000" is the initial configuration password, the same fourth field that
		// SetUserPinTries writes.
		Assert.Equal("OK.", token.EnableFreeFormat(Reader, "00000000"));
		Assert.Equal("OK.", token.FormatToken(Reader, "", "3333", "4444"));
	}

	[Fact]
	public void EmptyReaderMakesACountAnError()
	{
		Assert.Equal("ERR.Считыватель не найден.", token.GetUserPinCount(""));
	}

	[Fact]
	public void EmptyPinsAreRefusedWithoutADeviceCall()
	{
		Assert.Equal("ERR.Пароль Администратора не указан.", token.ChangeUserPin(Reader, "", "1"));
		Assert.Equal("ERR.Новый пароль Пользователя не указан.", token.ChangeUserPin(Reader, "0", ""));
		Assert.Equal("ERR.Пароль Администратора не указан.", token.UnblockUserPin(Reader, ""));
		Assert.Equal("ERR.Новый пароль Администратора не указан.", token.ChangeAdminPin(Reader, "0", ""));
		Assert.Equal("ERR.Новый пароль Администратора не указан.", token.FormatToken(Reader, "0", "", "1"));
		Assert.Equal("ERR.Новый пароль Пользователя не указан.", token.FormatToken(Reader, "0", "1", ""));
		Assert.Equal("ERR.Пароль конфигурирования не указан.", token.EnableFreeFormat(Reader, ""));
		// The admin tries are still 10, which shows that none of the refusals above reached a PIN
		// check.
		Assert.Equal("OK.10", token.GetAdminPinCount(Reader));
	}

	[Fact]
	public void DisposeShowsTheMessageBox()
	{
		string text = null;
		// A WinForms timer ticks on the message loop that the modal box pumps. Without this
		// handler closing the box, Dispose would never return.
		var timer = new Timer { Interval = 200 };
		timer.Tick += (sender, e) =>
		{
			if (Application.OpenForms.Count == 0) return;
			Form box = Application.OpenForms[0];
			// Mono's message box keeps its text in this field.
			text = (string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box);
			timer.Stop();
			box.Close();
		};
		timer.Start();
		token.Dispose();
		Assert.Equal("MyComComponent is now disposed", text);
	}

	[Fact]
	public void ObjectSafetyAllowsUntrustedCallersAndData()
	{
		Guid iid = typeof(ISPTokenFunc).GUID;
		int supported, enabled;
		Assert.Equal(0, token.GetInterfaceSafetyOptions(ref iid, out supported, out enabled));
		// 3 combines the IObjectSafety bits for untrusted caller (1) and untrusted data (2). The
		// return value 0 is S_OK.
		Assert.Equal(3, supported);
		Assert.Equal(3, enabled);
		Assert.Equal(0, token.SetInterfaceSafetyOptions(ref iid, 3, 3));
	}
}
