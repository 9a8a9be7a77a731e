// Stand-in for the pattern editor control, a WPF control that is not part of this repository: it
// answers from what it is told and keeps a line for every call it receives.
using System;
using System.Collections.Generic;

internal class PatternEditorControl
{
	internal List<string> Calls = new List<string>();
	internal string Pattern;
	internal int Tracks;
	private byte[] data = new byte[0];
	private bool edited;
	// The notes played into each pattern, as MIDI note-on events.
	private Dictionary<string, List<byte>> notes = new Dictionary<string, List<byte>>();

	private void Log(string call)
	{
		Calls.Add(call);
	}

	internal void Release()
	{
		Log("Release");
	}

	internal void ThemeChanged()
	{
		Log("ThemeChanged");
	}

	internal void SetPatternEditorData(byte[] data)
	{
		Log("SetPatternEditorData " + data.Length + " bytes");
		this.data = data;
	}

	internal byte[] GetPatternEditorData()
	{
		Log("GetPatternEditorData");
		return data;
	}

	internal void SetEditorPattern(string name)
	{
		Log("SetEditorPattern " + name);
		Pattern = name;
	}

	internal void SetTargetMachine(IntPtr machine)
	{
		Log("SetTargetMachine " + machine);
	}

	internal byte[] GetMidiEvents(string pattern)
	{
		Log("GetMidiEvents " + pattern);
		List<byte> events;
		return notes.TryGetValue(pattern, out events) ? events.ToArray() : new byte[0];
	}

	internal bool CanUndo()
	{
		Log("CanUndo");
		return edited;
	}

	internal bool CanRedo()
	{
		Log("CanRedo");
		// Nothing here undoes an edit, so there is nothing to redo.
		return false;
	}

	internal void InitMachine()
	{
		Log("InitMachine");
	}

	internal void ShowPatternProperties()
	{
		Log("ShowPatternProperties " + Pattern);
	}

	internal void AddTrack()
	{
		Log("AddTrack");
		Tracks++;
		edited = true;
	}

	internal void DeleteLastTrack()
	{
		Log("DeleteLastTrack");
		Tracks--;
		edited = true;
	}

	internal void MidiNote(int channel, int value, int velocity)
	{
		Log("MidiNote " + channel + " " + value + " " + velocity);
		if (Pattern == null)
		{
			return;
		}
		if (!notes.ContainsKey(Pattern))
		{
			notes[Pattern] = new List<byte>();
		}
		notes[Pattern].AddRange(new byte[] { (byte)(0x90 | channel), (byte)value, (byte)velocity });
		edited = true;
	}

	internal void MidiControlChange(int ctrl, int channel, int value)
	{
		Log("MidiControlChange " + ctrl + " " + channel + " " + value);
	}

	internal void LostMidiFocus()
	{
		Log("LostMidiFocus");
	}
}
