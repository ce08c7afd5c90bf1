// Stand-in for Visual Studio: loads an add-in from its .AddIn file, connects it, runs its commands
// on a solution folder and an active document, and prints what the add-in did.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using EnvDTE;
using Extensibility;

namespace VisualStudio
{
    public static class Program
    {
        /// <summary>args: file.AddIn, solution folder, [document, [caret line]].</summary>
        public static void Main(string[] args)
        {
            Run(args, Console.Out);
        }

        public static void Run(string[] args, TextWriter output)
        {
            string addInFile = File.Exists(args[0]) ? args[0] : Path.Combine(AppContext.BaseDirectory, args[0]);
            XDocument addInXml = XDocument.Load(addInFile);
            Func<string, string> read = name => addInXml.Descendants().First(e => e.Name.LocalName == name).Value;
            string className = read("FullClassName");
            Assembly assembly = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(addInFile)), read("Assembly")));
            object addIn = assembly.CreateInstance(className);

            Ide ide = new Ide(args[1], args.Length > 2 ? args[2] : null, args.Length > 3 ? int.Parse(args[3]) : 1, className);
            // Connects once, in ext_cm_UISetup mode, and never calls OnStartupComplete,
            // OnBeginShutdown or OnDisconnection. Visual Studio also connects a loaded add-in in
            // other modes and disconnects it when it is unloaded.
            Array custom = new object[0];
            ((IDTExtensibility2)addIn).OnConnection(ide.Dte, ext_ConnectMode.ext_cm_UISetup, ide.AddIn, ref custom);

            IDTCommandTarget target = (IDTCommandTarget)addIn;
            foreach (NamedCommand command in ide.Commands)
            {
                output.WriteLine("command " + command.Name + " on " + command.Bar);
                vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
                object commandText = null;
                target.QueryStatus(command.Name, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref commandText);
                output.WriteLine("status " + (status == vsCommandStatus.vsCommandStatusUnsupported ? "Unsupported" : string.Join(" and ",
                    Enum.GetValues<vsCommandStatus>().Where(s => s != 0 && status.HasFlag(s)).Select(s => s.ToString().Substring("vsCommandStatus".Length)))));
                if (status.HasFlag(vsCommandStatus.vsCommandStatusEnabled))
                {
                    object varIn = null;
                    object varOut = null;
                    bool handled = false;
                    try
                    {
                        target.Exec(command.Name, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
                        output.WriteLine("handled " + handled);
                    }
                    catch (Exception e)
                    {
                        output.WriteLine("error " + e.Message);
                    }
                }
            }
            output.WriteLine("selected " + (ide.Solution.Selected == null ? "none" : ide.Solution.Selected.Path));
            output.WriteLine("active window " + (ide.ActiveWindow ?? "none"));
            if (ide.Document != null)
            {
                output.WriteLine("text:");
                output.Write(ide.Document.Text);
            }
        }
    }
}
