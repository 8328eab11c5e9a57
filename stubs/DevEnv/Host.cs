// A stand-in for Visual Studio, the host that loads add-ins: it reads the *.AddIn files beside it,
// loads each add-in with a small automation model (commands, command bars, the selected text, Find)
// and clicks the commands on the code window's context menu, as a user would. No solution is open
// here: Find searches the files under SearchPath only with Target vsFindTargetFiles, and keeps Action
// and ResultsLocation as set.
namespace DevEnv
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Reflection;
  using System.Text.RegularExpressions;
  using System.Xml.Linq;
  using EnvDTE;
  using Extensibility;
  using Microsoft.VisualStudio.CommandBars;

  /// <summary>The host: its automation object, the add-ins it loaded and the commands they made.</summary>
  public class Host
  {
    public Host(string selected)
    {
      TextSelection selection = Automation.Create<TextSelection>(null, ("Text", selected));
      Document document = Automation.Create<Document>(null, ("Selection", selection));
      Find find = Automation.Create<Find>((name, args) => Search());
      Commands commands = Automation.Create<Commands>((name, args) => AddNamedCommand((AddIn)args[0], (string)args[1]));
      _CommandBars bars = Automation.Create<_CommandBars>((name, args) => Bar((string)args[0]));
      dte = Automation.Create<_DTE>(null, ("Commands", commands), ("CommandBars", bars), ("ActiveDocument", document), ("Find", find));
    }

    /// <summary>The commands on each command bar, by bar name.</summary>
    public Dictionary<string, List<string>> Bars { get; } = new Dictionary<string, List<string>>();

    /// <summary>The lines of Find Results 1.</summary>
    public List<string> Results { get; } = new List<string>();

    /// <summary>The loaded add-ins, by ProgID.</summary>
    public Dictionary<string, AddIn> AddIns { get; } = new Dictionary<string, AddIn>();

    /// <summary>Starts Visual Studio in the stand-in with args[0] selected, and clicks each command of the code window.</summary>
    public static void Main(string[] args)
    {
      Host host = new Host(args.Length > 0 ? args[0] : string.Empty);
      host.Load(AppContext.BaseDirectory);
      foreach (string command in host.Bars["Code Window"])
      {
        Console.WriteLine("Code Window > " + command);
        Console.WriteLine("Handled: " + host.Click(command));
      }
      host.Results.ForEach(Console.WriteLine);
      Console.WriteLine("Matching lines: " + host.Results.Count);
      host.Exit();
    }

    /// <summary>Loads and connects each add-in that a *.AddIn file in the folder names.</summary>
    public void Load(string folder)
    {
      XNamespace ns = "http://schemas.microsoft.com/AutomationExtensibility";
      foreach (string file in Directory.GetFiles(folder, "*.AddIn"))
      {
        XElement addin = XDocument.Load(file).Root.Element(ns + "Addin");
        string progId = (string)addin.Element(ns + "FullClassName");
        object instance = Assembly.LoadFrom(Path.Combine(folder, (string)addin.Element(ns + "Assembly"))).CreateInstance(progId);
        AddIn addIn = Automation.Create<AddIn>(null, ("ProgID", progId), ("Object", instance));
        AddIns[progId] = addIn;
        Array custom = new object[0];
        ((IDTExtensibility2)instance).OnConnection(dte, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
        ((IDTExtensibility2)instance).OnStartupComplete(ref custom);
      }
    }

    /// <summary>Clicks a command: asks its add-in for the status, then runs it where it is enabled.</summary>
    public bool Click(string command)
    {
      IDTCommandTarget target = (IDTCommandTarget)AddIns[commands[command]].Object;
      vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
      object text = null, varIn = null, varOut = null;
      bool handled = false;
      target.QueryStatus(command, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
      if ((status & vsCommandStatus.vsCommandStatusEnabled) != 0)
      {
        target.Exec(command, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
      }
      return handled;
    }

    /// <summary>Shuts down: tells each add-in, then disconnects it.</summary>
    public void Exit()
    {
      Array custom = new object[0];
      foreach (AddIn addIn in AddIns.Values)
      {
        ((IDTExtensibility2)addIn.Object).OnBeginShutdown(ref custom);
        ((IDTExtensibility2)addIn.Object).OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
      }
    }

    /// <summary>Makes the command ProgID.name, which must be new, with a control that goes on a bar.</summary>
    private Command AddNamedCommand(AddIn addIn, string name)
    {
      string fullName = addIn.ProgID + "." + name;
      commands.Add(fullName, addIn.ProgID);
      return Automation.Create<Command>((method, args) =>
      {
        Bars[((CommandBar)args[0]).Name].Add(fullName);
        return null;
      }, ("Name", fullName));
    }

    /// <summary>The command bar of that name.</summary>
    private CommandBar Bar(string name)
    {
      Bars.TryAdd(name, new List<string>());
      return Automation.Create<CommandBar>(null, ("Name", name));
    }

    /// <summary>Find's Execute: the lines of the files under SearchPath that hold FindWhat, into Results.</summary>
    private vsFindResult Search()
    {
      Find find = dte.Find;
      Results.Clear();
      if (find.Target != vsFindTarget.vsFindTargetFiles || !Directory.Exists(find.SearchPath))
      {
        return vsFindResult.vsFindResultNotFound;
      }
      string pattern = Regex.Escape(find.FindWhat);
      if (find.MatchWholeWord)
      {
        pattern = @"(?<!\w)" + pattern + @"(?!\w)";
      }
      Regex what = new Regex(pattern, find.MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
      EnumerationOptions options = new EnumerationOptions { RecurseSubdirectories = find.SearchSubfolders, MatchCasing = MatchCasing.CaseInsensitive };
      foreach (string file in Directory.EnumerateFiles(find.SearchPath, find.FilesOfType, options))
      {
        string[] lines = File.ReadAllLines(file);
        for (int i = 0; i < lines.Length; i++)
        {
          if (what.IsMatch(lines[i]))
          {
            Results.Add(file + "(" + (i + 1) + "): " + lines[i]);
          }
        }
      }
      return Results.Count > 0 ? vsFindResult.vsFindResultFound : vsFindResult.vsFindResultNotFound;
    }

    private readonly _DTE dte;
    private readonly Dictionary<string, string> commands = new Dictionary<string, string>();
  }
}
