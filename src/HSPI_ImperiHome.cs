/*
 * Holds three separate helpers. The first is a shutter record stored in the plugin INI file under
 * the SHUTTERS section, using keys of the form "<id>###<field>". The second is a set of
 * event-trigger handlers that keep a folder setting as an ASCII, URL-encoded query string in the
 * trigger's DataIn. The third is a set of linear scale conversions. Shutter ids come from a static
 * counter that CreateShuttersFromIni raises after loading. TriggerProcessPostUI writes the trigger
 * data that the build, format, configured and folder methods parse back by matching the key
 * "folder_" plus the trigger UID.
 */
using System;
using System.Collections.Generic;
using System.Text;
using HomeSeerAPI;
using Scheduler;
using Scheduler.Classes;
using System.Collections.Specialized;
using System.Data.SqlTypes;
using System.Data.SQLite;
using System.Data;
using HSCF;
using Newtonsoft.Json;
using ColorMine;
using ColorMine.ColorSpaces;

namespace HSPI_ImperiHome
{
  public class Shutter
  {   
    /// <summary>
    /// Sentinel for a control value that has not been configured. All four Ctrl properties start at
    /// it, and CreateShuttersFromIni uses its string form as the default for missing keys.
    /// </summary>
    public const double UNKNOWN_CTRL = -9999.999;
    /// <summary>
    /// Highest id handed out or loaded so far, shared by every Shutter instance.
    /// </summary>
    private static int s_idMax = 0;
    private int m_dvRef;

    public int Id { get; set; }
    public ISSDeviceType Type { get; set; }
    public string Name { get; set; }
    public bool NameOverride { get; set; }
    public string Room { get; set; }
    public bool RoomOverride { get; set; }
    public double CtrlOpen { get; set; }
    public double CtrlClose { get; set; }
    public double CtrlStop { get; set; }
    public double CtrlSetLevel { get; set; }

    public int DvRef
    {
      get
      {
        return m_dvRef;
      }
      set
      {
        // Only a changed reference triggers a device lookup. Assigning 0 to a new shutter, whose
        // field is already 0, does nothing.
        if (value != m_dvRef)
        {
          m_dvRef = value;
          // The lookup is skipped when both name and room are overridden. If the device is not
          // found, Name and Room keep their current values.
          if (!NameOverride || !RoomOverride)
          {
            ImperiHomeApp app = ImperiHomeApp.GetInstance();
            DeviceClass dv = (DeviceClass)app.HS.GetDeviceByRef(m_dvRef);
            if (dv != null)
            {
              if (!NameOverride)
              {
                Name = dv.get_Name(null);
              }
              if (!RoomOverride)
              {
                Room = app.GetDeviceGroup(dv);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// An id of 0 allocates a new one: with s_idMax at 3 the shutter gets 4. A non-zero id is used
    /// as given and leaves s_idMax unchanged.
    /// </summary>
    public Shutter(int id = 0)
    {
      if (id == 0)
      {
        s_idMax++;
        Id = s_idMax;
      }
      else
      {
        Id = id;
      }
      Type = ISSDeviceType.DevShutter;
      CtrlOpen = UNKNOWN_CTRL;
      CtrlClose = UNKNOWN_CTRL;
      CtrlStop = UNKNOWN_CTRL;
      CtrlSetLevel = UNKNOWN_CTRL;
    }

    /// <summary>
    /// Writes an empty string to each of the seven keys rather than removing them.
    /// </summary>
    public void DeleteFromIni()
    {
      ImperiHomeApp app = ImperiHomeApp.GetInstance();
      app.HS.SaveINISetting("SHUTTERS", this.Id + "###name", "", app.IniFile);
      app.HS.SaveINISetting("SHUTTERS", this.Id + "###room", "", app.IniFile);
      app.HS.SaveINISetting("SHUTTERS", this.Id + "###dvref", "", app.IniFile);
      app.HS.SaveINISetting("SHUTTERS", this.Id + "###open", "", app.IniFile);
      app.HS.SaveINISetting("SHUTTERS", this.Id + "###close", "", app.IniFile);
      app.HS.SaveINISetting("SHUTTERS", this.Id + "###stop", "", app.IniFile);
      app.HS.SaveINISetting("SHUTTERS", this.Id + "###setlevel", "", app.IniFile);
    }

    /// <summary>
    /// Name and Room are written only when overridden, so a shutter without overrides takes them
    /// from its device again on load.
    /// </summary>
    public void SaveToIni()
    {
      ImperiHomeApp app = ImperiHomeApp.GetInstance();
      if (NameOverride)
      {
        app.HS.SaveINISetting("SHUTTERS", Id + "###name", Name, app.IniFile);
      }
      if (RoomOverride)
      {
        app.HS.SaveINISetting("SHUTTERS", Id + "###room", Room, app.IniFile);
      }
      app.HS.SaveINISetting("SHUTTERS", Id + "###dvref", DvRef.ToString(), app.IniFile);
      app.HS.SaveINISetting("SHUTTERS", Id + "###open", CtrlOpen.ToString(), app.IniFile);
      app.HS.SaveINISetting("SHUTTERS", Id + "###close", CtrlClose.ToString(), app.IniFile);
      app.HS.SaveINISetting("SHUTTERS", Id + "###stop", CtrlStop.ToString(), app.IniFile);
      app.HS.SaveINISetting("SHUTTERS", Id + "###setlevel", CtrlSetLevel.ToString(), app.IniFile);
    }

    public static List<Shutter> CreateShuttersFromIni()
    {
      List<Shutter> shutters = new List<Shutter>();
      ImperiHomeApp app = ImperiHomeApp.GetInstance();
      // Entries come back separated by NUL characters, and empty pieces from the split are
      // skipped. The text before "###" is parsed as the id, so a key starting "4###open" gives 4.
      string[] keys = app.HS.GetINISection("SHUTTERS", app.IniFile).Split('\x0');
      List<int> shutterIds = new List<int>();
      foreach (string key in keys)
      {
        if (key.Length > 0)
        {
          int id = Convert.ToInt32(key.Substring(0, key.IndexOf("###")));
          // A shutter has up to seven keys, so each id is kept once.
          if (!shutterIds.Contains(id))
          {
            shutterIds.Add(id);
          }
        }
      }
      foreach (int id in shutterIds)
      {
        Shutter shutter = new Shutter(id);
        shutter.Name = app.HS.GetINISetting("SHUTTERS", id + "###name", "", app.IniFile);
        shutter.Room = app.HS.GetINISetting("SHUTTERS", id + "###room", "", app.IniFile);
        // An override counts as on exactly when SaveToIni stored a non-empty value.
        shutter.NameOverride = !String.IsNullOrEmpty(shutter.Name);
        shutter.RoomOverride = !String.IsNullOrEmpty(shutter.Room);
        // DvRef must be set after the override flags are known. Setting it earlier would fill the
        // name from the device with the flags still false, and the INI read would then blank it.
        shutter.DvRef = Convert.ToInt32(app.HS.GetINISetting("SHUTTERS", id + "###dvref", "0", app.IniFile));
        shutter.CtrlOpen = Convert.ToDouble(app.HS.GetINISetting("SHUTTERS", id + "###open", UNKNOWN_CTRL.ToString(), app.IniFile));
        shutter.CtrlClose = Convert.ToDouble(app.HS.GetINISetting("SHUTTERS", id + "###close", UNKNOWN_CTRL.ToString(), app.IniFile));
        shutter.CtrlStop = Convert.ToDouble(app.HS.GetINISetting("SHUTTERS", id + "###stop", UNKNOWN_CTRL.ToString(), app.IniFile));
        shutter.CtrlSetLevel = Convert.ToDouble(app.HS.GetINISetting("SHUTTERS", id + "###setlevel", UNKNOWN_CTRL.ToString(), app.IniFile));
        shutters.Add(shutter);
        // Raises the counter so a later new Shutter() cannot reuse a loaded id.
        s_idMax = Math.Max(id, s_idMax);
      }
      return shutters;
    }

  }

  public class Triggers
  {
    const string PAGENAME = "Events";

    public int TriggerCount => 0;

    /// <summary>
    /// triggerNumber is ignored. The instance name is appended only when it is non-empty.
    /// </summary>
    public string get_TriggerName(int triggerNumber)
    {
      ImperiHomeApp app = ImperiHomeApp.GetInstance();
      string res = "ImperiHome Trigger";
      if (app.Instance != "")
      {
        res += " - " + app.Instance;
      }
      return res;
    }

    public string TriggerBuildUI(string sUnique, IPlugInAPI.strTrigActInfo trigInfo)
    {
      StringBuilder stb = new StringBuilder();
      // The control id combines the trigger UID with sUnique, and existing DataIn is searched for
      // that exact key to prefill the text box.
      string sid = trigInfo.UID.ToString() + sUnique;
      string folder = "/Public/Nest/Triggers";
      if (trigInfo.DataIn != null)
      {
        NameValueCollection parts = System.Web.HttpUtility.ParseQueryString(System.Text.Encoding.ASCII.GetString(trigInfo.DataIn));
        foreach (string key in parts.AllKeys)
        {
          if (key.Equals("folder_" + sid))
          {
            folder = parts[key];
          }
        }
      }
      clsJQuery.jqTextBox txt = new clsJQuery.jqTextBox("folder_" + sid, "text", folder, PAGENAME, 60, true);
      stb.Append("Dropbox folder: ");
      stb.Append(txt.Build());
      return stb.ToString();
    }

    public string TriggerFormatUI(IPlugInAPI.strTrigActInfo trigInfo)
    {
      if (trigInfo.DataIn == null) { return "Error, trigInfo.DataIn is null"; }
      string sid = trigInfo.UID.ToString();
      string folder = "";
      NameValueCollection parts = System.Web.HttpUtility.ParseQueryString(System.Text.Encoding.ASCII.GetString(trigInfo.DataIn));
      foreach (string key in parts.AllKeys)
      {
        // The match is by prefix because the stored key carries the sUnique suffix after the UID.
        // If several keys match, the last one wins.
        if (key.StartsWith("folder_" + sid))
        {
          folder = parts[key];
        }
      }
      return "Nest Trigger" + "<br>" +
        "Dropbox folder: " + folder;
    }

    /// <summary>
    /// An empty post returns DataIn unchanged. Otherwise every posted key is joined as
    /// key=URL-encoded value with "&amp;", and the result replaces the previous data completely.
    /// For example, folder_5x with value "a b" becomes "folder_5x=a+b".
    /// </summary>
    public IPlugInAPI.strMultiReturn TriggerProcessPostUI(System.Collections.Specialized.NameValueCollection postData, IPlugInAPI.strTrigActInfo trigInfoIN)
    {
      IPlugInAPI.strMultiReturn ret = new IPlugInAPI.strMultiReturn();
      ret.sResult = "";
      ret.DataOut = trigInfoIN.DataIn;
      ret.TrigActInfo = trigInfoIN;

      if (postData == null || postData.Count < 1) { return ret; }
      string s = "";
      foreach (string k in postData.AllKeys)
      {
        if (s != "") s += "&";
        s += k + "=" + System.Web.HttpUtility.UrlEncode(postData[k]);
      }
      ret.DataOut = System.Text.Encoding.ASCII.GetBytes(s);
      return ret;
    }

    public bool TriggerReferencesDevice(IPlugInAPI.strTrigActInfo trigInfo, int dvRef)
    {
      return false;
    }

    public int get_SubTriggerCount(int triggerNumber)
    {
      return 0;
    }

    public string get_SubTriggerName(int triggerNumber, int subTriggerNumber)
    {
      return "";
    }

    /// <summary>
    /// A trigger counts as configured only when a matching folder key has a non-empty value.
    /// </summary>
    public bool get_TriggerConfigured(IPlugInAPI.strTrigActInfo trigInfo)
    {
      if (trigInfo.DataIn == null) return false;
      string sid = trigInfo.UID.ToString();
      string folder = "";
      NameValueCollection parts = System.Web.HttpUtility.ParseQueryString(System.Text.Encoding.ASCII.GetString(trigInfo.DataIn));
      foreach (string key in parts.AllKeys)
      {
        if (key.StartsWith("folder_" + sid))
        {
          folder = parts[key];
        }
      }
      if (folder == "") { return false; }
      return true;
    }

    public string GetFolderFromTrigger(IPlugInAPI.strTrigActInfo trigInfo)
    {
      string sid = trigInfo.UID.ToString();
      string folder = "";
      NameValueCollection parts = System.Web.HttpUtility.ParseQueryString(System.Text.Encoding.ASCII.GetString(trigInfo.DataIn));
      foreach (string key in parts.AllKeys)
      {
        if (key.StartsWith("folder_" + sid))
        {
          folder = parts[key];
        }
      }
      // The folder is normalised for comparison, so " /A/B " becomes "/a/b".
      return folder.Trim().ToLower();
    }

  }

  class Util
  {
    /// <summary>
    /// Returns milliseconds, not seconds, since the Unix epoch. ConvertTimeToUtc treats a DateTime
    /// of Unspecified kind as local time. One second past the epoch in UTC gives 1000.
    /// </summary>
    static public double DateTimeToUnixTimestamp(DateTime dateTime)
    {
      return (System.TimeZoneInfo.ConvertTimeToUtc(dateTime) - new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc)).TotalMilliseconds;
    }

    static public string RemoveNonAlphanum(string str)
    {
      // Keeps only ASCII letters, digits and underscore, so "Living Room-1" becomes "LivingRoom1".
      System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9_]");
      return rgx.Replace(str, "");
    }

    /// <summary>
    /// Maps linearly onto 0–100 and rounds half to even, so 50 on a 0..200 scale gives 25. A
    /// reversed or empty scale returns the value unchanged, and nothing is clamped.
    /// </summary>
    static public int CustomScaleValueToPercent(int value, int scaleStart, int scaleEnd)
    {
      if (scaleEnd > scaleStart)
        return Convert.ToInt32(Math.Round(((double)(value - scaleStart) * 100) / (scaleEnd - scaleStart)));
      else
        return value;
    }

    /// <summary>
    /// Inverse of CustomScaleValueToPercent: 25 percent on a 10..110 scale gives 35.
    /// </summary>
    static public int PercentToCustomScaleValue(int pctValue, int scaleStart, int scaleEnd)
    {
      if (scaleEnd > scaleStart)
        return Convert.ToInt32(Math.Round(scaleStart + pctValue * (scaleEnd - scaleStart) / 100d));
      else
        return pctValue;
    }

    /// <summary>
    /// Maps onto 0–255 as two uppercase hex digits. The product is computed in int before the
    /// division, so 50 on 0..100 gives 127.5, which rounds to 128, or "80".
    /// </summary>
    static public string CustomScaleValueToHex(int value, int scaleStart, int scaleEnd)
    {
      if (scaleEnd > scaleStart)
        return Convert.ToInt32(Math.Round((double)((value - scaleStart) * 255) / (scaleEnd - scaleStart))).ToString("X2");
      else
        return "00";
    }

    /// <summary>
    /// Inverse of CustomScaleValueToHex: "80" on 0..100 gives 128 × 100 / 255 ≈ 50.2, which rounds
    /// to 50.
    /// </summary>
    static public int HexToCustomScaleValue(string hex, int scaleStart, int scaleEnd)
    {
      if (scaleEnd > scaleStart)
        return Convert.ToInt32(Math.Round(scaleStart + Convert.ToInt32(hex, 16) * (scaleEnd - scaleStart) / 255d));
      else
        return 0;
    }

    /// <summary>
    /// General linear remap with no clamping, applied only when both ranges increase. For example,
    /// 5 mapped from 0..10 to 100..200 gives 150.
    /// </summary>
    static public double ScaleValue(double value, double scaleStartIn, double scaleEndIn, double scaleStartOut, double scaleEndOut)
    {
      if (scaleEndIn > scaleStartIn && scaleEndOut > scaleStartOut)
        return ((value - scaleStartIn) * (scaleEndOut - scaleStartOut) / (scaleEndIn - scaleStartIn)) + scaleStartOut;
      else
        return value;
    }
  }
}
