// A stand-in for Visual Studio, the host that loads add-ins: it reads the *.AddIn files beside it,
// loads each add-in with a small automation model (commands and command bars) and clicks the commands
// on the code window's context menu, as a user would.
namespace DevEnv
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Reflection;
  using System.Xml.Linq;
  using EnvDTE;
  using Extensibility;
  using Microsoft.VisualStudio.CommandBars;

  /// <summary>The host: its automation object, the add-ins it loaded and the commands they made.</summary>
  public class Host
  {
    public Host()
    {
      Commands commands = Automation.Create<Commands>((name, args) => AddNamedCommand((AddIn)args[0], (string)args[1]));
      _CommandBars bars = Automation.Create<_CommandBars>((name, args) => Bar((string)args[0]));
      dte = Automation.Create<_DTE>(null, ("Commands", commands), ("CommandBars", bars));
    }

    /// <summary>The commands on each command bar, by bar name.</summary>
    public Dictionary<string, List<string>> Bars { get; } = new Dictionary<string, List<string>>();

    /// <summary>The loaded add-ins, by ProgID.</summary>
    public Dictionary<string, AddIn> AddIns { get; } = new Dictionary<string, AddIn>();

    /// <summary>Starts Visual Studio in the stand-in: shows the code window's commands and clicks each.</summary>
    public static void Main(string[] args)
    {
      Host host = new Host();
      host.Load(AppContext.BaseDirectory);
      foreach (string command in host.Bars["Code Window"])
      {
        Console.WriteLine("Code Window > " + command);
      }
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
      CommandBarControl control = Automation.Create<CommandBarControl>(null);
      return Automation.Create<Command>((method, args) =>
      {
        Bars[((CommandBar)args[0]).Name].Add(fullName);
        return control;
      }, ("Name", fullName));
    }

    /// <summary>The command bar of that name.</summary>
    private CommandBar Bar(string name)
    {
      Bars.TryAdd(name, new List<string>());
      return Automation.Create<CommandBar>(null, ("Name", name));
    }

    private readonly _DTE dte;
    private readonly Dictionary<string, string> commands = new Dictionary<string, string>();
  }
}
