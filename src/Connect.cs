namespace SPViewer
{
  using System;
  using Microsoft.VisualStudio.CommandBars;
  using EnvDTE;
  using Extensibility;
  using System.Runtime.InteropServices;
  using System.Xml;

  /// <summary>The object for implementing an Add-in.</summary>
  /// <seealso class='IDTExtensibility2' />
  [GuidAttribute("D49CB87D-EE23-4DB0-A4F9-586E0E5B288C"), ProgId("SPViewer.Connect")]
  public class Connect : IDTExtensibility2, IDTCommandTarget
  {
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

      applicationObject = (_DTE)application;
      addInInstance = (AddIn)addInInst;
      object[] contextGUIDS = new object[] { };

      Commands commands = applicationObject.Commands;
      _CommandBars commandBars = (_CommandBars)applicationObject.CommandBars;

      try
      {
        //Add a command to the Commands collection:
        Command command = commands.AddNamedCommand(addInInstance, "SPViewer", "SPViewer", "SPViewer", true, 55, ref contextGUIDS,
          (int)vsCommandStatus.vsCommandStatusInvisible);

        //Add a control for the command to the code window context menu:
        CommandBar commandBar = commandBars["Code Window"];
        // Position 1 places the item first in the code window context menu.
        command.AddControl(commandBar, 1);
      }
      catch (System.Exception)
      {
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
      if (neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
      {
        // The full name is the ProgId "SPViewer.Connect" plus the command name "SPViewer"
        // registered in OnConnection, so renaming either breaks this match.
        if (commandName == "SPViewer.Connect.SPViewer")
        {
          // Enabled and Supported are flags added together; this applies only when no text is
          // requested, and any other call leaves status as passed in.
          status = vsCommandStatus.vsCommandStatusEnabled + (int)vsCommandStatus.vsCommandStatusSupported;
          return;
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
      // Stays false for other commands or execute options so the IDE can route them elsewhere.
      handled = false;
      if (executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault && commandName == "SPViewer.Connect.SPViewer")
      {
        TextSelection selection = (TextSelection)applicationObject.ActiveDocument.Selection;
        // The selection is used verbatim; selecting "GetOrders" searches for "CREATE Procedure
        // dbo.GetOrders", and an empty selection leaves "CREATE Procedure dbo.".
        string keyword = selection.Text;
        string path = string.Empty;

        string filePath = "C:\\XMLFile.xml";
        try
        {
          using (XmlTextReader reader = new XmlTextReader(filePath))
          {
            // With no resolver, external DTDs and entities in the file are not fetched.
            reader.XmlResolver = null;

            while (reader.Read())
            {
              if (reader.NodeType == XmlNodeType.Text)
              {
                // Each text node overwrites the last, so the search path is the final text node in
                // the file; if the file is missing or unreadable the catch leaves it empty.
                path = reader.Value;
              }
            }
          }
        }
        catch (Exception)
        {
        }

        // Any exception while setting or running this search also falls through to the second
        // search, which sits outside a try, so its failures leave Exec.
        try
        {
          applicationObject.Find.Target = vsFindTarget.vsFindTargetFiles;
          applicationObject.Find.FindWhat = string.Format("CREATE Procedure dbo.{0}", keyword);
          applicationObject.Find.PatternSyntax = vsFindPatternSyntax.vsFindPatternSyntaxLiteral;
          applicationObject.Find.Action = vsFindAction.vsFindActionFind;
          applicationObject.Find.MatchCase = false;
          // Whole-word matching keeps a selected name from matching a longer name that starts with
          // it.
          applicationObject.Find.MatchWholeWord = true;
          applicationObject.Find.SearchPath = path;
          applicationObject.Find.ResultsLocation = vsFindResultsLocation.vsFindResults1;
          applicationObject.Find.FilesOfType = "*.sql";
          applicationObject.Find.SearchSubfolders = true;
          vsFindResult fResult = applicationObject.Find.Execute();
          //Not found: the catch searches again without dbo.
          if (fResult == vsFindResult.vsFindResultNotFound)
          {
            throw new InvalidOperationException();
          }
        }
        catch (Exception)
        {
          // Every setting is assigned again because the first attempt may have thrown before all
          // of them were set.
          applicationObject.Find.Target = vsFindTarget.vsFindTargetFiles;
          applicationObject.Find.FindWhat = string.Format("CREATE Procedure {0}", keyword);
          applicationObject.Find.PatternSyntax = vsFindPatternSyntax.vsFindPatternSyntaxLiteral;
          applicationObject.Find.Action = vsFindAction.vsFindActionFind;
          applicationObject.Find.MatchCase = false;
          applicationObject.Find.MatchWholeWord = true;
          applicationObject.Find.SearchPath = path;
          applicationObject.Find.ResultsLocation = vsFindResultsLocation.vsFindResults1;
          applicationObject.Find.FilesOfType = "*.sql";
          applicationObject.Find.SearchSubfolders = true;
          applicationObject.Find.Execute();
        }

        // The command counts as handled whether or not either search found a match.
        handled = true;
        return;
      }
    }

    private _DTE applicationObject;
    private AddIn addInInstance;
  }
}
