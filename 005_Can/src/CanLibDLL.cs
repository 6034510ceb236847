/*
 * Declares managed entry points for exports of the native canlib32 library through platform
 * invoke, plus two structures whose field layout must match native buffers. Each routine is
 * declared twice, with a 32 and a 64 suffix bound to the same export. The two differ only where a
 * buffer size is passed: uint for 32 and ulong for 64, in canGetBusStatistics and
 * canGetChannelData. Most routines return Canlib.canStatus, which callers pass to EnsureNoError.
 * canOpenChannel instead returns the int handle that the other routines take.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

// This file defines the interface to the CANlib32.dll, and nothing else.
//
// Two versions are defined for each routine, e.g. canOpenChannel32 and canOpenChannel64.
// Both call the canOpenChannel function in the CANLIB32 dll.
// Most routines only differ in the type of their last arguments.
//
// The EntryPoint attribute specifies what unmanaged routine we are using.

[SuppressUnmanagedCodeSecurity]
static class CanLibDLL
{
	/// <summary>
	/// The limit is given in both widths so it can be passed straight to the size argument of
	/// either variant without a cast; both hold 1024.
	/// </summary>
	public const ulong MAX_STRING_SIZE64 = 1024;
	public const uint MAX_STRING_SIZE32 = 1024;
	/// <summary>
	/// The name has no extension, because the loader adds the platform suffix. Every declaration
	/// below resolves against this one library, whichever suffix it carries.
	/// </summary>
	const string NativeLibraryName = "canlib32";

	/// <summary>
	/// The class-level SuppressUnmanagedCodeSecurity removes the runtime stack walk for unmanaged
	/// code permission on each of these calls under .NET Framework.
	/// </summary>
	[DllImport(NativeLibraryName, EntryPoint = "canBusOff")]
	public static extern Canlib.canStatus canBusOff32(int hnd);

	[DllImport(NativeLibraryName, EntryPoint = "canBusOff")]
	public static extern Canlib.canStatus canBusOff64(int hnd);

	[DllImport(NativeLibraryName, EntryPoint = "canBusOn")]
	public static extern Canlib.canStatus canBusOn32(int hnd);

	[DllImport(NativeLibraryName, EntryPoint = "canBusOn")]
	public static extern Canlib.canStatus canBusOn64(int hnd);

	[DllImport(NativeLibraryName, EntryPoint = "canClose")]
	public static extern Canlib.canStatus canClose32(int hnd);

	[DllImport(NativeLibraryName, EntryPoint = "canClose")]
	public static extern Canlib.canStatus canClose64(int hnd);

	/// <summary>
	/// stat must point to unmanaged memory of at least bufsiz bytes. For example, a
	/// canBusStatistics is seven 4-byte ints, which is 28 bytes as reported by Marshal.SizeOf.
	/// </summary>
	[DllImport(NativeLibraryName, EntryPoint = "canGetBusStatistics")]
	public static extern Canlib.canStatus canGetBusStatistics32(int hnd, IntPtr stat, uint bufsiz);

	[DllImport(NativeLibraryName, EntryPoint = "canGetBusStatistics")]
	public static extern Canlib.canStatus canGetBusStatistics64(int hnd, IntPtr stat, ulong bufsiz);

    [DllImport(NativeLibraryName, EntryPoint = "canInitializeLibrary")]
    public static extern void canInitializeLibrary32();

    [DllImport(NativeLibraryName, EntryPoint = "canInitializeLibrary")]
    public static extern void canInitializeLibrary64();

    /// <summary>
    /// channelCount is written through the out parameter. The return type is void, so this call
    /// reports no status.
    /// </summary>
    [DllImport(NativeLibraryName, EntryPoint = "canEnumHardwareEx")]
    public static extern void canEnumHardwareEx32(out int channelCount);

    [DllImport(NativeLibraryName, EntryPoint = "canEnumHardwareEx")]
    public static extern void canEnumHardwareEx64(out int channelCount);

    /// <summary>
    /// item selects which datum is written into buffer, and bufsize tells the library how many
    /// bytes buffer holds, so the caller must allocate at least that much unmanaged memory.
    /// </summary>
    [DllImport(NativeLibraryName, EntryPoint = "canGetChannelData")]
	public static extern Canlib.canStatus canGetChannelData32(int channel, int item, IntPtr buffer, uint bufsize);

	[DllImport(NativeLibraryName, EntryPoint = "canGetChannelData")]
	public static extern Canlib.canStatus canGetChannelData64(int channel, int item, IntPtr buffer, ulong bufsize);

	[DllImport(NativeLibraryName, EntryPoint = "canGetNumberOfChannels")]
	public static extern Canlib.canStatus canGetNumberOfChannels32(out int channelCount);

	[DllImport(NativeLibraryName, EntryPoint = "canGetNumberOfChannels")]
	public static extern Canlib.canStatus canGetNumberOfChannels64(out int channelCount);

	[DllImport(NativeLibraryName, EntryPoint = "canGetDriverMode")]
	public static extern Canlib.canStatus canGetDriverMode32(int hnd, out int lineMode, out int resNet);

	[DllImport(NativeLibraryName, EntryPoint = "canGetDriverMode")]
	public static extern Canlib.canStatus canGetDriverMode64(int hnd, out int lineMode, out int resNet);

	/// <summary>
	/// A blittable byte array is pinned for the call, so the native text lands directly in buf.
	/// bufsiz should not exceed buf.Length, for example a 1024-byte array with MAX_STRING_SIZE32.
	/// Both variants take uint here, unlike the size arguments of canGetBusStatistics.
	/// </summary>
	[DllImport(NativeLibraryName, EntryPoint = "canGetErrorText")]
	public static extern Canlib.canStatus canGetErrorText32(Canlib.canStatus err, byte[] buf, uint bufsiz);

	[DllImport(NativeLibraryName, EntryPoint = "canGetErrorText")]
	public static extern Canlib.canStatus canGetErrorText64(Canlib.canStatus err, byte[] buf, uint bufsiz);

	[DllImport(NativeLibraryName, EntryPoint = "canGetVersion")]
	public static extern UInt16 canGetVersion32();

	[DllImport(NativeLibraryName, EntryPoint = "canGetVersion")]
	public static extern UInt16 canGetVersion64();

	[DllImport(NativeLibraryName, EntryPoint = "canGetVersionEx")]
	public static extern uint canGetVersionEx32(uint itemCode);

	[DllImport(NativeLibraryName, EntryPoint = "canGetVersionEx")]
	public static extern uint canGetVersionEx64(uint itemCode);

	/// <summary>
	/// Returns an int handle rather than a canStatus, and that value is what the hnd and hnde
	/// parameters below take.
	/// </summary>
	[DllImport(NativeLibraryName, EntryPoint = "canOpenChannel")]
	public static extern int canOpenChannel32(int channel, int flags);

	[DllImport(NativeLibraryName, EntryPoint = "canOpenChannel")]
	public static extern int canOpenChannel64(int channel, int flags);

	[DllImport(NativeLibraryName, EntryPoint = "canReadSync")]
	public static extern Canlib.canStatus canReadSync32(int hnd, uint timeout);

	[DllImport(NativeLibraryName, EntryPoint = "canReadSync")]
	public static extern Canlib.canStatus canReadSync64(int hnd, uint timeout);

	/// <summary>
	/// msg is a raw pointer, so the caller supplies an unmanaged buffer for the frame data and
	/// keeps it valid until the call returns. id, dlc, flag and time come back through out
	/// parameters, and timeout bounds the wait.
	/// </summary>
	[DllImport(NativeLibraryName, EntryPoint = "canReadWait")]
	public static extern Canlib.canStatus canReadWait32(int hnd, out int id, IntPtr msg,
		out uint dlc, out uint flag, out uint time, uint timeout);

	[DllImport(NativeLibraryName, EntryPoint = "canReadWait")]
	public static extern Canlib.canStatus canReadWait64(int hnd, out int id, IntPtr msg,
		out uint dlc, out uint flag, out uint time, uint timeout);


	/// <summary>
	/// Same shape as canReadWait but without a timeout argument.
	/// </summary>
	[DllImport(NativeLibraryName, EntryPoint = "canRead")]
	public static extern Canlib.canStatus canRead32(int hnde, out Int32 id, IntPtr msg,
								out UInt32 dlc, out UInt32 flag, out UInt32 time);

	[DllImport(NativeLibraryName, EntryPoint = "canRead")]
	public static extern Canlib.canStatus canRead64(int hnde, out Int32 id, IntPtr msg,
							out UInt32 dlc, out UInt32 flag, out UInt32 time);

	[DllImport(NativeLibraryName, EntryPoint = "canReadStatus")]
	public static extern Canlib.canStatus canReadStatus32(int hnd, out uint flags);

	[DllImport(NativeLibraryName, EntryPoint = "canReadStatus")]
	public static extern Canlib.canStatus canReadStatus64(int hnd, out uint flags);

	[DllImport(NativeLibraryName, EntryPoint = "canRequestBusStatistics")]
	public static extern Canlib.canStatus canRequestBusStatistics32(int hnd);

	[DllImport(NativeLibraryName, EntryPoint = "canRequestBusStatistics")]
	public static extern Canlib.canStatus canRequestBusStatistics64(int hnd);

	[DllImport(NativeLibraryName, EntryPoint = "canRequestChipStatus")]
	public static extern Canlib.canStatus canRequestChipStatus32(int hnd);

	[DllImport(NativeLibraryName, EntryPoint = "canRequestChipStatus")]
	public static extern Canlib.canStatus canRequestChipStatus64(int hnd);

	[DllImport(NativeLibraryName, EntryPoint = "canSetBusOutputControl")]
	public static extern Canlib.canStatus canSetBusOutputControl32(int hnd, uint drivertype);

	[DllImport(NativeLibraryName, EntryPoint = "canSetBusOutputControl")]
	public static extern Canlib.canStatus canSetBusOutputControl64(int hnd, uint drivertype);

	[DllImport(NativeLibraryName, EntryPoint = "canSetBusParams")]
	public static extern Canlib.canStatus canSetBusParams32(int hnd, int freq, uint tseg1, uint tseg2,
		uint sjw, uint noSamp, uint syncmode);

	[DllImport(NativeLibraryName, EntryPoint = "canSetBusParams")]
	public static extern Canlib.canStatus canSetBusParams64(int hnd, int freq, uint tseg1, uint tseg2,
		uint sjw, uint noSamp, uint syncmode);

	/// <summary>
	/// msg must point to unmanaged memory holding the frame data whose length dlc gives.
	/// </summary>
	[DllImport(NativeLibraryName, EntryPoint = "canWrite")]
	public static extern Canlib.canStatus canWrite32(int hnd, int id, IntPtr msg, uint dlc, uint flag);

	[DllImport(NativeLibraryName, EntryPoint = "canWrite")]
	public static extern Canlib.canStatus canWrite64(int hnd, int id, IntPtr msg, uint dlc, uint flag);

	[DllImport(NativeLibraryName, EntryPoint = "canWriteSync")]
	public static extern Canlib.canStatus canWriteSync32(int hnd, uint timeout);

	[DllImport(NativeLibraryName, EntryPoint = "canWriteSync")]
	public static extern Canlib.canStatus canWriteSync64(int hnd, uint timeout);

	[DllImport(NativeLibraryName, EntryPoint = "canUnloadLibrary")]
	public static extern Canlib.canStatus canUnloadLibrary32();

	[DllImport(NativeLibraryName, EntryPoint = "canUnloadLibrary")]
	public static extern Canlib.canStatus canUnloadLibrary64();

	/// <summary>
	/// The export name already ends in 64, so the suffixes produce kvReadTimer6432 and
	/// kvReadTimer6464; both read the timer into a long.
	/// </summary>
	[DllImport(NativeLibraryName, EntryPoint = "kvReadTimer64")]
	public static extern Canlib.canStatus kvReadTimer6432(int hnd, out long time);

	[DllImport(NativeLibraryName, EntryPoint = "kvReadTimer64")]
	public static extern Canlib.canStatus kvReadTimer6464(int hnd, out long time);


	// TYPE DEFINES

	public struct canBusStatistics
	{
		/// <summary>
		/// These are seven ints in declaration order under the default sequential layout.
		/// Reordering or retyping a field changes which part of the native statistics buffer lands
		/// in which field.
		/// </summary>
		public int stdData;
		public int stdRemote;
		public int extData;
		public int extRemote;
		public int errFrame;
		public int busLoad;
		public int overruns;
	};

	/// <summary>
	/// Two uint fields in sequential layout form one 8-byte block holding a port number and its
	/// value.
	/// </summary>
	public struct canUserIoPortData
	{
		public uint portNo;
		public uint portValue;
	}
}
