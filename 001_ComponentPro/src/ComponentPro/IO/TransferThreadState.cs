using System;

namespace ComponentPro.IO
{
	/// <summary>
	/// Transfer thread states
	/// </summary>
	[Flags]
	public enum TransferThreadState {
		
		/// <summary>
		/// Thread has stopped
		/// </summary>
		Stopped = 0x01,
		/// <summary>
		/// Thread is processing
		/// </summary>
		Processing = 0x02,
		/// <summary>
		/// Thread is idling
		/// </summary>
		Idle = 0x04,
		/// <summary>
		/// Thread is pausing
		/// </summary>
		Pausing = 0x08,
		/// <summary>
		/// Thread has paused
		/// </summary>
		Paused = 0x10,
		/// <summary>
		/// Thread is stopping
		/// </summary>
		Stopping = 0x20
		
	}
}
