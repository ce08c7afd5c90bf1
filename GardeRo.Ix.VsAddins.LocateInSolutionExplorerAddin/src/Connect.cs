/*
 * Selects the active document's node in Solution Explorer and then activates that window.
 * QueryStatus enables the command when it is asked about the command's full name. Exec first tries
 * a path of node names built from the project chain, and if that gives null it does a depth-first
 * walk of the whole tree. OnConnection must run first, because it sets the application object that
 * Exec reads.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Resources;
using Microsoft.Win32;
using Extensibility;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;

namespace GardeRo.Ix.VsAddins.LocateInSolutionExplorerAddin
{
	public partial class Connect : IDTExtensibility2, IDTCommandTarget
	{
		private DTE2 _applicationObject;
		private AddIn _addInInstance;
		private Command _command;
		/// <summary>
		/// Must equal the add-in's ProgID, because the host builds from it the full command name
		/// that QueryStatus and Exec compare against.
		/// </summary>
		private string _className = "GardeRo.Ix.VsAddins.LocateInSolutionExplorerAddin.Connect";
		private string _commandName = "LocateInSolutionExplorerAddin";

		public Connect()
		{
		}

		public void OnAddInsUpdate(ref System.Array custom)
		{
		}

		public void OnStartupComplete(ref System.Array custom)
		{
		}

		public void OnBeginShutdown(ref System.Array custom)
		{
		}

		public void QueryStatus(string commandName, EnvDTE.vsCommandStatusTextWanted neededText, ref EnvDTE.vsCommandStatus status, ref object commandText)
		{
			// Status is written only when no text is requested and the name matches; in every
			// other case the caller's value is left as it was.
			if(neededText == EnvDTE.vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
			{
				if(commandName == _className + "." + _commandName)
				{
					status = vsCommandStatus.vsCommandStatusSupported|vsCommandStatus.vsCommandStatusEnabled;
					return;
				}
			}
		}

		public void Exec(string commandName, EnvDTE.vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
		{
			// handled stays false when there is no active document, when the document lies outside
			// every project, or when something throws. Once the project item exists, handled
			// becomes true even if no node was found.
			handled = false;
			if(executeOption == EnvDTE.vsCommandExecOption.vsCommandExecOptionDoDefault)
			{
				if(commandName == _className + "." + _commandName)
				{
					if (_applicationObject.ActiveDocument != null)
					{
						try
						{
							Document currentDocument = _applicationObject.ActiveDocument;
							ProjectItem item = currentDocument.ProjectItem;
							if (item != null)
							{
								UIHierarchy solutionExplorer = _applicationObject.ToolWindows.SolutionExplorer;

								UIHierarchyItem uiHierarchyItem = GetItemFromHierarchy(solutionExplorer, item);

								if (uiHierarchyItem == null)
								{
									uiHierarchyItem = GetItemFromHierarchyItems(solutionExplorer.UIHierarchyItems, item);
								}

								if (uiHierarchyItem != null)
								{
									// ExpandView expands Solution Explorer down to the item before
									// its node is selected.
									item.ExpandView();
									uiHierarchyItem.Select(vsUISelectionType.vsUISelectionTypeSelect);
									_applicationObject.Windows.Item(Constants.vsWindowKindSolutionExplorer).Activate();
								}

								handled = true;
								return;
							}
						}
						catch(System.Exception e)
						{
							Debug.WriteLine(string.Format("GardeRo.Ix.VsAddins.LocateInSolutionExplorerAddin: Error on Exec [{0}]",e.Message));
						}
					}
				}
			}
		}

		/// <summary>
		/// Depth-first search that matches a node by its name and by the UniqueName of its project
		/// item's project. Two files with the same name in one project therefore resolve to the
		/// first one met. The match is also selected here.
		/// </summary>
		private UIHierarchyItem GetItemFromHierarchyItems(UIHierarchyItems uiHierarchyItems, ProjectItem projectItem)
		{
			bool originalState = uiHierarchyItems.Expanded;
			ProjectItem item = null;
			UIHierarchyItem returnValue = null;

			foreach(UIHierarchyItem uiHierarchyItem in uiHierarchyItems)
			{
				item = uiHierarchyItem.Object as ProjectItem;

				if (item != null && item.ContainingProject != null && item.ContainingProject.UniqueName.Equals(projectItem.ContainingProject.UniqueName) && uiHierarchyItem.Name.Equals(projectItem.Name))
				{
					uiHierarchyItem.Select(vsUISelectionType.vsUISelectionTypeSelect);
					return uiHierarchyItem;
				}

				if (uiHierarchyItem.UIHierarchyItems.Count > 0)
				{
					returnValue = GetItemFromHierarchyItems(uiHierarchyItem.UIHierarchyItems, projectItem);
					if (returnValue != null)
					{
						return returnValue;
					}
				}
			}

			if (returnValue == null)
			{
				// Nothing in this collection matched, so its Expanded value goes back to what it
				// was on entry.
				uiHierarchyItems.Expanded = originalState;
			}
			return returnValue;
		}

		/// <summary>
		/// Joins the solution node, the enclosing solution folders, the project and the file name
		/// into one path, leaving out folders inside the project. For Util.cs in project Core,
		/// under solution folder Libs of solution sample, this gives sample\Libs\Core\Util.cs. A
		/// file in a project subfolder is not found this way.
		/// </summary>
		private UIHierarchyItem GetItemFromHierarchy(UIHierarchy uiHierarchy, ProjectItem projectItem)
		{
			string projectItemPath = Path.Combine(projectItem.ContainingProject.Name, projectItem.Name);
			ProjectItem parentProjectItem = projectItem.ContainingProject.ParentProjectItem;
			// Look for nested projects
			while (parentProjectItem != null)
			{
				foreach(ProjectItem item in projectItem.ProjectItems)
				{
					Debug.WriteLine(item.Name);
				}
				projectItemPath = Path.Combine(parentProjectItem.ContainingProject.Name, projectItemPath);
				parentProjectItem = parentProjectItem.ContainingProject.ParentProjectItem;
			}
			projectItemPath = Path.Combine(uiHierarchy.UIHierarchyItems.Item(1).Name, projectItemPath);

			int tries = 0;
			UIHierarchyItem uiHierarchyItem = null;

			try
			{
				// At most two lookups are made: the built path, then the same path with Properties
				// placed before the file name, so sample\App\AssemblyInfo.cs becomes
				// sample\App\Properties\AssemblyInfo.cs. A second ArgumentException is rethrown.
				while (uiHierarchyItem == null && tries <= 1)
				{
					uiHierarchyItem = null;
					try
					{
						uiHierarchyItem = uiHierarchy.GetItem(projectItemPath);
					}
					catch(System.ArgumentException)
					{
						if (tries++ < 1)
						{
							// Could be its a dependency
							string fileName = Path.GetFileName(projectItemPath);
							string moduleName = Path.GetDirectoryName(projectItemPath);

							projectItemPath = Path.Combine(moduleName, "Properties");
							projectItemPath = Path.Combine(projectItemPath, fileName);
						}
						else
						{
							throw;
						}
					}
				}
			}
			catch(Exception e)
			{
				// Any failure, including the rethrown one, ends in null, which sends Exec to the
				// tree walk.
				Debug.WriteLine(e.Message);
			}

			return uiHierarchyItem;
		}
	}
}
