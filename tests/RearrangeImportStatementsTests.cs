/*
 * Runs the add-in on sample documents through Start.Run and checks the printed transcript:
 * command, status, handled flag, selection, active window and resulting text.
 */
using System.IO;
using Xunit;

namespace GardeRo.Ix.VsAddins.Tests
{
    public class RearrangeImportStatementsTests
    {
        private const string AddIn = "GardeRo.Ix.VsAddins.RearrangeImportStatementsAddin.AddIn";
        private const string Command = "command GardeRo.Ix.VsAddins.RearrangeImportStatementsAddin.Connect.RearrangeImportStatementsAddin on Code Window\n";

        [Theory]
        [InlineData("1")]  // the caret above the blank run under the usings
        [InlineData("5")]  // the caret on it
        [InlineData("16")] // the caret on the document's last line
        public void SortsTheUsingsIntoGroups(string caretLine)
        {
            string original = File.ReadAllText(Path.Combine(Start.Sample(), "App/Program.cs"));
            // Expected text keeps the original from "namespace App" onward and replaces everything
            // before it with the usings in three blank-separated groups: System, then Microsoft,
            // then the rest.
            string expected = "using System;\n\nusing Microsoft.Win32;\n\nusing Core;\nusing Newtonsoft.Json;\n\n"
                + original.Substring(original.IndexOf("namespace App"));
            // The whole transcript must match for every caret line, so the result may not depend
            // on the caret.
            Assert.Equal(Command + "status Supported and Enabled\nhandled True\nselected none\nactive window Program.cs\ntext:\n" + expected,
                Start.Run(AddIn, "App/Program.cs", caretLine));
        }

        [Fact]
        public void LeavesOtherAssembliesUnresolved()
        {
            Start.Run(AddIn, "App/Program.cs");
            // After a run, loading an unknown name must still throw, so the run leaves no handler
            // that answers arbitrary assembly names.
            Assert.Throws<FileNotFoundException>(() => System.Reflection.Assembly.Load("NoSuchAssembly"));
        }

        [Fact]
        public void LeavesADocumentWithoutUsingsUnchanged()
        {
            string original = File.ReadAllText(Path.Combine(Start.Sample(), "App/Models/Order.cs"));
            Assert.EndsWith("handled True\nselected none\nactive window Order.cs\ntext:\n" + original, Start.Run(AddIn, "App/Models/Order.cs"));
        }

        [Theory]
        [InlineData("App/readme.txt", "Supported")]
        [InlineData(null, "Unsupported")]
        public void IsNotExecutedWithoutCode(string document, string status)
        {
            string output = Start.Run(AddIn, document);
            // No "handled" line follows the status, so the command did not run.
            Assert.StartsWith(Command + "status " + status + "\nselected none\n", output);
        }
    }
}
