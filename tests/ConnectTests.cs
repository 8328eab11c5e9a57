namespace SPViewer.Tests
{
  using System;
  using DevEnv;
  using EnvDTE;
  using Xunit;

  /// <summary>The add-in as Visual Studio, here its stand-in, loads it from SPViewer.AddIn.</summary>
  public class ConnectTests
  {
    [Fact]
    public void LoadingPutsTheCommandOnTheCodeWindowOnce()
    {
      Host host = new Host();
      host.Load(AppContext.BaseDirectory);
      host.Load(AppContext.BaseDirectory);
      Assert.Equal(new[] { "SPViewer.Connect.SPViewer" }, host.Bars["Code Window"]);
    }

    [Fact]
    public void OtherCommandsAreLeftAlone()
    {
      Host host = new Host();
      host.Load(AppContext.BaseDirectory);
      IDTCommandTarget target = (IDTCommandTarget)host.AddIns["SPViewer.Connect"].Object;
      vsCommandStatus status = vsCommandStatus.vsCommandStatusInvisible;
      object text = null, varIn = null, varOut = null;
      bool handled = false;
      target.QueryStatus("SPViewer.Connect.Other", vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
      target.Exec("SPViewer.Connect.Other", vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
      Assert.Equal(vsCommandStatus.vsCommandStatusInvisible, status);
      Assert.False(handled);
    }
  }
}
