using System;
using System.Collections.Generic;
using Extensibility;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;

namespace GardeRo.Ix.VsAddins.RearrangeImportStatementsAddin
{
    /// <summary>The object for implementing an Add-in.</summary>
    /// <seealso class='IDTExtensibility2' />
    public class Connect : IDTExtensibility2, IDTCommandTarget
    {
        private DTE2 _applicationObject;
        private AddIn _addInInstance;
        private Command _command;

        private string _className = "GardeRo.Ix.VsAddins.RearrangeImportStatementsAddin.Connect";
        private string _commandName = "RearrangeImportStatementsAddin";
        /// <summary>Implements the constructor for the Add-in object. Place your initialization code within this method.</summary>
        public Connect()
        {
        }

        /// <summary>Implements the OnConnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being loaded.</summary>
        /// <param term='application'>Root object of the host application.</param>
        /// <param term='connectMode'>Describes how the Add-in is being loaded.</param>
        /// <param term='addInInst'>Object representing this Add-in.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            _applicationObject = (DTE2)application;
            _addInInstance = (AddIn)addInInst;
            if(connectMode == ext_ConnectMode.ext_cm_UISetup)
            {
                object[] contextGUIDS = new object[] { };
                Commands2 commands = (Commands2)_applicationObject.Commands;
                CommandBar codeWindowBar = ((CommandBars)_applicationObject.CommandBars)["Code Window"];
                try
                {
                    _command = commands.AddNamedCommand2(_addInInstance, _commandName, "Rearrange Import Statements", "Sorts the import statements of the active document", true, 59, ref contextGUIDS, (int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled, (int)vsCommandStyle.vsCommandStylePictAndText, vsCommandControlType.vsCommandControlTypeButton);
                    _command.AddControl(codeWindowBar, 1);
                }
                catch(System.ArgumentException)
                {
                    // The command exists already.
                }
            }
        }

        /// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being unloaded.</summary>
        /// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
        }

        /// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification when the collection of Add-ins has changed.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnAddInsUpdate(ref Array custom)
        {
        }

        /// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnStartupComplete(ref Array custom)
        {
        }

        /// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnBeginShutdown(ref Array custom)
        {
        }

        /// <summary>Implements the QueryStatus method of the IDTCommandTarget interface. This is called when the command's availability is updated</summary>
        /// <param term='commandName'>The name of the command to determine state for.</param>
        /// <param term='neededText'>Text that is needed for the command.</param>
        /// <param term='status'>The state of the command in the user interface.</param>
        /// <param term='commandText'>Text requested by the neededText parameter.</param>
        /// <seealso class='Exec' />
        public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
        {
            if(neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
            {
                // The full name compared here is the class name plus the short command name, so
                // both fields must stay in step with the registered command.
                if(commandName == _className + "." + _commandName)
                {
	                Document doc = _applicationObject.ActiveDocument;
	                // Only a text document qualifies; any other kind, or no active document, reports the
	                // command as unsupported so it is hidden.
	                if(doc != null && Constants.vsDocumentKindText == doc.Kind)
	                {
	                	bool isSupportedLanguage = IsSupportedCodeView(doc.Language);
	    				// An unsupported language leaves the command visible but disabled.
	    				status = (isSupportedLanguage? vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported : vsCommandStatus.vsCommandStatusSupported);
	                }
	                else
	                {
	                	status = vsCommandStatus.vsCommandStatusUnsupported;
	                }
                }
            }
        }

        /// <summary>Implements the Exec method of the IDTCommandTarget interface. This is called when the command is invoked.</summary>
        /// <param term='commandName'>The name of the command to execute.</param>
        /// <param term='executeOption'>Describes how the command should be run.</param>
        /// <param term='varIn'>Parameters passed from the caller to the command handler.</param>
        /// <param term='varOut'>Parameters passed from the command handler to the caller.</param>
        /// <param term='handled'>Informs the caller if the command was handled or not.</param>
        /// <seealso class='Exec' />
        public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
        {
            handled = false;
            if(executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
            {
                if(commandName == _className + "." + _commandName)
                {
					if(_applicationObject.ActiveDocument != null)
					{
						AppDomain currentDomain = AppDomain.CurrentDomain;
	            		// While the configuration is read, a request for this add-in's assembly
	            		// that fails to resolve is answered with it, so the configuration section
	            		// type can be found; the handler is removed again afterwards.
	            		currentDomain.AssemblyResolve += new ResolveEventHandler(this.ResolveAssemblyEventHandler);
						
						Dictionary<string, string> prefixes = new Dictionary<string, string>();
		                try
		                {
		                	// Configuration is read from the add-in assembly's own config file,
		                	// not from the host's.
		                	string executingAssemblyPath = System.IO.Path.GetFullPath(System.Reflection.Assembly.GetExecutingAssembly().Location);
		                	System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(
		                	                                                                                        executingAssemblyPath);
		                	OrderPositionSection section = (OrderPositionSection)config.Sections["RearrangeImportStatements"];
		                    
		                    string searchText = "";
		                    string orderText = "";

		                    // Entries without an orderText get consecutive letters starting at
		                    // 'A', so the first three such entries become "A.", "B." and "C.".
		                    int orderCharIncr = (int)'A';
		                    foreach (OrderPositionConfigElement elem in section.OrderPositions)
		                    {
		                        // Entries with an empty searchText are skipped; a duplicate
		                        // searchText makes Add throw, which aborts the command.
		                        if (!string.IsNullOrEmpty(searchText = elem.SearchText))
		                        {
		                            orderText = elem.OrderText;
		                            if (string.IsNullOrEmpty(orderText))
		                            {
		                                orderText = ((char)orderCharIncr++).ToString();
		                            }

		                            // The trailing period makes the order text a prefix segment of
		                            // its own, so it forms its own group when blank lines are
		                            // placed.
		                            if (!orderText.EndsWith("."))
		                            {
		                                orderText = orderText + ".";
		                            }
		                            
		                            prefixes.Add(searchText, orderText);
		                        }
		                    }
		                }
		                catch (Exception ex)
		                {
		                    System.Diagnostics.Debug.WriteLine(string.Format("{0}: Configuration Error [{1}]",
		                        "GardeRo.Ix.VsAddins.LocateInSolutionExplorerAddin", 
		                        ex.Message));
		                    // Configuration errors are logged and rethrown, so nothing in the
		                    // document is changed.
		                    throw;
		                }
		                finally
		                {
		                    currentDomain.AssemblyResolve -= new ResolveEventHandler(this.ResolveAssemblyEventHandler);
		                }
		                
		                
						try
						{
							Document doc = _applicationObject.ActiveDocument;
			                FileCodeModel fileCodeModel = doc.ProjectItem.FileCodeModel;
			                
			                if(fileCodeModel != null)
			                {
			                	EditPoint startUsingsEditPoint = null;
			                	int endUsingsLine = 0;
			                	System.CodeDom.CodeNamespace codeNs = null;
			                	// Ordinal-insensitive invariant culture sorting decides the final
			                	// order; a namespace imported twice gives a duplicate key and Add
			                	// throws.
			                	SortedDictionary<string, UsingPart> importStmts = new SortedDictionary<string, UsingPart>(
			                		StringComparer.InvariantCulture);
			                	string usingText = null;
			                	string[] usingtextParts = null;
			                	
			                	foreach(CodeElement elem in fileCodeModel.CodeElements)
			                	{
			                		System.Diagnostics.Debug.Write(elem.Kind);
			                		if(elem.Kind == vsCMElement.vsCMElementImportStmt)
			                		{
			                			EditPoint editPoint = elem.StartPoint.CreateEditPoint();
			                			if(startUsingsEditPoint == null)
			                			{
			                				startUsingsEditPoint = editPoint;
			                			}
			                			
			                			usingText = editPoint.GetText(elem.EndPoint);
			                			endUsingsLine = elem.EndPoint.Line;
			                			// The namespace is taken as the second token, so "using
			                			// System.Text;" gives "System.Text"; a statement with an
			                			// alias or extra spaces yields a different token.
			                			usingtextParts = usingText.Split(new char[] {' ', ';'});
			                			string importNs = usingtextParts[1];
			                			UsingPart elemUsing = new UsingPart();
			                			elemUsing.UsingElement = elem;
			                			elemUsing.UsingText = usingText;
			                			elemUsing.ImportNs = importNs;
			                			int periodIdx = importNs.IndexOf('.');
			                			if(periodIdx < 0)
			                			{
			                				// A namespace with no period is its own prefix, so
			                				// "System" matches a configured "System".
			                				periodIdx = importNs.Length;
			                			}
			                			string nsPrefix = importNs.Substring(0, periodIdx);
			                			if(prefixes.ContainsKey(nsPrefix))
			                			{
			                				// For example, with System mapped to "A.",
			                				// "System.Text" is stored under the key
			                				// "A.System.Text" and sorts ahead of unmapped
			                				// namespaces.
			                				importNs = prefixes[nsPrefix] + importNs; // shift up according to prefix
			                			}
			                			importStmts.Add(importNs, elemUsing);
			                			
			                			System.Diagnostics.Debug.WriteLine(": " + usingText);
			                		}
			                		
			                		System.Diagnostics.Debug.WriteLine("");
			                		// Keep enumeration from throwing "collection changed" exceptions:
			                		// Select the line below the import statements and delete it.
			                		if(elem.Kind == vsCMElement.vsCMElementNamespace && startUsingsEditPoint != null)
			                		{
			                			startUsingsEditPoint.LineDown(1);
			                			TextSelection selector = (TextSelection)(doc.Selection);
			                			selector.GotoLine(endUsingsLine + 1, false);
			                			selector.LineDown(true, 1);
			                			// Lines are deleted while the selection is empty or only a
			                			// line break, so only the blank run directly below is
			                			// removed.
			                			while(string.IsNullOrEmpty(selector.Text)
			                			      || selector.Text == System.Environment.NewLine
			                			     )
			                			{
			                				selector.Delete(1);
			                				selector.LineDown(true, 1);
			                			}
			                			selector.GotoLine(startUsingsEditPoint.Line, false);
			                			// codeNs is assigned but never read afterwards.
			                			codeNs = new System.CodeDom.CodeNamespace(elem.FullName);
			                			break;
			                		}
			                	}
			                	
			                	
			                	// Nothing is rewritten when the file has no import statements.
			                	if(startUsingsEditPoint != null)
			                	{
	                				string att = "";
			                		int nCount = importStmts.Count;
			                		IEnumerator<KeyValuePair<string, UsingPart>> elemEnum =
			                			 importStmts.GetEnumerator();
			                		string lastImportNsPrefix = "";
		                			// Each original statement is removed from the code model and
		                			// its text is added back in sorted order as one block.
		                			for (var I = 0; I < nCount; I++)
			                		{
			                			elemEnum.MoveNext();
			                			var elem = elemEnum.Current;
			                			fileCodeModel.Remove(elem.Value.UsingElement);
			                			usingText = elem.Key;
		                				// The prefix is the text up to and including the first
		                				// period, for example "A." for "A.System.Text"; a change
		                				// of prefix between neighbours adds a blank line.
		                				int periodIdx = usingText.IndexOf('.') + 1;
		                				string nsPrefix = usingText.Substring(0, periodIdx);
		                				if(I > 0)
		                				{
		                					att += System.Environment.NewLine;
		                					if(lastImportNsPrefix != nsPrefix && !string.IsNullOrEmpty(lastImportNsPrefix))
		                					{
		                						att += System.Environment.NewLine;
		                					}
		                				}
		                				lastImportNsPrefix = nsPrefix;
			                			att += elem.Value.UsingText;
			                		}
			                		att += System.Environment.NewLine;
		                			// Surrounding line breaks keep the block separated from code
		                			// above and below unless it touches the document boundary.
		                			if(!startUsingsEditPoint.AtStartOfDocument)
		                			{
		                				att = System.Environment.NewLine + att;
		                			}
		                			if(!startUsingsEditPoint.AtEndOfDocument)
		                			{
		                				att += System.Environment.NewLine;
		                			}
			                		startUsingsEditPoint.Insert(att);
			                	}
			                }
						}
						catch(System.Exception ex)
						{
							System.Diagnostics.Debug.WriteLine(string.Format("{0}: Error on Exec [{1}]",
								 "GardeRo.Ix.VsAddins.LocateInSolutionExplorerAddin", 
								 ex.Message));
							throw;
						}
						
						// The command is reported handled only when there is an active document
						// and no exception occurred.
						handled = true;
					}
                }
            }
        }
        
        /// <summary>
        /// Only the C#, VB and J# language names enable the command.
        /// </summary>
        private bool IsSupportedCodeView(string language)
        {
            bool rc = false;
            
            switch(language)
            {
            	case "CSharp":
            	case "VB":
            	case "VJSharp":
            		rc = true;
            		break;
            	default:
            		rc = false;
            		break;
            }
            
            return rc;
        }
        
        private System.Reflection.Assembly ResolveAssemblyEventHandler(Object sender, ResolveEventArgs args)
        {
            // Answers only a request for this add-in's own assembly.
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            return new System.Reflection.AssemblyName(args.Name).Name == assembly.GetName().Name ? assembly : null;
        }

        /// <summary>
        /// One import statement: its namespace, original text and code element, kept so the element
        /// can be removed and its text reinserted.
        /// </summary>
        internal struct UsingPart
        {
        	public string ImportNs;
        	public string UsingText;
        	public CodeElement UsingElement;
        }
    }
}
