// Stand-ins for the native types that the host hands in: plain structs, opaque where nothing reads a field.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace std
{
	// The x64 std::string of the Windows C++ library: a 16-byte buffer that holds the characters while
	// the capacity is under 16, else a pointer to them; then the size and the capacity.
	internal unsafe struct basic_string
	{
		internal fixed byte Buffer[16];
		internal ulong Size;
		internal ulong Capacity;

		internal basic_string(byte[] bytes)
		{
			Size = (ulong)bytes.Length;
			Capacity = Math.Max(Size, 15UL);
			fixed (byte* b = Buffer)
			{
				byte* chars = Capacity < 16 ? b : (byte*)(*(IntPtr*)b = Marshal.AllocHGlobal(bytes.Length));
				Marshal.Copy(bytes, 0, (IntPtr)chars, bytes.Length);
			}
		}
	}
}

internal struct GUI
{
	// Holds the GCHandle of the ManagedGUI.
	internal IntPtr Managed;
}

internal struct CMachine
{
}

internal unsafe struct CPattern
{
	internal sbyte* Name;

	internal CPattern(string name)
	{
		Name = (sbyte*)Marshal.StringToHGlobalAnsi(name);
	}
}

internal struct CMachineDataInput
{
}

internal struct CMachineDataOutput
{
	// A handle to the stream that the host writes into.
	internal IntPtr Stream;

	internal CMachineDataOutput(Stream stream)
	{
		Stream = GCHandle.ToIntPtr(GCHandle.Alloc(stream));
	}
}

internal struct HWND__
{
}

internal struct HDC__
{
}

internal struct HMENU__
{
}

internal struct HINSTANCE__
{
}

internal struct tagRECT
{
}

internal struct tagWNDCLASSA
{
}
