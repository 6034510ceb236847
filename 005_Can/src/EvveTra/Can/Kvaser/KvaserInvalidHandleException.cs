/*
 * Exception for handle, initialization and hardware failures, keeping the handle and status. It
 * derives from Exception, so catching KvaserException does not catch it.
 */
using System;

namespace EvveTra.Can.Kvaser
{
	public class KvaserInvalidHandleException : Exception
	{
		public int Handle { get; }

		public int Status { get; }

		public KvaserInvalidHandleException(int handle, string message, int status)
			: base(message)
		{
			Handle = handle;
			Status = status;
		}
	}
}
