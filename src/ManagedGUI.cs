using System;

/// <summary>
/// The managed side of one native editor object: it owns the pattern editor control and answers
/// the calls that Module1 forwards.
/// </summary>
internal class ManagedGUI
{
	internal PatternEditorControl Control = new PatternEditorControl();
	internal unsafe CMachine* Machine;

	internal unsafe void SetEditorPattern(sbyte* name)
	{
		Control.SetEditorPattern(new string(name));
	}

	internal unsafe void SetTargetMachine(CMachine* pmac)
	{
		Machine = pmac;
		Control.SetTargetMachine((IntPtr)pmac);
	}

	internal unsafe bool ExportMidiEvents(CPattern* p, CMachineDataOutput* pout)
	{
		// Each byte goes to the host's output through Module1, as the editor's saved data does.
		byte[] events = Control.GetMidiEvents(new string(p->Name));
		foreach (byte b in events)
		{
			Module1.Write(pout, b);
		}
		return events.Length > 0;
	}
}
