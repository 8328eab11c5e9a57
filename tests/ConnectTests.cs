namespace SPViewer.Tests
{
  using System;
  using System.IO;
  using System.Linq;
  using DevEnv;
  using EnvDTE;
  using Xunit;

  /// <summary>The add-in as Visual Studio, here its stand-in, loads it from SPViewer.AddIn.</summary>
  public class ConnectTests
  {
    [Fact]
    public void LoadingPutsTheCommandOnTheCodeWindowOnce()
    {
      Host host = new Host(string.Empty);
      host.Load(AppContext.BaseDirectory);
      // Host's command dictionary throws on a name it already holds, so this second Load passes
      // only if the add-in does not add its command again.
      host.Load(AppContext.BaseDirectory);
      Assert.Equal(new[] { "SPViewer.Connect.SPViewer" }, host.Bars["Code Window"]);
    }

    [Fact]
    public void OtherCommandsAreLeftAlone()
    {
      Host host = new Host(string.Empty);
      host.Load(AppContext.BaseDirectory);
      IDTCommandTarget target = (IDTCommandTarget)host.AddIns["SPViewer.Connect"].Object;
      // Invisible is not a value the add-in would answer with, so a status that still holds it
      // shows QueryStatus left the unknown command alone.
      vsCommandStatus status = vsCommandStatus.vsCommandStatusInvisible;
      object text = null, varIn = null, varOut = null;
      bool handled = false;
      target.QueryStatus("SPViewer.Connect.Other", vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
      target.Exec("SPViewer.Connect.Other", vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
      Assert.Equal(vsCommandStatus.vsCommandStatusInvisible, status);
      Assert.False(handled);
    }

    [Fact]
    public void ClickingSPViewerFindsTheScriptsThatCreateTheSelectedProcedure()
    {
      string folder = Directory.CreateTempSubdirectory().FullName;
      Directory.CreateDirectory(Path.Combine(folder, "Old"));
      File.WriteAllText(Path.Combine(folder, "GetUsers.sql"), "CREATE Procedure dbo.GetUsers");
      // The copy in Old differs in case and still must match, so the search has to ignore case and
      // look in subfolders.
      File.WriteAllText(Path.Combine(folder, "Old", "GetUsers.sql"), "create procedure dbo.getusers");
      // GetUsersByRole has a word character after GetUsers, so the whole-word lookahead leaves it
      // out.
      File.WriteAllText(Path.Combine(folder, "GetUsersByRole.sql"), "CREATE Procedure dbo.GetUsersByRole");
      // The same text in a .txt file must not match, so only the .sql file type is searched.
      File.WriteAllText(Path.Combine(folder, "GetUsers.txt"), "CREATE Procedure dbo.GetUsers");
      File.WriteAllText("C:\\XMLFile.xml", "<?xml version=\"1.0\"?><Folder>" + folder + "</Folder>");
      Host host = new Host("GetUsers");
      host.Load(AppContext.BaseDirectory);
      Assert.True(host.Click("SPViewer.Connect.SPViewer"));
      // Ordinal sorting makes the check independent of file enumeration order.
      Assert.Equal(new[]
      {
        Path.Combine(folder, "GetUsers.sql") + "(1): CREATE Procedure dbo.GetUsers",
        Path.Combine(folder, "Old", "GetUsers.sql") + "(1): create procedure dbo.getusers",
      }, host.Results.OrderBy(line => line, StringComparer.Ordinal));
    }

    [Fact]
    public void ClickingSPViewerSearchesWithoutDboThenWithoutSettings()
    {
      string folder = Directory.CreateTempSubdirectory().FullName;
      File.WriteAllText(Path.Combine(folder, "GetOrders.sql"), "CREATE Procedure GetOrders");
      File.WriteAllText("C:\\XMLFile.xml", "<Folder>" + folder + "</Folder>");
      Host host = new Host("GetOrders");
      host.Load(AppContext.BaseDirectory);
      Assert.True(host.Click("SPViewer.Connect.SPViewer"));
      Assert.Equal(new[] { Path.Combine(folder, "GetOrders.sql") + "(1): CREATE Procedure GetOrders" }, host.Results);
      File.Delete("C:\\XMLFile.xml");
      // Only Search clears Results, so an empty list shows Find ran again and found nothing once
      // the settings file was gone.
      Assert.True(host.Click("SPViewer.Connect.SPViewer"));
      Assert.Empty(host.Results);
    }
  }
}
