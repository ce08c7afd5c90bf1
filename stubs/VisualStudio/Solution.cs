// Stand-in for Visual Studio: the solution folder as projects and project items, and the
// Solution Explorer tree of nodes over them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnvDTE;

namespace VisualStudio
{
    /// <summary>A node of Solution Explorer: the solution, a solution folder, a project or an item.</summary>
    public class Node
    {
        public string Name;
        public Node Parent;
        public List<Node> Children = new List<Node>();
        public object Object;
        public bool Expanded;
        public UIHierarchyItem Item;
        public UIHierarchyItems Items;

        public string Path
        {
            get { return Parent.Parent == null ? Name : Parent.Path + "\\" + Name; }
        }
    }

    public class Solution
    {
        private readonly Node _root;
        private readonly string _folder;
        private readonly Func<string, FileCodeModel> _codeModel;
        private readonly Dictionary<string, ProjectItem> _items = new Dictionary<string, ProjectItem>();

        public Node Selected;
        public readonly UIHierarchy Explorer;

        /// <param name="codeModel">The code model of a file, null for all but the active document.</param>
        public Solution(string folder, Func<string, FileCodeModel> codeModel)
        {
            _folder = Path.GetFullPath(folder);
            _codeModel = codeModel;
            _root = NewNode(null, null);
            Load(NewNode(_root, Path.GetFileName(_folder.TrimEnd('/', '\\'))), _folder, null, false);
            Explorer = Stub.Make<UIHierarchy>(null, new Dictionary<string, Func<object[], object>> {
                ["get_UIHierarchyItems"] = a => _root.Items,
                ["GetItem"] = a => Find((string)a[0]).Item });
        }

        /// <summary>The project item of a file, null outside every project.</summary>
        public ProjectItem ItemOf(string path)
        {
            ProjectItem item;
            return _items.TryGetValue(Path.GetFullPath(path), out item) ? item : null;
        }

        private static bool IsProjectFile(string path)
        {
            return path.EndsWith(".csproj") || path.EndsWith(".vbproj");
        }

        /// <param name="owner">The project or solution folder that holds the folder.</param>
        private void Load(Node parent, string folder, Project owner, bool inProject)
        {
            foreach (string path in Directory.GetFileSystemEntries(folder).OrderBy(p => p, StringComparer.Ordinal))
            {
                bool isFolder = Directory.Exists(path);
                if (IsProjectFile(path) || !(inProject || isFolder))
                {
                    continue;
                }
                Node node = NewNode(parent, Path.GetFileName(path));
                if (inProject)
                {
                    node.Object = NewItem(node, owner, path);
                    if (isFolder)
                    {
                        Load(node, path, owner, true);
                    }
                    continue;
                }
                string projectFile = Directory.GetFiles(path).FirstOrDefault(IsProjectFile);
                string uniqueName = Path.GetRelativePath(_folder, projectFile ?? path);
                ProjectItem parentItem = owner == null ? null : NewItem(node, owner, null);
                Project project = Stub.Make<Project>(null, new Dictionary<string, Func<object[], object>> {
                    ["get_Name"] = a => node.Name,
                    ["get_UniqueName"] = a => uniqueName,
                    ["get_ParentProjectItem"] = a => parentItem });
                node.Object = project;
                Load(node, path, project, projectFile != null);
            }
        }

        private ProjectItem NewItem(Node node, Project owner, string path)
        {
            ProjectItems items = Stub.Make<ProjectItems>(null, new Dictionary<string, Func<object[], object>> {
                ["GetEnumerator"] = a => node.Children.Select(c => c.Object).GetEnumerator() });
            ProjectItem item = Stub.Make<ProjectItem>(null, new Dictionary<string, Func<object[], object>> {
                ["get_Name"] = a => node.Name,
                ["get_ContainingProject"] = a => owner,
                ["get_ProjectItems"] = a => items,
                ["get_FileCodeModel"] = a => _codeModel(path),
                ["ExpandView"] = a =>
                {
                    for (Node above = node.Parent; above != null; above = above.Parent)
                    {
                        above.Expanded = true;
                    }
                    return null;
                } });
            if (path != null)
            {
                _items[path] = item;
            }
            return item;
        }

        private Node NewNode(Node parent, string name)
        {
            Node node = new Node { Name = name, Parent = parent };
            // Select ignores its selection type and always makes this node the only selected one;
            // for other selection types Visual Studio can toggle or extend the selection.
            node.Item = Stub.Make<UIHierarchyItem>(null, new Dictionary<string, Func<object[], object>> {
                ["get_Name"] = a => node.Name,
                ["get_Object"] = a => node.Object,
                ["get_UIHierarchyItems"] = a => node.Items,
                ["Select"] = a => Selected = node });
            node.Items = Stub.Make<UIHierarchyItems>(null, new Dictionary<string, Func<object[], object>> {
                ["Item"] = a => node.Children[Convert.ToInt32(a[0]) - 1].Item,
                ["get_Count"] = a => node.Children.Count,
                ["get_Expanded"] = a => node.Expanded,
                ["set_Expanded"] = a => node.Expanded = (bool)a[0],
                ["GetEnumerator"] = a => node.Children.Select(c => c.Item).GetEnumerator() });
            if (parent != null)
            {
                parent.Children.Add(node);
            }
            return node;
        }

        /// <summary>The node at a path of node names from the solution node, split at \ or /.</summary>
        private Node Find(string path)
        {
            Node node = _root;
            foreach (string name in path.Split('\\', '/'))
            {
                node = node.Children.FirstOrDefault(c => c.Name == name);
                if (node == null)
                {
                    throw new ArgumentException("There is no node " + path);
                }
            }
            return node;
        }
    }
}
