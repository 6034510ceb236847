/*
 * Turns a canStatus into either a normal return or an exception. TX buffer overflow throws
 * BufferOverflowException, and canOK or higher returns. Invalid handle, uninitialized library and
 * hardware errors throw KvaserInvalidHandleException, and any other status throws KvaserException
 * with the library's error text.
 */
namespace EvveTra.Can.Kvaser
{
	public static class KvaserExtensions
	{
		public static void EnsureNoError(this Canlib.canStatus status, int canHandle)
		{
			if (status == Canlib.canStatus.canERR_TXBUFOFL)
			{
				throw new BufferOverflowException("Can status indicates tx buffer overflow");
			}

			// Relies on the enum's numeric order, so every value at or above canOK counts as
			// success.
			if (status >= Canlib.canStatus.canOK)
			{
				return;
			}

			if (status == Canlib.canStatus.canERR_INVHANDLE
				|| status == Canlib.canStatus.canERR_NOTINITIALIZED
				|| status == Canlib.canStatus.canERR_HARDWARE)
			{
				throw new KvaserInvalidHandleException(
					canHandle,
					$"Can status indicates invalid handle. HandleId: {canHandle}, Status: {status}",
					(int)status);
			}

			Canlib.canGetErrorText(status, out var s);

			throw new KvaserException($"Can status indicates error. status: {status}, message:{s}. HandleId: {canHandle}", (int)status);
		}
	}
}
