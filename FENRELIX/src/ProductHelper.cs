/*
 * Keeps a set of keyed multiplicative factors, each with an expiry time on the World clock, and
 * multiplies them into one value. Adding a key sets its factor, while modifying a key multiplies
 * into it, and both can only push the expiry later. Expired entries still count in getCurrentValue
 * until cleanup runs and removes them.
 */
using System;
using System.Collections.Generic;


namespace FENRELIX
{
  public class ProductHelper
  {
    private class Variable
    {
      public Variable(float value, float duration)
      {
        Value = value;
        ExpirationTime = World.ElapsedTime + duration;
      }

      public float Value { get; set; }
      public float ExpirationTime { get; set; }
    };


    /// <summary>
    /// Factors by key; an empty set yields a product of 1, so 1 acts as the neutral factor
    /// throughout.
    /// </summary>
    private Dictionary<string, Variable> Variables = new Dictionary<string, Variable>();
    private static List<string> ToDelete = new List<string>();



    public ProductHelper()
    {
    }

    public void addVariable(float variable)
    {
      // The key starts at the current count and moves past any key already in use, so a new
      // entry is always added.
      var n = Variables.Count;
      while (Variables.ContainsKey(n.ToString()))
        n++;
      var key = n.ToString();
      addVariable(key, variable, 9999.0f);
    }

    public void addVariable(string key, float value, float duration)
    {
      Variable v = null;
      if (Variables.TryGetValue(key, out v))
      {
        v.Value = value;
        // Math.Max keeps the later expiry: stored 10, now 3, duration 4 gives max(10, 7) = 10.
        v.ExpirationTime = Math.Max(v.ExpirationTime, World.ElapsedTime + duration);
      }
      else
      {
        v = new Variable(value, duration);
        Variables.Add(key, v);
      }
    }

    public void modifyVariable(string key, float value, float duration)
    {
      Variable v = null;
      if (Variables.TryGetValue(key, out v))
      {
        // Factors compound: an existing 2 modified by 0.5 becomes 1.
        v.Value *= value;
        v.ExpirationTime = Math.Max(v.ExpirationTime, World.ElapsedTime + duration);
      }
      else
      {
        // A missing key takes the modifier as-is, the same as multiplying a neutral 1.
        v = new Variable(value, duration);
        Variables.Add(key, v);
      }
    }

    public float getCurrentValue()
    {
      float result = 1.0f;
      // Example: factors 2, 3 and 0.5 give 1 * 2 * 3 * 0.5 = 3.
      foreach (var pair in Variables)
        result *= pair.Value.Value;
      return result;
    }

    public float getVariableValue(string name)
    {
      foreach (var pair in Variables)
      {
        if (pair.Key == name)
          return pair.Value.Value;
      }
      // Unknown names read as the neutral factor 1, not 0.
      return 1.0f;
    }

    public void cleanup()
    {
      //delete the expired variables
      foreach (var pair in Variables)
      {
        if (World.isTimePast(pair.Value.ExpirationTime))
          ToDelete.Add(pair.Key);
      }

      // Removal happens after the first loop because changing a Dictionary while enumerating it
      // throws.
      foreach (var s in ToDelete)
      {
        Variables.Remove(s);
      }

      // Emptied so the next call starts with no leftover keys.
      ToDelete.Clear();
    }

    public void clear()
    {
      Variables.Clear();
    }
  };

}
