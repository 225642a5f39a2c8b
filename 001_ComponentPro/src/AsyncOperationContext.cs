/*
 * Pairs an asynchronous operation with an invoker delegate and exposes the caller-supplied state
 * of that operation.
 */
using System.ComponentModel;

internal sealed class AsyncOperationContext
{
	public AsyncMethodInvoker Handler;
	public AsyncOperation Operation;
	public object UserState
	{
		get
		{
			// Yields null when no operation is attached, for example after a null constructor
			// argument.
			if (Operation != null)
			{
				return Operation.UserSuppliedState;
			}
			return null;
		}
	}
	public AsyncOperationContext( AsyncOperation asyncOp )
	{
		Operation = asyncOp;
	}
}
