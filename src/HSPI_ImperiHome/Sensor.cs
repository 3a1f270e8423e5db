/*
 * Holds the configuration of one sensor entry, tied to one or two HomeSeer device references, and
 * stores it in the SENSORS section of the plugin's ini file under keys "<id>###<field>". Loading
 * rebuilds every sensor and raises the shared id counter, and the DvRef1 setter fills Name and
 * Room from the device unless they are overridden. Units are stored raw: an empty unit falls back
 * to a per-type default from GetDefaultUnit, while "none" means no unit at all. The static helpers
 * tell which types are sensors, how many device references a type needs, and the labels and units
 * for each.
 */
using HomeSeerAPI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace HSPI_ImperiHome
{
    public class Sensor
    {
        /// <summary>
        /// Highest id issued or loaded, shared by all Sensor instances.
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
                // Only a changed reference triggers the lookup, so assigning 0 to a fresh sensor
                // does nothing.
                if (value != m_dvRef1)
                {
                    m_dvRef1 = value;
                    if ((!NameOverride) || (!RoomOverride))
                    {
                        ImperiHomeApp imperiHomeApp = ImperiHomeApp.GetInstance();
                        Scheduler.Classes.DeviceClass dvc = (Scheduler.Classes.DeviceClass)imperiHomeApp.HS.GetDeviceByRef(m_dvRef1);
                        // An unknown reference returns no device and leaves Name and Room as they
                        // were.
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
                        }
                    }
                }
            }
        }
        public int DvRef2 { get; set; }
        /// <summary>
        /// Returns the stored unit, except that "none" gives an empty string and an empty stored
        /// unit gives the type's default; e.g. a DevElectricity sensor with nothing stored reports
        /// "Watt".
        /// </summary>
        public string Unit1
        {
            get
            {
                if (!string.IsNullOrEmpty(m_unit1))
                {
                    return (m_unit1 == "none" ? string.Empty : m_unit1);
                }
                return GetDefaultUnit(1);
            }
            set
            {
                m_unit1 = value;
            }
        }
        /// <summary>
        /// Same rules as Unit1 for the second value, so an empty unit on a DevElectricity sensor
        /// gives "kWh".
        /// </summary>
        public string Unit2
        {
            get
            {
                if (!string.IsNullOrEmpty(m_unit2))
                {
                    return (m_unit2 == "none" ? string.Empty : m_unit2);
                }
                return GetDefaultUnit(2);
            }
            set
            {
                m_unit2 = value;
            }
        }
        /// <summary>
        /// Saved only for DevGenericSensor; loading reads False when the key is absent.
        /// </summary>
        public bool StringStatus { get; set; }
        public bool Graphable1 { get; set; }
        /// <summary>
        /// Raw stored units behind Unit1 and Unit2; SaveToIni writes these, not the resolved
        /// values, so defaults are recomputed from the type on each load.
        /// </summary>
        private string m_unit1 = string.Empty;
        private string m_unit2 = string.Empty;


        // Create ISSensor from id if not null, otherwise generate new id
        public Sensor(int id = 0)
        {
            // Only new sensors (id 0) get a fresh id and the generic type; a sensor built from a
            // stored id keeps the enum's default type until CreateSensorsFromIni sets it.
            if (id == 0)
            {
                ++s_idMax;
                Id = s_idMax;
                Type = ISSDeviceType.DevGenericSensor;
            }
            else
            {
                Id = id;
            }
        }

        // Remove a ISSensor from ini file
        public void DeleteFromIni()
        {
            ImperiHomeApp imperiHomeApp = ImperiHomeApp.GetInstance();
            // Blanks every key SaveToIni may write for this id.
            imperiHomeApp.HS.SaveINISetting("SENSORS", Id + "###" + "type", "", imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("SENSORS", Id + "###" + "name", "", imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("SENSORS", Id + "###" + "room", "", imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("SENSORS", Id + "###" + "dvref1", "", imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("SENSORS", Id + "###" + "dvref2", "", imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("SENSORS", Id + "###" + "unit1", "", imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("SENSORS", Id + "###" + "unit2", "", imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("SENSORS", Id + "###" + "stringstatus", "", imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("SENSORS", Id + "###" + "graphable1", "", imperiHomeApp.IniFile);
        }

        // Save a ISSensor to ini file
        public void SaveToIni()
        {
            ImperiHomeApp imperiHomeApp = ImperiHomeApp.GetInstance();
            imperiHomeApp.HS.SaveINISetting("SENSORS", Id + "###" + "type", Type.ToString(), imperiHomeApp.IniFile);
            if (NameOverride)
            {
                imperiHomeApp.HS.SaveINISetting("SENSORS", Id + "###" + "name", Name, imperiHomeApp.IniFile);
            }
            if (RoomOverride)
            {
                imperiHomeApp.HS.SaveINISetting("SENSORS", Id + "###" + "room", Room, imperiHomeApp.IniFile);
            }
            imperiHomeApp.HS.SaveINISetting("SENSORS", Id + "###" + "dvref1", DvRef1.ToString(), imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("SENSORS", Id + "###" + "dvref2", DvRef2.ToString(), imperiHomeApp.IniFile);
            // Writes the raw units so that an empty value keeps following the type's default and
            // "none" stays explicit.
            imperiHomeApp.HS.SaveINISetting("SENSORS", Id + "###" + "unit1", m_unit1, imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("SENSORS", Id + "###" + "unit2", m_unit2, imperiHomeApp.IniFile);
            // The string-status flag is written only for generic sensors.
            if (Type == ISSDeviceType.DevGenericSensor)
            {
                imperiHomeApp.HS.SaveINISetting("SENSORS", Id + "###" + "stringstatus", StringStatus.ToString(), imperiHomeApp.IniFile);
            }
            imperiHomeApp.HS.SaveINISetting("SENSORS", Id + "###" + "graphable1", Graphable1.ToString(), imperiHomeApp.IniFile);
        }

        // Create all ISSensors known from the ini file
        public static List<Sensor> CreateSensorsFromIni()
        {
            List<Sensor> sensors = new List<Sensor>();
            ImperiHomeApp imperiHomeApp = ImperiHomeApp.GetInstance();
            string[] keys = imperiHomeApp.HS.GetINISection("SENSORS", imperiHomeApp.IniFile).Split('\0');
            List<int> ids = new List<int>();
            foreach (string key in keys)
            {
                if (key.Length > 0)
                {
                    // Entries without "###" after at least one character are skipped; for
                    // "7###unit1" the id is 7, and repeats from the same sensor's other keys are
                    // dropped.
                    int endId = key.IndexOf("###");
                    if (endId > 0)
                    {
                        int id = Convert.ToInt32(key.Substring(0, endId));
                        if (!ids.Contains(id))
                        {
                            ids.Add(id);
                        }
                    }
                }
            }
            foreach (int id in ids)
            {
                Sensor sensor = new Sensor(id);
                // Type falls back to DevGenericSensor when missing; Enum.Parse throws for a name
                // that is not an ISSDeviceType member.
                sensor.Type = (ISSDeviceType) Enum.Parse(typeof(ISSDeviceType), imperiHomeApp.HS.GetINISetting("SENSORS", id + "###" + "type", "DevGenericSensor", imperiHomeApp.IniFile));
                sensor.Name = imperiHomeApp.HS.GetINISetting("SENSORS", id + "###" + "name", string.Empty, imperiHomeApp.IniFile);
                sensor.Room = imperiHomeApp.HS.GetINISetting("SENSORS", id + "###" + "room", string.Empty, imperiHomeApp.IniFile);
                // A stored name or room counts as an override, and the flags are set before DvRef1
                // so its setter fills only the fields that were not loaded.
                sensor.NameOverride = !string.IsNullOrEmpty(sensor.Name);
                sensor.RoomOverride = !string.IsNullOrEmpty(sensor.Room);
                sensor.DvRef1 = Convert.ToInt32(imperiHomeApp.HS.GetINISetting("SENSORS", id + "###" + "dvref1", "0", imperiHomeApp.IniFile));
                sensor.DvRef2 = Convert.ToInt32(imperiHomeApp.HS.GetINISetting("SENSORS", id + "###" + "dvref2", "0", imperiHomeApp.IniFile));
                // The stored text goes into the raw unit; an empty value leaves the type's default
                // in force.
                sensor.Unit1 = imperiHomeApp.HS.GetINISetting("SENSORS", id + "###" + "unit1", string.Empty, imperiHomeApp.IniFile);
                sensor.Unit2 = imperiHomeApp.HS.GetINISetting("SENSORS", id + "###" + "unit2", string.Empty, imperiHomeApp.IniFile);
                sensor.StringStatus = Convert.ToBoolean(imperiHomeApp.HS.GetINISetting("SENSORS", id + "###" + "stringstatus", "False", imperiHomeApp.IniFile));
                sensor.Graphable1 = Convert.ToBoolean(imperiHomeApp.HS.GetINISetting("SENSORS", id + "###" + "graphable1", "False", imperiHomeApp.IniFile));
                sensors.Add(sensor);
                // Keeps later new Sensor() ids above every loaded id.
                s_idMax = Math.Max(id, s_idMax);
            }
            return sensors;
        }

        /// <summary>
        /// True for exactly twelve types; NumberOfDeviceNeeded, GetDeviceLabel and GetDefaultUnit
        /// give special results for subsets of these.
        /// </summary>
        public static bool IsSensor(ISSDeviceType type)
        {
            return
                (type == ISSDeviceType.DevCO2) ||
                (type == ISSDeviceType.DevElectricity) ||
                (type == ISSDeviceType.DevGenericSensor) ||
                (type == ISSDeviceType.DevHygrometry) ||
                (type == ISSDeviceType.DevLuminosity) ||
                (type == ISSDeviceType.DevNoise) ||
                (type == ISSDeviceType.DevPressure) ||
                (type == ISSDeviceType.DevRain) ||
                (type == ISSDeviceType.DevTemperature) ||
                (type == ISSDeviceType.DevTempHygro) ||
                (type == ISSDeviceType.DevUV) ||
                (type == ISSDeviceType.DevWind);
        }

        /// <summary>
        /// Returns 2 for the four two-value types, electricity, rain, TempHygro and wind, and 1 for
        /// every other type.
        /// </summary>
        public static int NumberOfDeviceNeeded(ISSDeviceType type)
        {
            switch (type)
            {
                case ISSDeviceType.DevElectricity:
                case ISSDeviceType.DevRain:
                case ISSDeviceType.DevTempHygro:
                case ISSDeviceType.DevWind:
                    return 2;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Label for value 1 or 2 of the two-value types; index 1 gives the first label and any
        /// other index the second, and single-value types get an empty string.
        /// </summary>
        public string GetDeviceLabel(int index)
        {
            string s = string.Empty;
            switch (Type)
            {
                case ISSDeviceType.DevElectricity:
                    s = (index == 1 ? "Consumption" : "Total consumption");
                    break;
                case ISSDeviceType.DevRain:
                    s = (index == 1 ? "Instant rain value" : "Rain accumulation");
                    break;
                case ISSDeviceType.DevTempHygro:
                    s = (index == 1 ? "Temperature" : "Hygrometry");
                    break;
                case ISSDeviceType.DevWind:
                    s = (index == 1 ? "Wind speed" : "Wind direction");
                    break;
            }
            return s;
        }

        /// <summary>
        /// Default unit by type; for two-value types index 1 picks the first unit and any other
        /// index the second, e.g. DevWind gives "km/h" then "Degrees". DevGenericSensor and
        /// unlisted types get an empty string.
        /// </summary>
        public string GetDefaultUnit(int index)
        {
            string s = string.Empty;
            switch (Type)
            {
                case ISSDeviceType.DevCO2:
                    s = "ppm";
                    break;
                case ISSDeviceType.DevHygrometry:
                    s = "%";
                    break;
                case ISSDeviceType.DevLuminosity:
                    s = "lux";
                    break;
                case ISSDeviceType.DevNoise:
                    s = "dB";
                    break;
                case ISSDeviceType.DevPressure:
                    s = "mbar";
                    break;
                case ISSDeviceType.DevTemperature:
                    s = "°C";
                    break;
                case ISSDeviceType.DevUV:
                    s = "index";
                    break;
                case ISSDeviceType.DevElectricity:
                    s = (index == 1 ? "Watt" : "kWh");
                    break;
                case ISSDeviceType.DevRain:
                    s = (index == 1 ? "mm/h" : "mm");
                    break;
                case ISSDeviceType.DevTempHygro:
                    s = (index == 1 ? "°C" : "%");
                    break;
                case ISSDeviceType.DevWind:
                    s = (index == 1 ? "km/h" : "Degrees");
                    break;
            }
            return s;
        }
    }
}
