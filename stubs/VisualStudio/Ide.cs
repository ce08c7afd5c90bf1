// Stand-in for Visual Studio: the automation root (DTE2) with its documents, windows, commands and
// command bars, as far as the add-ins use them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;

namespace VisualStudio
{
    /// <summary>A command an add-in created, and the command bar it was put on.</summary>
    public class NamedCommand
    {
        public string Name;
        public string Bar;
    }

    public class Ide
    {
        public readonly Solution Solution;
        public readonly TextDocument Document;
        public readonly List<NamedCommand> Commands = new List<NamedCommand>();
        public readonly DTE2 Dte;
        public readonly AddIn AddIn;
        public string ActiveWindow;

        /// <param name="document">The active document, or null.</param>
        public Ide(string folder, string document, int caretLine, string progId)
        {
            Document = document == null ? null : new TextDocument(document, caretLine);
            ActiveWindow = document == null ? null : Path.GetFileName(document);
            Solution = new Solution(folder, path => Document != null && path == Document.Path ? Document.CodeModel : null);
            AddIn = Stub.Make<AddIn>(null, new Dictionary<string, Func<object[], object>> { ["get_ProgID"] = a => progId });

            Document activeDocument = Document == null ? null : Stub.Make<Document>(null, new Dictionary<string, Func<object[], object>> {
                ["get_Kind"] = a => Constants.vsDocumentKindText,
                ["get_Language"] = a => Document.Language,
                ["get_ProjectItem"] = a => Solution.ItemOf(document),
                ["get_Selection"] = a => Document.Selection });
            ToolWindows toolWindows = Stub.Make<ToolWindows>(null, new Dictionary<string, Func<object[], object>> {
                ["get_SolutionExplorer"] = a => Solution.Explorer });
            Window solutionExplorer = Stub.Make<Window>(null, new Dictionary<string, Func<object[], object>> {
                ["Activate"] = a => ActiveWindow = "Solution Explorer" });
            // Only the Solution Explorer kind is known here and any other kind throws; Visual
            // Studio finds any of its windows.
            Windows windows = Stub.Make<Windows>(null, new Dictionary<string, Func<object[], object>> {
                ["Item"] = a => (string)a[0] == Constants.vsWindowKindSolutionExplorer ? solutionExplorer : throw new ArgumentException("There is no window " + a[0]) });
            // AddNamedCommand2 keeps only the add-in and the name here, and drops the text,
            // tooltip, bitmap, status and style.
            Commands2 commands = Stub.Make<Commands2>(null, new Dictionary<string, Func<object[], object>> {
                ["AddNamedCommand2"] = a => AddCommand(((AddIn)a[0]).ProgID + "." + a[1]) });
            CommandBars commandBars = Stub.Make<CommandBars>(null, new Dictionary<string, Func<object[], object>> {
                ["get_Item"] = a => Stub.Make<CommandBar>(a[0], new Dictionary<string, Func<object[], object>>()) });
            Dte = Stub.Make<DTE2>(null, new Dictionary<string, Func<object[], object>> {
                ["get_ActiveDocument"] = a => activeDocument,
                ["get_ToolWindows"] = a => toolWindows,
                ["get_Windows"] = a => windows,
                ["get_Commands"] = a => commands,
                ["get_CommandBars"] = a => commandBars });
        }

        private Command AddCommand(string name)
        {
            if (Commands.Any(c => c.Name == name))
            {
                throw new ArgumentException("The command " + name + " exists already");
            }
            NamedCommand command = new NamedCommand { Name = name };
            Commands.Add(command);
            // AddControl records only the bar's name and returns null, whereas Visual Studio
            // places a control at the given position and returns it.
            return Stub.Make<Command>(null, new Dictionary<string, Func<object[], object>> {
                ["AddControl"] = a =>
                {
                    command.Bar = (string)Stub.TagOf(a[0]);
                    return null;
                } });
        }
    }
}
