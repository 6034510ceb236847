/*
 * Exception carrying the numeric canStatus of a failed CANlib call.
 */
using System;

namespace EvveTra.Can.Kvaser
{
	public class KvaserException : Exception
	{
		public int Status { get; }

		public KvaserException(string message, int status)
			: base(message)
		{
			Status = status;
		}
	}
}
