/*
 * Drives every editor entry point once, in host order, and prints what comes back. A stack GUI is
 * tied to a new ManagedGUI; the file in args[1] is loaded as saved data, the pattern named in
 * args[0] is opened, and the remaining arguments are played into it as notes. After track edits,
 * the undo query, the MIDI export and the save, the control's call log is printed. Last, a window
 * tree is built and panel visibility is reported after maximize and restore.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// Does the host's part: ties a ManagedGUI to a GUI object and calls each entry point.
/// Arguments: a pattern name, a file of saved editor data, and MIDI note numbers.
/// </summary>
internal class Program
{
	private unsafe static void Main(string[] args)
	{
		// This registers the handler in AssemblyResolver before any call that could need the
		// editor's dependencies.
		Module1.SetResolveEventHandler();
		GUI gui;
		GUI* p = &gui;
		ManagedGUI managed = new ManagedGUI();
		Module1.SetManaged(Module1.AllocManaged((IntPtr*)p), managed);
		// Files of 16 bytes or more get a capacity of 16 or more, so the constructor copies them
		// to a separate heap block instead of the inline buffer.
		std.basic_string data = new std.basic_string(File.ReadAllBytes(args[1]));
		Module1.EditorSetPatternEditorData(p, &data);
		Module1.EditorInitMachine(p);
		CMachine machine;
		Module1.EditorSetTargetMachine(p, &machine);
		IntPtr name = Marshal.StringToHGlobalAnsi(args[0]);
		Module1.EditorSetEditorPattern(p, (sbyte*)name);
		// Each argument becomes a note-on on channel 0 at velocity 100; for example, 60 is
		// recorded as 90-3C-64.
		for (int i = 2; i < args.Length; i++)
		{
			Module1.EditorMidiNote(p, 0, int.Parse(args[i]), 100);
		}
		Module1.EditorMidiControlChange(p, 7, 0, 90);
		Module1.EditorLostMidiFocus(p);
		Module1.EditorAddTrack(p);
		Module1.EditorAddTrack(p);
		Module1.EditorDeleteLastTrack(p);
		Module1.EditorShowPatternProperties(p);
		Module1.EditorOnThemeChanged(p);
		Console.WriteLine("CanUndo " + Module1.EditorCanUndo(p) + ", CanRedo " + Module1.EditorCanRedo(p));
		CPattern pattern = new CPattern(args[0]);
		MemoryStream events = new MemoryStream();
		CMachineDataOutput output = new CMachineDataOutput(events);
		// The export answer is true only when at least one note argument was given, because the
		// exported pattern carries the same name as the one that was played into.
		bool exported = Module1.EditorExportMidiEvents(p, &pattern, &output);
		Console.WriteLine("MIDI events " + BitConverter.ToString(events.ToArray()) + ", answer " + exported);
		MemoryStream saved = new MemoryStream();
		// A fresh output wraps a second stream, so the saved data is kept apart from the MIDI
		// events.
		output = new CMachineDataOutput(saved);
		Module1.EditorGetPatternEditorData(p, &output);
		Console.WriteLine("saved data " + BitConverter.ToString(saved.ToArray()));
		Module1.EditorRelease(p);
		Console.WriteLine(string.Join(Environment.NewLine, managed.Control.Calls));
		Module1.FreeManaged((IntPtr*)p);

		// The frame holds the toolbar (105) and the status bar (59393); the editor's window lies two
		// levels below it.
		HWND__* frame = Module1.CreateWindowExA(0, null, null, 0, 0, 0, 0, 0, null, null, null, null);
		HWND__* toolbar = Module1.CreateWindowExA(0, null, null, 0x10000000, 0, 0, 0, 0, frame, (HMENU__*)105, null, null);
		HWND__* statusBar = Module1.CreateWindowExA(0, null, null, 0x10000000, 0, 0, 0, 0, frame, (HMENU__*)59393, null, null);
		HWND__* view = Module1.CreateWindowExA(0, null, null, 0, 0, 0, 0, 0, frame, null, null, null);
		// The editor's parent is the view, and its grandparent is the frame that holds both
		// panels.
		HWND__* editor = Module1.CreateWindowExA(0, null, null, 0, 0, 0, 0, 0, view, null, null, null);
		foreach (bool maximize in new[] { true, false })
		{
			// Maximizing should clear the visible style bit on both panels, and restoring should
			// set it again.
			Module1.MaximizeEditor(editor, maximize);
			Console.WriteLine((maximize ? "maximized" : "restored") + ": toolbar visible " + ((Module1.GetWindowLongPtrA(toolbar, -16) & 0x10000000) != 0) + ", status bar visible " + ((Module1.GetWindowLongPtrA(statusBar, -16) & 0x10000000) != 0));
		}
	}
}
