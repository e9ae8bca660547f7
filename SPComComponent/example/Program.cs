using System;
using System.Linq;
using System.Reflection;
using SPComComponent;

namespace PageScript
{
	/// <summary>
	/// Plays a page script's part, and no more: creates SPTokenFunc and calls the ISPTokenFunc
	/// method named by the first argument, late-bound by name as a script calls it through COM,
	/// with the other arguments as its strings, e.g. PageScript.exe GetTokenSN "Reader 0".
	/// </summary>
	public class Program
	{
		public static void Main(string[] args)
		{
			object result = typeof(ISPTokenFunc).InvokeMember(args[0], BindingFlags.InvokeMethod, null,
				new SPTokenFunc(), args.Skip(1).ToArray<object>());
			if (result != null) Console.WriteLine(result);
		}
	}
}
