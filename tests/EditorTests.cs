using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Xunit;

/// <summary>
/// Each test calls Module1's entry points as the host does, on a GUI object tied to a new ManagedGUI.
/// </summary>
public unsafe class EditorTests
{
	/// <summary>
	/// The GUI lives in unmanaged memory so that its address stays fixed; a field of this class
	/// could not be addressed without pinning.
	/// </summary>
	private GUI* gui = (GUI*)Marshal.AllocHGlobal(sizeof(GUI));
	private ManagedGUI managed = new ManagedGUI();
	private MemoryStream written = new MemoryStream();
	/// <summary>
	/// The output is placed in unmanaged memory for the same reason, and the constructor points it
	/// at the written stream.
	/// </summary>
	private CMachineDataOutput* output = (CMachineDataOutput*)Marshal.AllocHGlobal(sizeof(CMachineDataOutput));
	/// <summary>
	/// This is a field, so taking its address needs the fixed block that the export test uses.
	/// </summary>
	private CPattern pattern = new CPattern("P1");

	public EditorTests()
	{
		Module1.SetManaged(Module1.AllocManaged((IntPtr*)gui), managed);
		*output = new CMachineDataOutput(written);
	}

	private static byte[] Bytes(int length)
	{
		// Bytes(3) gives 01-02-03, so the expected data is never all zeros.
		return Enumerable.Range(1, length).Select(i => (byte)i).ToArray();
	}

	private void Told(string call)
	{
		// Only the latest call is compared, so earlier calls made by the test do not matter.
		Assert.Equal(call, managed.Control.Calls.Last());
	}

	[Fact]
	public void GetManagedGivesTheObjectSetAndFreeZeroesTheSlot()
	{
		Assert.Same(managed, Module1.GetManaged((IntPtr*)gui));
		Module1.FreeManaged((IntPtr*)gui);
		// Freeing the managed object leaves zero in the GUI's slot.
		Assert.Equal(IntPtr.Zero, gui->Managed);
	}

	// Empty, inline, and the shortest string that lies on the heap.
	[Theory]
	[InlineData(0)]
	[InlineData(5)]
	[InlineData(16)]
	public void SavedDataLoadsWhole(int length)
	{
		// Lengths 0 and 5 stay in the inline buffer (capacity 15), while 16 raises the capacity to
		// 16 and uses a heap block.
		std.basic_string data = new std.basic_string(Bytes(length));
		Module1.EditorSetPatternEditorData(gui, &data);
		Assert.Equal(Bytes(length), managed.Control.GetPatternEditorData());
	}

	[Theory]
	[InlineData(0)]
	[InlineData(3)]
	public void DataSavesEachByteInOrder(int length)
	{
		// The data is set on the control directly, so this test covers only the save path.
		managed.Control.SetPatternEditorData(Bytes(length));
		Module1.EditorGetPatternEditorData(gui, output);
		Assert.Equal(Bytes(length), written.ToArray());
	}

	[Fact]
	public void PatternOpens()
	{
		Module1.EditorSetEditorPattern(gui, pattern.Name);
		Assert.Equal("P1", managed.Control.Pattern);
	}

	[Fact]
	public void TargetMachineIsKeptAndTold()
	{
		CMachine machine;
		Module1.EditorSetTargetMachine(gui, &machine);
		Assert.True(managed.Machine == &machine);
		Told("SetTargetMachine " + (IntPtr)(&machine));
	}

	[Fact]
	public void NotesPlayedIntoAPatternExportAndNoneExportNothing()
	{
		CPattern other = new CPattern("P2");
		Module1.EditorSetEditorPattern(gui, pattern.Name);
		// Channel 1 yields the status byte 0x90 | 1 = 0x91, followed by note 60 and velocity 100.
		Module1.EditorMidiNote(gui, 1, 60, 100);
		fixed (CPattern* p = &pattern)
		{
			// Nothing was played into P2, so its export returns false and leaves the stream empty.
			Assert.False(Module1.EditorExportMidiEvents(gui, &other, output));
			Assert.Empty(written.ToArray());
			Assert.True(Module1.EditorExportMidiEvents(gui, p, output));
		}
		Assert.Equal(new byte[] { 0x91, 60, 100 }, written.ToArray());
	}

	[Fact]
	public void UndoAndRedoFollowTheEdits()
	{
		Assert.False(Module1.EditorCanUndo(gui));
		Module1.EditorAddTrack(gui);
		Assert.True(Module1.EditorCanUndo(gui));
		Assert.False(Module1.EditorCanRedo(gui));
	}

	[Fact]
	public void InitMachineIsTold()
	{
		Module1.EditorInitMachine(gui);
		Told("InitMachine");
	}

	[Fact]
	public void PatternPropertiesAreShownForTheOpenPattern()
	{
		Module1.EditorSetEditorPattern(gui, pattern.Name);
		Module1.EditorShowPatternProperties(gui);
		Told("ShowPatternProperties P1");
	}

	[Fact]
	public void TrackCountFollows()
	{
		Module1.EditorAddTrack(gui);
		Module1.EditorAddTrack(gui);
		Module1.EditorDeleteLastTrack(gui);
		// The count goes 0 + 1 + 1 − 1 = 1.
		Assert.Equal(1, managed.Control.Tracks);
	}

	[Fact]
	public void MidiInputReachesTheControlWithItsValues()
	{
		Module1.EditorMidiNote(gui, 1, 60, 100);
		Module1.EditorMidiControlChange(gui, 7, 1, 90);
		Module1.EditorLostMidiFocus(gui);
		// The whole log is compared, which also shows that these calls logged nothing else.
		Assert.Equal(new[] { "MidiNote 1 60 100", "MidiControlChange 7 1 90", "LostMidiFocus" }, managed.Control.Calls);
	}

	[Fact]
	public void ThemeChangeIsTold()
	{
		Module1.EditorOnThemeChanged(gui);
		Told("ThemeChanged");
	}

	[Fact]
	public void ReleaseReleasesTheControl()
	{
		Module1.EditorRelease(gui);
		Told("Release");
	}

	private static HWND__* Window(HWND__* parent, int id, uint style)
	{
		return Module1.CreateWindowExA(0, null, null, style, 0, 0, 0, 0, parent, (HMENU__*)id, null, null);
	}

	private static bool Visible(HWND__* window)
	{
		// This reads the style at index -16 and tests the bit the panels were created with.
		return (Module1.GetWindowLongPtrA(window, -16) & 0x10000000) != 0;
	}

	[Fact]
	public void MaximizeHidesThePanelsAndRestoreShowsThem()
	{
		HWND__* frame = Window(null, 0, 0);
		HWND__* toolbar = Window(frame, 105, 0x10000000);
		HWND__* statusBar = Window(frame, 59393, 0x10000000);
		// The editor sits two levels below the frame, under a view window.
		HWND__* editor = Window(Window(frame, 0, 0), 0, 0);
		Module1.MaximizeEditor(editor, true);
		Assert.False(Visible(toolbar) || Visible(statusBar));
		// The stand-in keeps the last message that a window got, after its parent, id and style.
		Assert.Equal(5L, ((long*)frame)[3]);
		Module1.MaximizeEditor(editor, false);
		Assert.True(Visible(toolbar) && Visible(statusBar));
	}

	[Fact]
	public void EditorWithNoGrandparentChangesNothing()
	{
		HWND__* frame = Window(null, 0, 0);
		HWND__* toolbar = Window(frame, 105, 0x10000000);
		// The editor's parent here is the frame, which has no parent itself.
		Module1.MaximizeEditor(Window(frame, 0, 0), true);
		Assert.True(Visible(toolbar));
	}

	[Fact]
	public void ResolverLoadsAnAssemblyBesideTheEditorAndNullForAMissingOne()
	{
		Module1.SetResolveEventHandler();
		// Mono keeps the event's handlers in a private field of the same name.
		Delegate handlers = (Delegate)typeof(AppDomain).GetField("AssemblyResolve", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain);
		ResolveEventHandler resolve = (ResolveEventHandler)handlers.GetInvocationList().Single(h => h.Method.DeclaringType == typeof(AssemblyResolver));
		// Only the simple name is used, so the version is ignored and xunit.assert.dll is found
		// beside the test assembly.
		Assert.Equal("xunit.assert", resolve(null, new ResolveEventArgs("xunit.assert, Version=1.0.0.0")).GetName().Name);
		Assert.Null(resolve(null, new ResolveEventArgs("Missing")));
	}
}
