using Xunit;

namespace GardeRo.Ix.VsAddins.Tests
{
    public class LocateInSolutionExplorerTests
    {
        private const string AddIn = "GardeRo.Ix.VsAddins.LocateInSolutionExplorerAddin.AddIn";
        private const string Command = "command GardeRo.Ix.VsAddins.LocateInSolutionExplorerAddin.Connect.LocateInSolutionExplorerAddin on Code Window\nstatus Supported and Enabled\n";

        [Theory]
        [InlineData("App/Program.cs", @"sample\App\Program.cs")]                           // the direct path
        [InlineData("App/Properties/AssemblyInfo.cs", @"sample\App\Properties\AssemblyInfo.cs")] // the Properties folder
        [InlineData("App/Models/Order.cs", @"sample\App\Models\Order.cs")]                 // the full walk
        [InlineData("Libs/Core/Util.cs", @"sample\Libs\Core\Util.cs")]                     // the solution folder
        public void SelectsTheDocumentAndShowsSolutionExplorer(string document, string node)
        {
            string output = Start.Run(AddIn, document);
            // StartsWith is used because the document's text is printed after these lines.
            Assert.StartsWith(Command + "handled True\nselected " + node + "\nactive window Solution Explorer\n", output);
        }

        [Fact]
        public void WithoutDocumentNothingIsHandled()
        {
            Assert.Equal(Command + "handled False\nselected none\nactive window none\n", Start.Run(AddIn, null));
        }
    }
}
