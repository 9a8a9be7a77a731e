/*
 * Connects native calls to a managed editor object. Each Editor* entry point receives a native GUI
 * pointer whose first 8 bytes hold a GCHandle, resolves it to a ManagedGUI through GetManaged, and
 * forwards the call, mostly to that object's Control. The handle goes through three steps in
 * order: AllocManaged (target null), SetManaged (attach the ManagedGUI), and FreeManaged (free and
 * zero), so GetManaged returns the editor only between the last two. Pattern data crosses as raw
 * bytes, copied in from a native basic_string and written out one byte at a time to a managed
 * Stream.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal class Module1
{
	[MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static byte* StringCharAt(std.basic_string* p0, ulong p1)
	{
		// A string whose capacity is under 16 lies in the buffer itself; a longer one behind the
		// pointer that the buffer holds.
		return (p0->Capacity < 16 ? p0->Buffer : *(byte**)p0->Buffer) + p1;
	}

	/// <summary>
	/// Size is the count of characters in use; StringCharAt reads Capacity only to choose where
	/// those characters are stored.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static ulong StringSize(std.basic_string* p0)
	{
		return p0->Size;
	}

	[MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void Read(CMachineDataInput* p0, sbyte* p1);

	[MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void Read(CMachineDataInput* p0, bool* p1);

	[MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void Read(CMachineDataInput* p0, byte* p1);

	[MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void Read(CMachineDataInput* p0, int* p1);

	/// <summary>
	/// The Stream field must hold a GCHandle whose target is a System.IO.Stream; a zero handle or a
	/// target of another type throws here instead of writing.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static void Write(CMachineDataOutput* p0, byte p1)
	{
		((System.IO.Stream)GCHandle.FromIntPtr(p0->Stream).Target).WriteByte(p1);
	}

	/// <summary>
	/// SetLastError on these imports lets callers read the Win32 error through
	/// Marshal.GetLastWin32Error. The window, class and module-name calls bind to the ANSI ("A")
	/// entry points, so their strings are sbyte* rather than char*.
	/// </summary>
	[DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "InvalidateRect", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int InvalidateRect(HWND__* p0, tagRECT* p1, int p2);

	[DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SendMessageA", SetLastError = true)]
	[MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern long SendMessage(HWND__* p0, uint p1, ulong p2, long p3);

	[DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetDlgItem", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern HWND__* GetDlgItem(HWND__* p0, int p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetParent", SetLastError = true)]
	internal unsafe static extern HWND__* GetParent(HWND__* p0);

	[SuppressUnmanagedCodeSecurity]
	[DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ReleaseDC", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal unsafe static extern int ReleaseDC(HWND__* p0, HDC__* p1);

	[DllImport("gdi32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetClipBox", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int GetClipBox(HDC__* p0, tagRECT* p1);

	[DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetDC", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern HDC__* GetDC(HWND__* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CreateWindowExA", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern HWND__* CreateWindowExA(uint p0, sbyte* p1, sbyte* p2, uint p3, int p4, int p5, int p6, int p7, HWND__* p8, HMENU__* p9, HINSTANCE__* p10, void* p11);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "RegisterClassA", SetLastError = true)]
	internal unsafe static extern ushort RegisterClassA(tagWNDCLASSA* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetModuleFileNameA", SetLastError = true)]
	internal unsafe static extern uint GetModuleFileNameA(HINSTANCE__* p0, sbyte* p1, uint p2);

	[DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ShowWindow", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int ShowWindow(HWND__* p0, int p1);

	[DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "DefWindowProcA", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern long DefWindowProcA(HWND__* p0, uint p1, ulong p2, long p3);

	[DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetWindowLongPtrA", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern long GetWindowLongPtrA(HWND__* p0, int p1);

	[DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetDpiForWindow", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint GetDpiForWindow(HWND__* p0);

	[DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetWindowLongPtrA", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern long SetWindowLongPtrA(HWND__* p0, int p1, long p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("kernel32.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "WideCharToMultiByte", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

	/// <summary>
	/// Like every Editor* wrapper below, this casts the GUI pointer to IntPtr* so that GetManaged
	/// reads the handle stored in its first 8 bytes.
	/// </summary>
	internal unsafe static void EditorRelease(GUI* p)
	{
		GetManaged((IntPtr*)p).Control.Release();
	}

	internal unsafe static void EditorSetEditorPattern(GUI* p, sbyte* name)
	{
		GetManaged((IntPtr*)p).SetEditorPattern(name);
	}

	internal unsafe static void EditorSetTargetMachine(GUI* p, CMachine* pmac)
	{
		GetManaged((IntPtr*)p).SetTargetMachine(pmac);
	}

	internal unsafe static void EditorOnThemeChanged(GUI* p)
	{
		GetManaged((IntPtr*)p).Control.ThemeChanged();
	}

	internal unsafe static void EditorSetPatternEditorData(GUI* p, std.basic_string* myData)
	{
		// The cast narrows the 64-bit size to int because the managed array length and loop index
		// are int.
		int size = (int)StringSize(myData);
		byte[] data = new byte[size];
		int i = 0;
		// The guard stops the do-while from reading one character from an empty string; for size 0
		// an empty array is passed on. For size 3, offsets 0, 1 and 2 are copied.
		if (0 < size)
		{
			ulong offset = 0UL;
			do
			{
				// Each byte goes through StringCharAt, so both short strings held in the buffer
				// and long strings behind its pointer are read correctly.
				data[i] = *StringCharAt(myData, offset);
				i++;
				offset++;
			}
			while (i < size);
		}
		GetManaged((IntPtr*)p).Control.SetPatternEditorData(data);
	}

	internal unsafe static void EditorGetPatternEditorData(GUI* p, CMachineDataOutput* po)
	{
		// The bytes go to the output in array order, one Write call each, and an empty array
		// writes nothing.
		byte[] patternEditorData = GetManaged((IntPtr*)p).Control.GetPatternEditorData();
		int i = 0;
		if (0 < patternEditorData.Length)
		{
			do
			{
				Write(po, patternEditorData[i]);
				i++;
			}
			while (i < patternEditorData.Length);
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EditorExportMidiEvents(GUI* t, CPattern* p, CMachineDataOutput* pout)
	{
		return GetManaged((IntPtr*)t).ExportMidiEvents(p, pout);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EditorCanUndo(GUI* p)
	{
		return GetManaged((IntPtr*)p).Control.CanUndo();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EditorCanRedo(GUI* p)
	{
		return GetManaged((IntPtr*)p).Control.CanRedo();
	}

	internal unsafe static void EditorInitMachine(GUI* p)
	{
		GetManaged((IntPtr*)p).Control.InitMachine();
	}

	internal unsafe static void EditorShowPatternProperties(GUI* p)
	{
		GetManaged((IntPtr*)p).Control.ShowPatternProperties();
	}

	internal unsafe static void EditorAddTrack(GUI* p)
	{
		GetManaged((IntPtr*)p).Control.AddTrack();
	}

	internal unsafe static void EditorDeleteLastTrack(GUI* p)
	{
		GetManaged((IntPtr*)p).Control.DeleteLastTrack();
	}

	internal unsafe static void EditorMidiNote(GUI* p, int channel, int value, int velocity)
	{
		GetManaged((IntPtr*)p).Control.MidiNote(channel, value, velocity);
	}

	internal unsafe static void EditorMidiControlChange(GUI* p, int ctrl, int channel, int value)
	{
		GetManaged((IntPtr*)p).Control.MidiControlChange(ctrl, channel, value);
	}

	internal unsafe static void EditorLostMidiFocus(GUI* p)
	{
		GetManaged((IntPtr*)p).Control.LostMidiFocus();
	}

	/// <summary>
	/// The 64-bit value at p is the handle that AllocManaged stored. A zero value, after
	/// FreeManaged, makes the GCHandle conversion throw, and before SetManaged the target is null,
	/// so callers that dereference the result throw NullReferenceException.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static ManagedGUI GetManaged(IntPtr* p)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)p);
		return (ManagedGUI)handle.Target;
	}

	/// <summary>
	/// Frees the handle and then zeroes the slot, so a later GetManaged or a second FreeManaged on
	/// the same slot throws instead of using a freed handle.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeManaged(IntPtr* p)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)p);
		handle.Free();
		*(long*)p = 0L;
	}

	/// <summary>
	/// Overwrites the slot with a new handle whose target is null and does not free any handle
	/// already there; SetManaged must follow before any Editor* call can reach an object.
	/// </summary>
	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static IntPtr* AllocManaged(IntPtr* p)
	{
		*(long*)p = (long)(IntPtr)GCHandle.Alloc(null);
		return p;
	}

	internal unsafe static void MaximizeEditor(HWND__* hwnd, [MarshalAs(UnmanagedType.U1)] bool maximize)
	{
		// The window that holds the dialog items is the grandparent of hwnd. If either GetParent
		// returns null, nothing is shown, hidden or resized.
		HWND__* parent = GetParent(GetParent(hwnd));
		if (parent != null)
		{
			// Dialog items 105 and 59393 are looked up by ID in that grandparent.
			HWND__* toolbar = GetDlgItem(parent, 105);
			HWND__* statusBar = GetDlgItem(parent, 59393);
			// ShowWindow with 0 hides both items when maximizing, and with 5 shows them again
			// otherwise.
			if (maximize)
			{
				ShowWindow(toolbar, 0);
				ShowWindow(statusBar, 0);
			}
			else
			{
				ShowWindow(toolbar, 5);
				ShowWindow(statusBar, 5);
			}
			// WM_SIZE (5) with zero wParam and lParam goes to the parent of item 105, so that
			// window gets a size notification after the items change visibility.
			SendMessage(GetParent(toolbar), 5, 0, 0);
		}
	}

	/// <summary>
	/// Each call adds the handler again, so calling this twice registers it twice. From then on the
	/// runtime passes assemblies it cannot locate to AssemblyResolver.ResolveEventHandler.
	/// </summary>
	internal static void SetResolveEventHandler()
	{
		AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolver.ResolveEventHandler;
	}

	/// <summary>
	/// Only replaces the target of the handle that AllocManaged created, without allocating one.
	/// The slot must therefore already hold a live handle, or the conversion throws.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static IntPtr* SetManaged(IntPtr* p, ManagedGUI value)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(long*)p);
		handle.Target = value;
		return p;
	}
}
