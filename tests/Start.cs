using System.IO;

namespace GardeRo.Ix.VsAddins.Tests
{
    /// <summary>Runs the stand-in for Visual Studio on the sample solution, as the README starts it.</summary>
    public static class Start
    {
        public static string Sample()
        {
            string folder = System.AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(folder, "sample")))
            {
                folder = Path.GetDirectoryName(folder);
            }
            return Path.Combine(folder, "sample");
        }

        /// <param name="document">Relative to the sample folder, or null for no document.</param>
        public static string Run(string addIn, string document, string caretLine = "1")
        {
            StringWriter output = new StringWriter();
            string[] args = document == null
                ? new[] { addIn, Sample() }
                : new[] { addIn, Sample(), Path.Combine(Sample(), document), caretLine };
            VisualStudio.Program.Run(args, output);
            return output.ToString();
        }
    }
}
