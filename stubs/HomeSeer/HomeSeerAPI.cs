// Plain stand-in for HomeSeer HS3's plug-in API (HomeSeerAPI), not HomeSeer's library: only what the plug-in calls.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace HomeSeerAPI
{
    public interface IHSApplication
    {
        string GetINISetting(string section, string key, string defaultValue, string fileName);
        void SaveINISetting(string section, string key, string value, string fileName);
        string GetINISection(string section, string fileName);
        object GetDeviceByRef(int dvRef);
        object GetDeviceEnumerator();
        int NewDeviceRef(string name);
        void SaveEventsDevices();
        bool DeleteDevice(int dvRef);
        double DeviceValueEx(int dvRef);
        CAPI.CAPIControl[] CAPIGetControl(int dvRef);
        CAPI.CAPIControl[] CAPIGetControlEx(int dvRef, bool singleRangeEntry);
        CAPI.CAPIControl CAPIGetSingleControl(int dvRef, bool singleRangeEntry, string label, bool exactCase, bool contains);
        CAPI.CAPIControl CAPIGetSingleControlByUse(int dvRef, ePairControlUse use);
        CAPI.CAPIControlResponse CAPIControlHandler(CAPI.CAPIControl control);
        CAPI.ICAPIStatus CAPIGetStatus(int dvRef);
        VSVGPairs.VSPair[] DeviceVSP_GetAllStatus(int dvRef);
        strEventData[] Event_Info_All();
        strEventData[] Event_Info_Group(int groupId);
        strEventGroupData[] Event_Group_Info_All();
        bool TriggerEventByRef(int evRef);
        string ReplaceVariables(string text);
        void SpeakProxy(int device, string text, bool wait, string host);
        void WriteLog(string type, string message);
        void RegisterPage(string pageName, string plugInName, string instance);
        void RegisterHelpLink(WebPageDesc link);
        string GetPageHeader(string pageName, string title, string extraMeta, string onBodyLoad, bool hideLinks, bool noHeader);
        string GetPageFooter();
    }

    public interface IAppCallbackAPI
    {
        void Connect(string plugInName, string instance);
        void RegisterEventCB(Enums.HSEvent eventType, string plugInName, string instance);
        void RegisterLink(WebPageDesc link);
        void RegisterConfigLink(WebPageDesc link);
        void RegisterProxySpeakPlug(string plugInName, string instance);
        void UnRegisterProxySpeakPlug(string plugInName, string instance);
    }

    public interface IPlugInAPI
    {
        string Name { get; }
        string InitIO(string comPort);
        void ShutdownIO();
        string GetPagePlugin(string page, string user, int userRights, string queryString);
        string PostBackProc(string page, string data, string user, int userRights);
        void HSEvent(Enums.HSEvent eventType, object[] parms);
        void SpeakIn(int device, string text, bool wait, string host);
        bool HandleAction(strTrigActInfo actInfo);
        string get_ActionName(int actionNumber);
        string ActionBuildUI(string sUnique, strTrigActInfo actInfo);
        bool ActionConfigured(strTrigActInfo actInfo);
        string ActionFormatUI(strTrigActInfo actInfo);
        strMultiReturn ActionProcessPostUI(NameValueCollection postData, strTrigActInfo actInfo);

        public enum enumInterfaceStatus
        {
            OK
        }

        public struct strInterfaceStatus
        {
            public enumInterfaceStatus intStatus;
        }

        public struct strTrigActInfo
        {
            public int UID;
            public int evRef;
            public byte[] DataIn;
        }

        public struct strMultiReturn
        {
            public string sResult;
            public byte[] DataOut;
            public strTrigActInfo TrigActInfo;
        }
    }

    public class Enums
    {
        public enum HSEvent
        {
            CONFIG_CHANGE,
            STRING_CHANGE,
            VALUE_CHANGE
        }

        public enum eCapabilities
        {
            CA_IO = 4
        }

        public enum eRelationship
        {
            Not_Set,
            Standalone,
            Parent_Root,
            Child
        }

        public enum CAPIControlType
        {
            Not_Specified,
            Button,
            ValuesRangeSlider,
            Color_Picker
        }

        public enum dvMISC
        {
            SHOW_VALUES = 0x100
        }
    }

    public enum ConfigChangeType
    {
        DeviceChange,
        EventChange,
        EventGroupChange
    }

    public enum ePairControlUse
    {
        Not_Specified,
        _On,
        _Off,
        _Dim,
        _DoorLock,
        _DoorUnLock
    }

    public struct strEventData
    {
        public int Event_Ref;
        public string Event_Name;
        public int GroupID;
        public DateTime Last_Triggered;
    }

    public struct strEventGroupData
    {
        [JsonProperty("id")]
        public int GroupID;
        [JsonProperty("name")]
        public string GroupName;
    }

    public class WebPageDesc
    {
        public string link;
        public string linktext;
        public string page_title;
        public string plugInName;
        public string plugInInstance;
    }

    public class VSVGPairs
    {
        public enum VSVGPairType
        {
            SingleValue,
            Range
        }

        public class VSPair
        {
            public VSVGPairType PairType { get; set; }
            public double Value { get; set; }
            public string Status { get; set; }

            public string GetPairString(double value)
            {
                // For a range pair this gives only the number in invariant culture, without the
                // prefix, suffix or decimal places HomeSeer's pair applies; a single-value pair
                // gives its Status.
                return PairType == VSVGPairType.Range ? value.ToString(System.Globalization.CultureInfo.InvariantCulture) : Status;
            }
        }
    }

    namespace PlugExtraData
    {
        public class clsPlugExtraData
        {
            private readonly Dictionary<string, object> m_named = new Dictionary<string, object>();

            public object GetNamed(string key)
            {
                return m_named.TryGetValue(key, out var value) ? value : null;
            }

            public bool AddNamed(string key, object value)
            {
                // Overwrites an existing key and always returns true, whereas HomeSeer's AddNamed
                // refuses a key that is already present and returns false.
                m_named[key] = value;
                return true;
            }
        }
    }

    public class DeviceTypeInfo_m
    {
        public class DeviceTypeInfo
        {
            public enum eDeviceAPI
            {
                No_API,
                Plug_In,
                Thermostat
            }

            public enum eDeviceType_Thermostat
            {
                Temperature = 2,
                Mode_Set = 3,
                Fan_Mode_Set = 4,
                Setpoint = 6
            }

            [JsonProperty("api")]
            [JsonConverter(typeof(StringEnumConverter))]
            public eDeviceAPI Device_API { get; set; }
            [JsonProperty("type")]
            public int Device_Type { get; set; }
            [JsonProperty("subtype")]
            public int Device_SubType { get; set; }
        }
    }

    public class CAPI
    {
        public enum CAPIControlResponse
        {
            Indeterminate,
            All_Success,
            Some_Failed,
            All_Failed
        }

        public interface ICAPIStatus
        {
            string Status { get; }
        }

        public class CAPIStatus : ICAPIStatus
        {
            public string Status { get; set; }
        }

        public class ValueRange
        {
            [JsonProperty("start")]
            public double RangeStart { get; set; }
            [JsonProperty("end")]
            public double RangeEnd { get; set; }
        }

        public class CAPIControl
        {
            [JsonIgnore]
            public int Ref { get; set; }
            [JsonProperty("label")]
            public string Label { get; set; }
            [JsonProperty("value")]
            public double ControlValue { get; set; }
            [JsonProperty("use")]
            [JsonConverter(typeof(StringEnumConverter))]
            public ePairControlUse ControlUse { get; set; }
            [JsonProperty("type")]
            [JsonConverter(typeof(StringEnumConverter))]
            public Enums.CAPIControlType ControlType { get; set; }
            [JsonProperty("range")]
            public ValueRange Range { get; set; }
            [JsonIgnore]
            public string ControlString { get; set; }

            public CAPIControl Copy(int dvRef)
            {
                CAPIControl copy = (CAPIControl)MemberwiseClone();
                copy.Ref = dvRef;
                if (Range != null)
                {
                    copy.Range = new ValueRange { RangeStart = Range.RangeStart, RangeEnd = Range.RangeEnd };
                }
                return copy;
            }
        }
    }
}
