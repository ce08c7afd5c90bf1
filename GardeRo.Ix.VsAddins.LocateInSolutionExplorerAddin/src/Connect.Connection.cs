/*
 * When the host connects in UI-setup mode, this registers the add-in's command and puts its button
 * on the code window bar. In every mode it first stores the application and add-in objects, and
 * Exec later reads the application object.
 */
using Extensibility;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;

namespace GardeRo.Ix.VsAddins.LocateInSolutionExplorerAddin
{
	public partial class Connect
	{
		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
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
					// The command's full name is then _className + "." + _commandName.
					_command = commands.AddNamedCommand2(_addInInstance, _commandName, "Locate in Solution Explorer", "Selects the active document in Solution Explorer", true, 59, ref contextGUIDS, (int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled, (int)vsCommandStyle.vsCommandStylePictAndText, vsCommandControlType.vsCommandControlTypeButton);
					// Position 1 puts the button first on the bar. If AddNamedCommand2 throws
					// ArgumentException, AddControl is skipped as well, so a second setup adds no
					// second button.
					_command.AddControl(codeWindowBar, 1);
				}
				catch(System.ArgumentException)
				{
					// The command exists already.
				}
			}
		}

		public void OnDisconnection(ext_DisconnectMode disconnectMode, ref System.Array custom)
		{
		}
	}
}
