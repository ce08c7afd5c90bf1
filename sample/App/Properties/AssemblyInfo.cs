[assembly: System.Reflection.AssemblyTitle("App")]
