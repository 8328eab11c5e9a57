// Part of the stand-in for Visual Studio: see Host.cs.
namespace DevEnv
{
  using System;
  using System.Collections.Generic;
  using System.Reflection;

  /// <summary>An automation object: keeps what is set on it and hands every other call to a delegate.</summary>
  public class Automation : DispatchProxy
  {
    /// <summary>Makes an object of interface T with the given property values and the delegate for the rest.</summary>
    public static T Create<T>(Func<string, object[], object> call, params (string Name, object Value)[] values)
    {
      T proxy = Create<T, Automation>();
      Automation automation = (Automation)(object)proxy;
      automation.call = call;
      foreach ((string name, object value) in values)
      {
        automation.values[name] = value;
      }
      return proxy;
    }

    /// <summary>Answers a call made through the interface.</summary>
    protected override object Invoke(MethodInfo method, object[] args)
    {
      if (method.Name.StartsWith("set_") && args.Length == 1)
      {
        values[method.Name.Substring(4)] = args[0];
        return null;
      }
      if (method.Name.StartsWith("get_") && args.Length == 0 && values.TryGetValue(method.Name.Substring(4), out object value))
      {
        return value;
      }
      return call(method.Name, args);
    }

    private readonly Dictionary<string, object> values = new Dictionary<string, object>();
    private Func<string, object[], object> call;
  }
}
