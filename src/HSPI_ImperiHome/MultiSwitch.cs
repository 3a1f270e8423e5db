/*
 * Keeps an entry that points at one HomeSeer device by reference, with a name and room either
 * taken from that device or overridden, plus a set of control values to hide. Entries persist in
 * the multi-switch INI section under the keys "<id>###name", "###room", "###dvref" and
 * "###hidden". The loader rebuilds entries from those keys, SaveToIni writes them and
 * DeleteFromIni blanks them. New ids come from a static counter that loading raises to the highest
 * stored id, so loading should come before any entry is made without an id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace HSPI_ImperiHome
{
    public class MultiSwitch
    {
        /// <summary>
        /// Shared by all instances: the highest id handed out or loaded so far.
        /// </summary>
        private static int s_idMax;
        private int m_dvRef;

        public int Id { get; set; }
        public ISSDeviceType Type { get; set; }
        public string Name { get; set; }
        public bool NameOverride { get; set; }
        public string Room { get; set; }
        public bool RoomOverride { get; set; }
        public HashSet<double> HiddenControls { get; } = new HashSet<double>();

        public int DvRef
        {
            get
            {
                return m_dvRef;
            }
            set
            {
                // Only a change of reference refreshes the name and room; assigning the same
                // reference again leaves them as they are, even if the device was renamed.
                if (value != m_dvRef)
                {
                    m_dvRef = value;
                    if (!NameOverride || !RoomOverride)
                    {
                        ImperiHomeApp app = ImperiHomeApp.GetInstance();
                        Scheduler.Classes.DeviceClass dv = (Scheduler.Classes.DeviceClass)app.HS.GetDeviceByRef(m_dvRef);
                        // For an unknown reference, such as the default 0, no device is found and
                        // Name and Room keep their previous values.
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

        // Create MultiSwitch from id if not null, otherwise generate new id
        public MultiSwitch(int id = 0)
        {
            // Id 0 means a new entry: after loading ids 3 and 7, s_idMax is 7, so the next new
            // MultiSwitch gets 8.
            if (id == 0)
            {
                s_idMax++;
                Id = s_idMax;
            }
            else
            {
                Id = id;
            }
            Type = ISSDeviceType.DevMultiSwitch;
        }

        public bool IsControlHidden(double ctrlValue)
        {
            return HiddenControls.Contains(ctrlValue);
        }

        // Remove a MultiSwitch from ini file
        public void DeleteFromIni()
        {
            ImperiHomeApp app = ImperiHomeApp.GetInstance();
            app.HS.SaveINISetting(ImperiHomeApp.INI_SECTION_MULTI_SWITCH, Id + "###name", "", app.IniFile);
            app.HS.SaveINISetting(ImperiHomeApp.INI_SECTION_MULTI_SWITCH, Id + "###room", "", app.IniFile);
            app.HS.SaveINISetting(ImperiHomeApp.INI_SECTION_MULTI_SWITCH, Id + "###dvref", "", app.IniFile);
            app.HS.SaveINISetting(ImperiHomeApp.INI_SECTION_MULTI_SWITCH, Id + "###hidden", "", app.IniFile);
        }

        // Save a MultiSwitch to ini file
        public void SaveToIni()
        {
            ImperiHomeApp app = ImperiHomeApp.GetInstance();
            // Name and room are stored only when overridden; otherwise they are taken from the
            // device again when the entry is loaded.
            if (NameOverride)
            {
                app.HS.SaveINISetting(ImperiHomeApp.INI_SECTION_MULTI_SWITCH, Id + "###name", Name, app.IniFile);
            }
            if (RoomOverride)
            {
                app.HS.SaveINISetting(ImperiHomeApp.INI_SECTION_MULTI_SWITCH, Id + "###room", Room, app.IniFile);
            }
            app.HS.SaveINISetting(ImperiHomeApp.INI_SECTION_MULTI_SWITCH, Id + "###dvref", DvRef.ToString(), app.IniFile);
            // Invariant culture keeps the decimal point a period (0.5, not 0,5), so it cannot
            // clash with the comma that separates the values.
            app.HS.SaveINISetting(ImperiHomeApp.INI_SECTION_MULTI_SWITCH, Id + "###hidden", string.Join(",", HiddenControls.Select(v => v.ToString(CultureInfo.InvariantCulture))), app.IniFile);
        }

        // Create all MultiSwitchs known from the ini file
        public static List<MultiSwitch> CreateMultiSwitchsFromIni()
        {
            List<MultiSwitch> multiSwitchs = new List<MultiSwitch>();
            ImperiHomeApp app = ImperiHomeApp.GetInstance();
            // The section's entries are split on null characters, and only the part before "###"
            // is used.
            string[] keys = app.HS.GetINISection(ImperiHomeApp.INI_SECTION_MULTI_SWITCH, app.IniFile).Split('\0');
            List<int> ids = new List<int>();
            foreach (string key in keys)
            {
                if (key.Length > 0)
                {
                    // "12###dvref=345" gives id 12; an entry without "###" makes Substring throw,
                    // which ends the whole load.
                    int id = Convert.ToInt32(key.Substring(0, key.IndexOf("###")));
                    // Each id is listed once, even though up to four of its keys are stored.
                    if (!ids.Contains(id))
                    {
                        ids.Add(id);
                    }
                }
            }
            foreach (int id in ids)
            {
                MultiSwitch multiSwitch = new MultiSwitch(id);
                multiSwitch.Name = app.HS.GetINISetting(ImperiHomeApp.INI_SECTION_MULTI_SWITCH, id + "###name", "", app.IniFile);
                multiSwitch.Room = app.HS.GetINISetting(ImperiHomeApp.INI_SECTION_MULTI_SWITCH, id + "###room", "", app.IniFile);
                multiSwitch.NameOverride = !String.IsNullOrEmpty(multiSwitch.Name);
                multiSwitch.RoomOverride = !String.IsNullOrEmpty(multiSwitch.Room);
                // NameOverride and RoomOverride are set before DvRef so that its setter fills from
                // the device only the fields that have no stored override.
                multiSwitch.DvRef = Convert.ToInt32(app.HS.GetINISetting(ImperiHomeApp.INI_SECTION_MULTI_SWITCH, id + "###dvref", "0", app.IniFile));
                foreach (string hidden in app.HS.GetINISetting(ImperiHomeApp.INI_SECTION_MULTI_SWITCH, id + "###hidden", "", app.IniFile).Split(','))
                {
                    if (hidden.Length > 0)
                    {
                        multiSwitch.HiddenControls.Add(Convert.ToDouble(hidden, CultureInfo.InvariantCulture));
                    }
                }
                multiSwitchs.Add(multiSwitch);
                // Keeps later new ids above every loaded one.
                s_idMax = Math.Max(id, s_idMax);
            }
            return multiSwitchs;
        }
    }
}
