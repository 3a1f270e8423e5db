/*
 * Holds the configuration of one security-type device entry and stores it in the SECURITY_DEVICES
 * section of the plugin's ini file under keys "<id>###<field>". It uses the same scheme as the
 * light and sensor entries: a shared id counter raised when loading, a DvRef1 setter that fills
 * Name and Room from the HomeSeer device unless overridden, and save and delete methods that write
 * or blank the same keys. The setter also resets StatusOK and StatusAlarm to 0 and 1, so loading
 * reads those values after DvRef1. IsSecurityDevice tells which device types belong here.
 */
using HomeSeerAPI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace HSPI_ImperiHome
{
    public class SecurityDevice
    {
        /// <summary>
        /// Highest id issued or loaded, shared by all SecurityDevice instances.
        /// </summary>
        private static int s_idMax;

        public int Id { get; set; }
        public ISSDeviceType Type { get; set; }
        public string Name { get; set; }
        public bool NameOverride { get; set; }
        public string Room { get; set; }
        public bool RoomOverride { get; set; }
        private int m_dvRef1;
        public int DvRef1
        {
            get
            {
                return m_dvRef1;
            }
            set
            {
                // Only a changed reference triggers the lookup; with both name and room
                // overridden, no device is fetched.
                if (value != m_dvRef1)
                {
                    m_dvRef1 = value;
                    if ((!NameOverride) || (!RoomOverride))
                    {
                        ImperiHomeApp imperiHomeApp = ImperiHomeApp.GetInstance();
                        Scheduler.Classes.DeviceClass dvc = (Scheduler.Classes.DeviceClass)imperiHomeApp.HS.GetDeviceByRef(m_dvRef1);
                        if (dvc != null)
                        {
                            if (!NameOverride)
                            {
                                Name = dvc.get_Name(null);
                            }
                            if (!RoomOverride)
                            {
                                Room = imperiHomeApp.GetDeviceGroup(dvc);
                            }
                            // Once a device is found the status values go back to 0 for OK and 1
                            // for alarm, discarding any values set earlier.
                            StatusOK = 0D;
                            StatusAlarm = 1D;
                        }
                    }
                }
            }
        }
        public int DvRef2 { get; set; }
        /// <summary>
        /// Device values that count as OK and as alarm; 0 and 1 unless set otherwise.
        /// </summary>
        public double StatusOK { get; set; }
        public double StatusAlarm { get; set; }


        // Create SecurityDevice from id if not null, otherwise generate new id
        public SecurityDevice(int id = 0)
        {
            // Id 0 asks for a fresh id from the shared counter, e.g. 3 becomes 4; any other id is
            // kept and the counter is not touched.
            if (id == 0)
            {
                ++s_idMax;
                Id = s_idMax;
            }
            else
            {
                Id = id;
            }
            // New entries default to a door with OK 0 and alarm 1, the same fallbacks used when
            // loading.
            Type = ISSDeviceType.DevDoor;
            StatusOK = 0D;
            StatusAlarm = 1D;
        }

        // Remove a SecurityDevice from ini file
        public void DeleteFromIni()
        {
            ImperiHomeApp imperiHomeApp = ImperiHomeApp.GetInstance();
            // Blanks each key SaveToIni writes, including the type.
            imperiHomeApp.HS.SaveINISetting("SECURITY_DEVICES", Id + "###" + "type", "", imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("SECURITY_DEVICES", Id + "###" + "name", "", imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("SECURITY_DEVICES", Id + "###" + "room", "", imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("SECURITY_DEVICES", Id + "###" + "dvref1", "", imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("SECURITY_DEVICES", Id + "###" + "dvref2", "", imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("SECURITY_DEVICES", Id + "###" + "statusok", "", imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("SECURITY_DEVICES", Id + "###" + "statusalarm", "", imperiHomeApp.IniFile);
        }

        // Save a SecurityDevice to ini file
        public void SaveToIni()
        {
            ImperiHomeApp imperiHomeApp = ImperiHomeApp.GetInstance();
            // The type is stored by enum name so Enum.Parse can restore it on load.
            imperiHomeApp.HS.SaveINISetting("SECURITY_DEVICES", Id + "###" + "type", Type.ToString(), imperiHomeApp.IniFile);
            if (NameOverride)
            {
                imperiHomeApp.HS.SaveINISetting("SECURITY_DEVICES", Id + "###" + "name", Name, imperiHomeApp.IniFile);
            }
            if (RoomOverride)
            {
                imperiHomeApp.HS.SaveINISetting("SECURITY_DEVICES", Id + "###" + "room", Room, imperiHomeApp.IniFile);
            }
            imperiHomeApp.HS.SaveINISetting("SECURITY_DEVICES", Id + "###" + "dvref1", DvRef1.ToString(), imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("SECURITY_DEVICES", Id + "###" + "dvref2", DvRef2.ToString(), imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("SECURITY_DEVICES", Id + "###" + "statusok", StatusOK.ToString(), imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("SECURITY_DEVICES", Id + "###" + "statusalarm", StatusAlarm.ToString(), imperiHomeApp.IniFile);
        }

        // Create all SecurityDevices known from the ini file
        public static List<SecurityDevice> CreateSecurityDevicesFromIni()
        {
            List<SecurityDevice> securityDevices = new List<SecurityDevice>();
            ImperiHomeApp imperiHomeApp = ImperiHomeApp.GetInstance();
            string[] keys = imperiHomeApp.HS.GetINISection("SECURITY_DEVICES", imperiHomeApp.IniFile).Split('\0');
            List<int> ids = new List<int>();
            foreach (string key in keys)
            {
                if (key.Length > 0)
                {
                    // The id is the text before the first "###", so "2###dvref1" gives 2; each
                    // entry has several keys, so repeats are dropped.
                    int id = Convert.ToInt32(key.Substring(0, key.IndexOf("###")));
                    if (!ids.Contains(id))
                    {
                        ids.Add(id);
                    }
                }
            }
            foreach (int id in ids)
            {
                SecurityDevice securityDevice = new SecurityDevice(id);
                // Type falls back to DevDoor when missing; Enum.Parse throws on a name that is not
                // an ISSDeviceType member.
                securityDevice.Type = (ISSDeviceType)Enum.Parse(typeof(ISSDeviceType), imperiHomeApp.HS.GetINISetting("SECURITY_DEVICES", id + "###" + "type", "DevDoor", imperiHomeApp.IniFile));
                securityDevice.Name = imperiHomeApp.HS.GetINISetting("SECURITY_DEVICES", id + "###" + "name", string.Empty, imperiHomeApp.IniFile);
                securityDevice.Room = imperiHomeApp.HS.GetINISetting("SECURITY_DEVICES", id + "###" + "room", string.Empty, imperiHomeApp.IniFile);
                // Override flags come from whether a name or room was stored and must be set
                // before DvRef1 is assigned.
                securityDevice.NameOverride = !string.IsNullOrEmpty(securityDevice.Name);
                securityDevice.RoomOverride = !string.IsNullOrEmpty(securityDevice.Room);
                securityDevice.DvRef1 = Convert.ToInt32(imperiHomeApp.HS.GetINISetting("SECURITY_DEVICES", id + "###" + "dvref1", "0", imperiHomeApp.IniFile));
                securityDevice.DvRef2 = Convert.ToInt32(imperiHomeApp.HS.GetINISetting("SECURITY_DEVICES", id + "###" + "dvref2", "0", imperiHomeApp.IniFile));
                // This order matters: the DvRef1 setter resets both statuses when it finds the
                // device, so the stored values must be applied after it.
                securityDevice.StatusOK = Convert.ToDouble(imperiHomeApp.HS.GetINISetting("SECURITY_DEVICES", id + "###" + "statusok", "0", imperiHomeApp.IniFile));
                securityDevice.StatusAlarm = Convert.ToDouble(imperiHomeApp.HS.GetINISetting("SECURITY_DEVICES", id + "###" + "statusalarm", "1", imperiHomeApp.IniFile));
                securityDevices.Add(securityDevice);
                // Keeps later new SecurityDevice() ids above every loaded id.
                s_idMax = Math.Max(id, s_idMax);
            }
            return securityDevices;
        }

        /// <summary>
        /// True for exactly five types: CO2 alert, door, flood, motion and smoke.
        /// </summary>
        public static bool IsSecurityDevice(ISSDeviceType type)
        {
            return
                (type == ISSDeviceType.DevCO2Alert) ||
                (type == ISSDeviceType.DevDoor) ||
                (type == ISSDeviceType.DevFlood) ||
                (type == ISSDeviceType.DevMotion) ||
                (type == ISSDeviceType.DevSmoke);
        }
    }
}
