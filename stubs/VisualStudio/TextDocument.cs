// Stand-in for Visual Studio: an open document's text, its live points, code model and selection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EnvDTE;

namespace VisualStudio
{
    public class TextDocument
    {
        /// <summary>A live place in the text; every edit moves it.</summary>
        private class Point
        {
            public int Offset;
        }

        private readonly List<Point> _points = new List<Point>();
        private readonly Point _anchor;
        private readonly Point _caret;

        public readonly string Path;
        public readonly string Language;
        public readonly TextSelection Selection;
        public string Text;

        public TextDocument(string path, int caretLine)
        {
            Path = System.IO.Path.GetFullPath(path);
            Text = File.ReadAllText(path);
            switch (System.IO.Path.GetExtension(path))
            {
                case ".cs": Language = "CSharp"; break;
                case ".vb": Language = "VB"; break;
                case ".jsl": Language = "VJSharp"; break;
                default: Language = "Plain Text"; break;
            }
            _anchor = NewPoint(LineStart(caretLine));
            _caret = NewPoint(_anchor.Offset);
            // GotoLine ignores its second argument and always leaves an empty selection at the
            // start of the line; Visual Studio's GotoLine selects the whole line when that
            // argument is true.
            Selection = Stub.Make<TextSelection>(null, new Dictionary<string, Func<object[], object>> {
                ["get_Text"] = a => Between(_anchor.Offset, _caret.Offset),
                ["LineDown"] = a =>
                {
                    _caret.Offset = LineDown(_caret.Offset, (int)a[1]);
                    if (!(bool)a[0])
                    {
                        _anchor.Offset = _caret.Offset;
                    }
                    return null;
                },
                ["Delete"] = a =>
                {
                    int start = Math.Min(_anchor.Offset, _caret.Offset);
                    int end = Math.Max(_anchor.Offset, _caret.Offset);
                    Edit(start, start == end ? Math.Min((int)a[0], Text.Length - start) : end - start, "");
                    return null;
                },
                ["GotoLine"] = a => _anchor.Offset = _caret.Offset = LineStart((int)a[0]) });
        }

        /// <summary>The code model over this text, for CSharp and VB; null for other languages.</summary>
        public FileCodeModel CodeModel
        {
            get
            {
                if (Language != "CSharp" && Language != "VB")
                {
                    return null;
                }
                return Stub.Make<FileCodeModel>(null, new Dictionary<string, Func<object[], object>> {
                    ["get_CodeElements"] = a => Stub.Make<CodeElements>(null, new Dictionary<string, Func<object[], object>> {
                        ["GetEnumerator"] = b => ReadElements().GetEnumerator() }),
                    ["Remove"] = a =>
                    {
                        // Removes only the line on which the element starts, whereas Visual Studio
                        // removes the element's whole text, so here a namespace loses just its
                        // first line.
                        int start = LineStart(LineOf(((Point)Stub.TagOf(a[0])).Offset));
                        int next = Text.IndexOf('\n', start) + 1;
                        Edit(start, (next == 0 ? Text.Length : next) - start, "");
                        return null;
                    } });
            }
        }

        /// <summary>The import statements and namespaces of the text as it is now, in document order.</summary>
        private List<CodeElement> ReadElements()
        {
            // The list is flat and holds every matching line in the text, including imports inside
            // a namespace. Visual Studio's CodeElements lists only top-level elements, classes
            // among them, and nests the rest under their namespace.
            string pattern = Language == "VB"
                ? @"^[ \t]*((?<import>Imports [^\r\n]+)|Namespace (?<name>[\w.]+)[^\r\n]*)"
                : @"^[ \t]*((?<import>using [^;\r\n]+;)|namespace (?<name>[\w.]+)[^\r\n]*)";
            List<CodeElement> elements = new List<CodeElement>();
            foreach (Match match in Regex.Matches(Text, pattern, RegexOptions.Multiline))
            {
                Group statement = match.Groups[1];
                EditPoint start = NewEditPoint(statement.Index);
                EditPoint end = NewEditPoint(statement.Index + statement.Length);
                vsCMElement kind = match.Groups["import"].Success ? vsCMElement.vsCMElementImportStmt : vsCMElement.vsCMElementNamespace;
                elements.Add(Stub.Make<CodeElement>(Stub.TagOf(start), new Dictionary<string, Func<object[], object>> {
                    ["get_Kind"] = a => kind,
                    ["get_FullName"] = a => match.Groups["name"].Value,
                    ["get_StartPoint"] = a => start,
                    ["get_EndPoint"] = a => end }));
            }
            return elements;
        }

        private Point NewPoint(int offset)
        {
            Point point = new Point { Offset = offset };
            _points.Add(point);
            return point;
        }

        private EditPoint NewEditPoint(int offset)
        {
            Point point = NewPoint(offset);
            // GetText takes only another point here; Visual Studio's EditPoint.GetText also
            // accepts a character count.
            return Stub.Make<EditPoint>(point, new Dictionary<string, Func<object[], object>> {
                ["get_Line"] = a => LineOf(point.Offset),
                ["get_AtStartOfDocument"] = a => point.Offset == 0,
                ["get_AtEndOfDocument"] = a => point.Offset == Text.Length,
                ["CreateEditPoint"] = a => NewEditPoint(point.Offset),
                ["GetText"] = a => Between(point.Offset, ((Point)Stub.TagOf(a[0])).Offset),
                ["LineDown"] = a => point.Offset = LineDown(point.Offset, (int)a[0]),
                ["Insert"] = a =>
                {
                    string text = (string)a[0];
                    Edit(point.Offset, 0, text);
                    return point.Offset += text.Length;
                } });
        }

        /// <summary>
        /// Replaces length characters at start: a point inside the deleted text goes to start, a
        /// point after the edit shifts with it.
        /// </summary>
        private void Edit(int start, int length, string text)
        {
            Text = Text.Remove(start, length).Insert(start, text);
            foreach (Point point in _points)
            {
                if (point.Offset > start + length)
                {
                    point.Offset += text.Length - length;
                }
                else if (point.Offset > start)
                {
                    point.Offset = start;
                }
            }
        }

        private string Between(int one, int other)
        {
            return Text.Substring(Math.Min(one, other), Math.Abs(one - other));
        }

        private int LineOf(int offset)
        {
            return Text.Take(offset).Count(c => c == '\n') + 1;
        }

        /// <summary>The offset where a line starts, -1 past the last line.</summary>
        private int LineStart(int line)
        {
            int offset = 0;
            for (int i = 1; i < line && offset >= 0; i++)
            {
                offset = Text.IndexOf('\n', offset);
                offset = offset < 0 ? -1 : offset + 1;
            }
            return offset;
        }

        /// <summary>Down count lines, keeping the column where the line is long enough.</summary>
        private int LineDown(int offset, int count)
        {
            int line = LineOf(offset);
            int target = LineStart(line + count);
            if (target < 0)
            {
                return Text.Length;
            }
            int end = Text.IndexOf('\n', target);
            end = end < 0 ? Text.Length : (end > target && Text[end - 1] == '\r' ? end - 1 : end);
            return Math.Min(target + offset - LineStart(line), end);
        }
    }
}
