using System;
using System.IO;
using System.Reflection;

internal static class AssemblyResolver
{
	/// <summary>
	/// Loads the editor's dependencies from the folder of its own file, which the host's probing
	/// does not search; a name with no file there gives null.
	/// </summary>
	internal static Assembly ResolveEventHandler(object sender, ResolveEventArgs args)
	{
		string path = Path.Combine(Path.GetDirectoryName(typeof(AssemblyResolver).Assembly.Location), new AssemblyName(args.Name).Name + ".dll");
		return File.Exists(path) ? Assembly.LoadFrom(path) : null;
	}
}
