// Plain stand-in for HomeSeer HS3's device classes (Scheduler.Classes), not HomeSeer's library: only what the plug-in calls.
using System;
using System.Collections.Generic;
using HomeSeerAPI;
using static HomeSeerAPI.CAPI;
using static HomeSeerAPI.DeviceTypeInfo_m;
using HomeSeerAPI.PlugExtraData;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Scheduler.Classes
{
    public class DeviceClass
    {
        [JsonProperty("ref")]
        internal int m_ref;
        [JsonProperty("name")]
        internal string m_name = "";
        [JsonProperty("location")]
        internal string m_location = "";
        [JsonProperty("location2")]
        internal string m_location2 = "";
        [JsonProperty("value")]
        internal double m_value;
        [JsonProperty("string")]
        internal string m_string = "";
        [JsonProperty("lastChange")]
        internal DateTime m_lastChange = DateTime.Now;
        [JsonProperty("deviceType")]
        internal DeviceTypeInfo m_deviceType = new DeviceTypeInfo();
        [JsonProperty("relationship")]
        [JsonConverter(typeof(StringEnumConverter))]
        internal Enums.eRelationship m_relationship = Enums.eRelationship.Standalone;
        [JsonProperty("associated")]
        internal List<int> m_associated = new List<int>();
        [JsonProperty("scaleText")]
        internal string m_scaleText = "";
        [JsonProperty("controls")]
        internal List<CAPIControl> m_controls = new List<CAPIControl>();

        private clsPlugExtraData m_extraData;
        private readonly Dictionary<string, string> m_attributes = new Dictionary<string, string>();

        public int get_Ref(IHSApplication hs) => m_ref;
        public string get_Name(IHSApplication hs) => m_name;
        public string get_Location(IHSApplication hs) => m_location;
        public string get_Location2(IHSApplication hs) => m_location2;
        public double get_devValue(IHSApplication hs) => m_value;
        public string get_devString(IHSApplication hs) => m_string;
        public DateTime get_Last_Change(IHSApplication hs) => m_lastChange;
        public DeviceTypeInfo get_DeviceType_Get(IHSApplication hs) => m_deviceType;
        public Enums.eRelationship get_Relationship(IHSApplication hs) => m_relationship;
        public int[] get_AssociatedDevices(IHSApplication hs) => m_associated.ToArray();
        public string get_ScaleText(IHSApplication hs) => m_scaleText;
        public clsPlugExtraData get_PlugExtraData_Get(IHSApplication hs) => m_extraData;

        public void set_Name(IHSApplication hs, string value) => m_name = value;
        public void set_Location(IHSApplication hs, string value) => m_location = value;
        public void set_Location2(IHSApplication hs, string value) => m_location2 = value;
        public void set_Last_Change(IHSApplication hs, DateTime value) => m_lastChange = value;
        public void set_DeviceType_Set(IHSApplication hs, DeviceTypeInfo value) => m_deviceType = value;
        public void set_Relationship(IHSApplication hs, Enums.eRelationship value) => m_relationship = value;
        public void set_PlugExtraData_Set(IHSApplication hs, clsPlugExtraData value) => m_extraData = value;
        /// <summary>
        /// Address, interface, instance, type string and images are only stored in m_attributes,
        /// which no accessor here reads back, whereas HomeSeer's device class also has getters for
        /// them.
        /// </summary>
        public void set_Address(IHSApplication hs, string value) => m_attributes["address"] = value;
        public void set_Interface(IHSApplication hs, string value) => m_attributes["interface"] = value;
        public void set_InterfaceInstance(IHSApplication hs, string value) => m_attributes["instance"] = value;
        public void set_Device_Type_String(IHSApplication hs, string value) => m_attributes["type"] = value;
        public void set_Image(IHSApplication hs, string value) => m_attributes["image"] = value;
        public void set_ImageLarge(IHSApplication hs, string value) => m_attributes["imagelarge"] = value;
        /// <summary>
        /// Stores only the name of the last flag given, where HomeSeer's MISC_Set adds the flag to
        /// the device's existing MISC bits.
        /// </summary>
        public void MISC_Set(IHSApplication hs, Enums.dvMISC misc) => m_attributes["misc"] = misc.ToString();
        public void AssociatedDevice_Add(IHSApplication hs, int dvRef) => m_associated.Add(dvRef);
        public void AssociatedDevice_ClearAll(IHSApplication hs) => m_associated.Clear();
    }

    public class clsDeviceEnumeration
    {
        private readonly List<DeviceClass> m_devices;
        private int m_next;

        public clsDeviceEnumeration(IEnumerable<DeviceClass> devices)
        {
            m_devices = new List<DeviceClass>(devices);
        }

        public bool Finished => m_next >= m_devices.Count;

        public DeviceClass GetNext()
        {
            return m_devices[m_next++];
        }
    }
}
