/*
 * Reads a text file of comma-separated key,value lines into a string dictionary and offers lookups
 * with defaults. CompatibilityConfig and Config each lazily create one shared instance from
 * ObsConfig.txt in the working directory. Their named accessors map each setting to a key, and
 * return a fixed default when the key is missing or its value is not a boolean.
 */
namespace ObservatoryLib;
using System;
using ObservatoryLib.Drawing;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Reflection;
public class CompatibilityConfig
{
    public readonly Config Config;
    
    private static CompatibilityConfig _Only;
    public CompatibilityConfig(string filename = "ObsConfig.txt")
    {
      if(File.Exists(filename))
      {
        Config = new Config(filename);
      }
      else
      {
        Config = new Config();
      }
    }
    
    public static CompatibilityConfig Get()
    {
        if (_Only == null) { _Only = new CompatibilityConfig("ObsConfig.txt"); }
        return _Only;
    }
    
    
    #region API

    public bool AllowTransparency() { return Config.BoolValueOf("AllowTransparency", true); }
    /// <summary>
    /// The key is the flag's ToString() text, normally the enum member name; a capability is
    /// allowed unless the file sets it to false.
    /// </summary>
    public bool AllowEnableCap(EnableEnum flag) { string key = flag.ToString(); return Config.BoolValueOf(key, true); }
    public bool ForceSWRender() { return Config.BoolValueOf("ForceSWRender", false); }
    public bool SingleContextCreation() {return Config.BoolValueOf("SingleContextCreation", true);}
    #endregion API
  
}
public class Config
{
    private static Config _Config;

    public const string VERSION = "1.0.1";
    public string GetVersion()
    {
        // Reports the file version of the assembly that contains Viz, which is read separately
        // from the VERSION constant.
        return FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(typeof(Viz)).Location).FileVersion;
    }
    
    
    public static Config Get()
    {
        if (_Config == null) { _Config = new Config("ObsConfig.txt"); }
        return _Config;
    }
    private Dictionary<string, string> _Values = new Dictionary<string, string>();

    public Config() {}
    public Config(string filename)
    {
        // A missing file leaves the dictionary empty, so every lookup returns its default.
        if (!File.Exists(filename)) { return; }
        foreach (var line in File.ReadAllLines(filename))
        {
            var pieces = line.Split(',');
            // Only lines with exactly one comma count: "Key, true" stores Key -> "true", while
            // lines with no comma or several commas are skipped; the key is not trimmed, and a
            // repeated key makes Add throw.
            if (pieces.Length == 2) { _Values.Add(pieces[0], pieces[1].Trim()); }
        }
    }

    
    public string ValueOf(string key, string absent = null)
    {
        if (_Values.ContainsKey(key)) { return _Values[key]; }
        return absent;
    }

    public bool BoolValueOf(string key, bool absent = false)
    {
        if (!_Values.ContainsKey(key)) { return absent; }
        string val = ValueOf(key);
        bool b = false;
        // bool.TryParse accepts "true" or "false" in any letter case; text such as "yes" or "1"
        // falls back to the default.
        return bool.TryParse(val, out b) ? b : absent;
    }

    
    public string SetupDir()                        { return ValueOf("SetupDir"); }
    public bool ThrowOnUnUseUnrecognizedGuid()      { return BoolValueOf("ThrowOnUnUseUnrecognizedGuid", false); }
    public bool SuppressUnrecognizedGuidWarning()   { return BoolValueOf("SuppressUnrecognizedGuidWarning", true); }
    public bool DumpOnCrash()                       { return BoolValueOf("DumpOnCrash", false); }
}
