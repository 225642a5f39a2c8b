namespace ComponentPro.IO
{
	/// <summary>
	/// Transfer queue states
	/// </summary>
	public enum TransferQueueState {
		
		/// <summary>
		/// Transfer queue is stopped
		/// </summary>
		Stopped,
		/// <summary>
		/// Transfer queue is processing request
		/// </summary>
		Processing,
		/// <summary>
		/// Transfer queue is completed
		/// </summary>
		Completed,
		/// <summary>
		/// Transfer queue is stopping
		/// </summary>
		Stopping
	}
}
