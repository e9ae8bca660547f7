using System;
using System.Runtime.InteropServices;

namespace SPComComponent
{
	/// <summary>
	/// This interface is used to register for events 
	/// that our component fires so that two way communication 
	/// can occur.
	/// </summary>
	[Guid("1273B741-CE68-4903-8CE8-74BF1C29A704")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface ISPTokenEvents
	{
		/// <summary>
		/// Script event handlers bind by this id, so it must stay fixed once clients use it.
		/// </summary>
		[DispId(1)]
		void TokenErrorEvent(String args);
	}
}
