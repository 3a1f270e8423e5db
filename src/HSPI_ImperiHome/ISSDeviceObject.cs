/*
 * Builds the JSON-serializable device descriptions the plugin reports for cameras and HomeSeer
 * devices, and carries out setStatus and setLevel actions on the HomeSeer device behind them.
 * FromCamera and FromDevice are static factories that fill id, name, room, type and the @params
 * list; each logs any exception and then returns null. FromDevice stores the HomeSeer DeviceClass
 * in the non-serialized Device property, which SetStatus and SetLevel read when DoAction
 * dispatches a command. Camera objects leave Device null, so actions on them return an error
 * response. Thermostat devices are passed to ISSDeviceThermostat.FromDevice, whose result replaces
 * any switch or dimmer object built earlier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Data.SQLite;


using System.Drawing.Imaging;

using Microsoft.Win32;
using System.Xml.Serialization;

using Scheduler;
using Scheduler.Classes;

using HomeSeerAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.ComponentModel;

using System.Globalization;


namespace HSPI_ImperiHome
{
    /// <summary>
    /// A device entry as serialized for the client, plus a link to the HomeSeer device it was built
    /// from.
    /// </summary>
    public class ISSDeviceObject
    {
        /// <summary>
        /// Set by the factories with a prefix: "C" plus the camera id, or "D" plus the HomeSeer
        /// device reference.
        /// </summary>
        public string id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Set to "L" followed by the camera room or the HomeSeer device group.
        /// </summary>
        public string room { get; set; }

        /// <summary>
        /// Json.NET gives members without an explicit Order the value -1, so Order 1 writes params
        /// after id, name, room and type. The @ is needed because params is a C# keyword.
        /// </summary>
        [JsonProperty(Order = 1)]
        public List<ISSParamObject> @params = new List<ISSParamObject>();
        [JsonConverter(typeof(StringEnumConverter))]
        public ISSDeviceType type { get; set; }
        /// <summary>
        /// Excluded from JSON and only set by FromDevice; SetStatus and SetLevel refuse to act
        /// while it is null.
        /// </summary>
        [JsonIgnore]
        public DeviceClass Device { get; set; }

        // Add new camera device from camera
        public static ISSDeviceObject FromCamera(Camera cam)
        {
            ISSDeviceObject res = null;

            try
            {
                // A camera with Id 3 becomes "C3", which cannot collide with HomeSeer devices
                // prefixed "D".
                res = new ISSDeviceObject();
                res.id = "C" + cam.Id;
                res.name = cam.Name;
                res.room = "L" + cam.Room;
                res.type = ISSDeviceType.DevCamera;
				
				string localJpegUrl = cam.LocalJpegUrl;
                string localMjpegUrl = cam.LocalMjpegUrl;
                string remoteJpegUrl = cam.RemoteJpegUrl;
                string remoteMjpegUrl = cam.RemoteMjpegUrl;

				// Credentials are embedded only when Login is non-empty and Password is non-empty
				// after trimming. The trimmed password is what gets inserted.
				if (!string.IsNullOrEmpty(cam.Login) && !string.IsNullOrEmpty(cam.Password.Trim()))
                {
                    string loginToInsert        = string.Format("{0}:{1}@", cam.Login, cam.Password.Trim());

                    int idx = 0;

                    // Index idx + 3 is the position just after "://". A URL with no scheme,
                    // including an empty one, gives -1 and is left unchanged.
                    if ( (idx = localJpegUrl.IndexOf("://")) > 0)
                    {
                        localJpegUrl = localJpegUrl.Insert(idx + 3, loginToInsert);
                    }

                    if ( (idx = localMjpegUrl.IndexOf("://")) > 0)
                    {
                        localMjpegUrl = localMjpegUrl.Insert(idx + 3, loginToInsert);
                    }

                    if ( (idx = remoteJpegUrl.IndexOf("://")) > 0)
                    {
                        remoteJpegUrl = remoteJpegUrl.Insert(idx + 3, loginToInsert);
                    }

                    if ( (idx = remoteMjpegUrl.IndexOf("://")) > 0)
                    {
                        remoteMjpegUrl = remoteMjpegUrl.Insert(idx + 3, loginToInsert);
                    }
                }

                // Only non-empty URLs become params, so a camera can carry anywhere from zero to
                // four URL entries.
                if (!string.IsNullOrEmpty(localJpegUrl))
                {
                    res.@params.Add(new ISSParamObject { key = "localjpegurl", value = localJpegUrl });
                }
                if (!string.IsNullOrEmpty(localMjpegUrl))
                {
                    res.@params.Add(new ISSParamObject { key = "localmjpegurl", value = localMjpegUrl });
                }
                if (!string.IsNullOrEmpty(remoteJpegUrl))
                {
                    res.@params.Add(new ISSParamObject { key = "remotejpegurl", value = remoteJpegUrl });
                }
                if (!string.IsNullOrEmpty(remoteMjpegUrl))
                {
                    res.@params.Add(new ISSParamObject { key = "remotemjpegurl", value = remoteMjpegUrl });
                }
            }
            catch(Exception e)
            {
                // On any failure the caller receives null rather than a partly filled object.
                Logger.LogError(e.ToString());
                res = null;
            }

            return res;
        }

        // Add new device from HS
        public static ISSDeviceObject FromDevice(DeviceClass dev)
        {
            ISSDeviceObject res = null;
            try
            {
                // Every device property is read once up front, so the branches below compare
                // against the same snapshot of the value.
                var hs = ImperiHomeApp.GetInstance().HS;
                string devGroup = ImperiHomeApp.GetInstance().GetDeviceGroup(dev);
                string devName = dev.get_Name(hs);
                int devRef = dev.get_Ref(hs);
                double devValue = dev.get_devValue(hs);
                var deviceType = dev.get_DeviceType_Get(hs);
                var devRelationship = dev.get_Relationship(hs);

                // Each lookup may return null. The pattern of non-null controls decides whether
                // the device becomes a switch, dimmer or lock.
                var controlOn   = hs.CAPIGetSingleControlByUse(devRef, ePairControlUse._On);
                var controlOff  = hs.CAPIGetSingleControlByUse(devRef, ePairControlUse._Off);
                var controlDim  = hs.CAPIGetSingleControlByUse(devRef, ePairControlUse._Dim);
                var controlLock   = hs.CAPIGetSingleControlByUse(devRef, ePairControlUse._DoorLock);
                var controlUnlock = hs.CAPIGetSingleControlByUse(devRef, ePairControlUse._DoorUnLock);

                // The On/Off pair is checked first, so a device that also has Lock/Unlock controls
                // is reported as a switch or dimmer.
                if ((controlOn != null) && (controlOff != null))
                {
                    res = new ISSDeviceObject();
                    res.id = "D" + devRef;
                    res.name = devName;
                    res.room = "L" + devGroup;
                    res.Device = dev;

                    // A Dim control counts only if it has a Range, because the scaling below and
                    // SetLevel read RangeStart and RangeEnd.
                    if ((controlDim != null) && (controlDim.Range != null))
                    {
                        int level;
                        // Exact matches with the Off or On control values map to 0 and 100. Any
                        // other value is converted to a percentage using the Dim range start and
                        // end.
                        if (devValue == controlOff.ControlValue)
                        {
                            level = 0;
                        }
                        else if (devValue == controlOn.ControlValue)
                        {
                            level = 100;
                        }
                        else
                        {
                            level = Util.CustomScaleValueToPercent((int)devValue, (int)controlDim.Range.RangeStart, (int)controlDim.Range.RangeEnd);
                        }

                        res.type = ISSDeviceType.DevDimmer;
                        res.@params.Add(new ISSParamObject { key = "Level", value = level.ToString(CultureInfo.InvariantCulture) });
                        // Status is "0" when the value equals the Off value or the computed level
                        // is 0. Any other case reports "1".
                        res.@params.Add(new ISSParamObject { key = "Status", value = ((devValue == controlOff.ControlValue) || (level == 0))? "0" : "1" });
                    }
                    else
                    {
                        res.type = ISSDeviceType.DevSwitch;
                        // Plain switches are reported as not pulseable.
                        res.@params.Add(new ISSParamObject { key = "pulseable", value = "0" });
                        res.@params.Add(new ISSParamObject { key = "Status", value = (devValue == controlOff.ControlValue) ? "0" : "1" });
                    }
                }
                else if ((controlLock != null) && (controlUnlock != null))
                {
                    res = new ISSDeviceObject();
                    res.id = "D" + devRef;
                    res.name = devName;
                    res.room = "L" + devGroup;
                    res.Device = dev;

                    res.type = ISSDeviceType.DevLock;
                    // Status is "0" only when the value equals the Unlock control value. Any other
                    // value reports "1", which SetStatus treats as locked.
                    res.@params.Add(new ISSParamObject { key = "Status", value = (devValue == controlUnlock.ControlValue) ? "0" : "1" });

                }

                //https://docs.imperihome.com/fr/peripheriques/thermostat/        
                if (deviceType.Device_API == DeviceTypeInfo_m.DeviceTypeInfo.eDeviceAPI.Thermostat)
                {
                    // This runs after the switch/lock logic, so a thermostat root discards any
                    // object built above. The result is whatever ISSDeviceThermostat.FromDevice
                    // returns.
                    if (devRelationship == Enums.eRelationship.Parent_Root)
                    {
                        //ThermostatMode & ThermostatFanMode 
                        res = ISSDeviceThermostat.FromDevice(dev);
                    }
                    else if (devRelationship == Enums.eRelationship.Child)
                    {
                        // ThermostatTemperature / ThermostatSetpoint / ThermostatMode
                        if ( (deviceType.Device_Type == (int)DeviceTypeInfo_m.DeviceTypeInfo.eDeviceType_Thermostat.Temperature) 
                            || (deviceType.Device_Type == (int)DeviceTypeInfo_m.DeviceTypeInfo.eDeviceType_Thermostat.Setpoint)
                            || (deviceType.Device_Type == (int)DeviceTypeInfo_m.DeviceTypeInfo.eDeviceType_Thermostat.Mode_Set)
                            || (deviceType.Device_Type == (int)DeviceTypeInfo_m.DeviceTypeInfo.eDeviceType_Thermostat.Fan_Mode_Set))
                        {
                            // For the listed child types, the first associated device is taken as
                            // the thermostat root. Several children therefore produce the root's
                            // description, sharing its id. Other child types keep whatever res
                            // held before.
                            var arrAssoc = dev.get_AssociatedDevices(hs);
                            if ((arrAssoc != null) && (arrAssoc.Count() > 0))
                            {
                                var rootDev = (DeviceClass)hs.GetDeviceByRef(arrAssoc[0]);
                                if (rootDev != null)
                                    res = ISSDeviceThermostat.FromDevice( rootDev );
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // Logging and returning null also covers HomeSeer calls that throw midway.
                Logger.LogError(e.ToString());
                res = null;
            }

            // Null is also returned for a device with neither control pair that is not a handled
            // thermostat.
            return res;
        }

        // Set Status with On/Off
        private ISSActionResponseObject SetStatus(bool on)
        {
            // Camera objects reach this branch, because FromCamera never sets Device.
            if (Device == null)
            {
                return new ISSActionResponseObject { success = false, errormsg = "no HS Device attached to this ISS device" };
            }

            var hs = ImperiHomeApp.GetInstance().HS;
            int devRef = Device.get_Ref(hs);

            CAPI.CAPIControl control = null;

            // For locks, on=true means lock, matching FromDevice where Status "1" means anything
            // other than unlocked.
            if (this.type == ISSDeviceType.DevLock)
            {
                control = hs.CAPIGetSingleControlByUse(devRef, on ? ePairControlUse._DoorLock : ePairControlUse._DoorUnLock);
            }
            else
            {
                control = hs.CAPIGetSingleControlByUse(devRef, on ? ePairControlUse._On : ePairControlUse._Off);
            }

            if (control != null)
            {
                // Any response other than All_Success counts as a failure.
                if (hs.CAPIControlHandler(control) != CAPI.CAPIControlResponse.All_Success)
                {
                    return new ISSActionResponseObject { success = false, errormsg = string.Format("problem while trying to turn {0} device {1}", on ? "on" : "off", devRef) };
                }
            }
            else
            {
                return new ISSActionResponseObject { success = false, errormsg = string.Format("can't find {0} control for device {1}", on ? "On" : "Off", devRef) };
            }

            return new ISSActionResponseObject { success = true, errormsg = "ok" };
        }


        // Set Level with Dim
        private ISSActionResponseObject SetLevel(double level)
        {
            if (Device == null)
            {
                return new ISSActionResponseObject { success = false, errormsg = "no HS Device attached to this ISS device" };
            }

            var hs = ImperiHomeApp.GetInstance().HS;
            int devRef = Device.get_Ref(hs);
            // The Dim control is looked up again rather than cached, so it reflects the device's
            // current controls.
            CAPI.CAPIControl control = hs.CAPIGetSingleControlByUse(devRef, ePairControlUse._Dim);
            if (control != null)
            {
                // The percentage is truncated to int first, so 42.7 is sent as 42 before
                // conversion to the Dim range.
                int hsLevel = Util.PercentToCustomScaleValue((int)level, (int)control.Range.RangeStart, (int)control.Range.RangeEnd);
                // The requested value is written into the returned control object before it is
                // handed to the control handler.
                control.ControlValue = hsLevel;
                
                if (hs.CAPIControlHandler(control) != CAPI.CAPIControlResponse.All_Success)
                {
                    return new ISSActionResponseObject { success = false, errormsg = string.Format("problem while trying to set device {0} level to {1}", devRef, level) };
                }    
            }
            else
            {
                return new ISSActionResponseObject { success = false, errormsg = string.Format("can't find Dim control for device {0}", devRef) };
            }

            return new ISSActionResponseObject { success = true, errormsg = "ok" };
        }


        //https://docs.imperihome.com/fr/liste-peripheriques/
        public virtual ISSActionResponseObject DoAction(string actionName, string actionParams)
        {
            ISSActionResponseObject res = new ISSActionResponseObject();

            // Action names are compared in lower case, so "SetStatus" and "setstatus" both match.
            if (actionName.ToLower() == "setstatus")
            {
                int status = 0;

                // Only the integers 0 and 1 are accepted. "2", "on" or an empty string produce an
                // error response.
                if (int.TryParse(actionParams, out status) && ((status == 0) || (status == 1)))
                {
                    res = SetStatus(status == 1);
                }
                else
                {
                    res.success = false;
                    res.errormsg = string.Format("cannot parse params {0} for setStatus action", actionParams);
                }
            }
            else if (actionName.ToLower() == "setlevel")
            {
                double level = 0;

                // Parsing uses the invariant culture, so "50.5" is read with a dot as separator.
                // Values outside 0 to 100 inclusive are rejected.
                if (double.TryParse(actionParams, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture, out level) && (level >= 0) && (level <= 100))
                {
                    // The ends of the range use the On/Off controls instead of Dim: 0 turns off
                    // and 100 turns on. This mirrors FromDevice, which reports 0 and 100 for the
                    // Off and On values.
                    if ((level == 0) || (level == 100))
                    {
                        res = SetStatus(level == 100);
                    }
                    else
                    {
                        res = SetLevel(level);
                    }
                }
                else
                {
                    res.success = false;
                    res.errormsg = string.Format("cannot parse params {0} for setLevel action", actionParams);
                }
            }
            else
            {
                // Any other action name returns a failure carrying that name.
                res.success = false;
                res.errormsg = string.Format("action {0} non implemented", actionName);
            }

            return res;
        }

        /// <summary>
        /// The base implementation has no history and returns null; the method is virtual so a
        /// derived type can supply data.
        /// </summary>
        public virtual List<ISSHistoDataObject> GetHistoData(string paramKey, long startDate, long endDate)
        {
            return null;

        }


        /// <summary>
        /// Returns the enum member's Description attribute text when present, otherwise the member
        /// name. For a numeric value with no named member, Enum.GetName gives null, and null is
        /// returned.
        /// </summary>
        public static string GetDeviceTypeDescription(ISSDeviceType value)
        {
            Type type = value.GetType();
            string name = Enum.GetName(type, value);
            if (name != null)
            {
                FieldInfo field = type.GetField(name);
                if (field != null)
                {
                    DescriptionAttribute attr =
                           Attribute.GetCustomAttribute(field,
                             typeof(DescriptionAttribute)) as DescriptionAttribute;
                    if (attr != null)
                    {
                        return attr.Description;
                    }
                }
            }
            return name;
        }
    }
}
