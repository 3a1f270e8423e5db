/*
 * Turns a HomeSeer thermostat root device into one ImperiHome thermostat entry and routes the
 * client's thermostat commands back to the matching child devices. FromDevice walks the root's
 * associated children and assigns each to a role (temperature, first setpoint, second setpoint,
 * mode, fan mode). It records current values and choices as params and keeps the child devices in
 * properties. The action methods later use those stored children: SetMode and SetFanMode pick a
 * control by label, SetSetpoint finds a control that accepts the requested value, and each runs it
 * through CAPIControlHandler. DoAction maps the client's action names to these methods.
 */
using System;

using System.Globalization;

using Scheduler;
using Scheduler.Classes;
using HomeSeerAPI;

namespace HSPI_ImperiHome
{
    class ISSDeviceThermostat : ISSDeviceObject
    {
        /// <summary>
        /// These child devices are filled in by FromDevice and stay null when no matching child
        /// exists; every action method checks its device for null before use, and the attribute
        /// keeps them out of the JSON.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public DeviceClass SetPointDevice { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public DeviceClass SetPoint1Device { get; set; }        
        [Newtonsoft.Json.JsonIgnore]
        public DeviceClass TempDevice { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public DeviceClass ModeDevice { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public DeviceClass FanModeDevice { get; set; }

        /// <summary>
        /// Returns null unless the device uses the thermostat API and is a parent root; any
        /// exception while reading children also yields null.
        /// </summary>
        public static ISSDeviceThermostat FromDevice(DeviceClass dev)
        {
            ISSDeviceThermostat issDev = null;

            try
            {
                ImperiHomeApp app = ImperiHomeApp.GetInstance();
                IHSApplication hs = app.HS;

                string room_name = app.GetDeviceGroup(dev);
                string dev_name = dev.get_Name(hs);
                int dev_ref = dev.get_Ref(hs);
                DeviceTypeInfo_m.DeviceTypeInfo dtInfo = dev.get_DeviceType_Get(hs);
                HomeSeerAPI.Enums.eRelationship relation = dev.get_Relationship(hs);
                                
                if ((dtInfo.Device_API == DeviceTypeInfo_m.DeviceTypeInfo.eDeviceAPI.Thermostat) && (relation == HomeSeerAPI.Enums.eRelationship.Parent_Root))
                {
                    issDev = new ISSDeviceThermostat();
                    // The "D" prefix plus the HomeSeer reference forms the id, and the room is the
                    // device group name with an "L" prefix.
                    issDev.id = "D" + dev_ref;
                    issDev.name = dev_name;
                    issDev.room = "L" + room_name;
                    issDev.Device = dev;
                    issDev.type = ISSDeviceType.DevThermostat;



                    // Children are visited in the order HomeSeer returns them, and each role takes
                    // the first qualifying child, so that order decides which child becomes the
                    // temperature or primary setpoint.
                    int[] childdevs = dev.get_AssociatedDevices(hs);

                    // -1000 marks a value not yet read; the setpoint-index step below only runs
                    // when all three were replaced by a larger reading.
                    double temp = -1000;
                    double setpoint = -1000;
                    double setpoint1 = -1000;

                    foreach (int cdevID in childdevs)
                    {
                        DeviceClass cdevice = (DeviceClass)hs.GetDeviceByRef(cdevID);

                        // A reference that no longer resolves to a device is skipped instead of
                        // aborting the whole thermostat.
                        if (cdevice != null)
                        {
                            DeviceTypeInfo_m.DeviceTypeInfo cdtInfo = cdevice.get_DeviceType_Get(hs);

                            double cdev_value = cdevice.get_devValue(hs);

                            // Only children that also use the thermostat API are considered; other
                            // associated devices are ignored.
                            if (cdtInfo.Device_API == DeviceTypeInfo_m.DeviceTypeInfo.eDeviceAPI.Thermostat)
                            {
                                // The first temperature child other than subtype 5 becomes the
                                // current temperature, with the unit taken from the device.
                                if (cdtInfo.Device_Type == (int)DeviceTypeInfo_m.DeviceTypeInfo.eDeviceType_Thermostat.Temperature && cdtInfo.Device_SubType != 5 && issDev.TempDevice == null)//temp reg should be child 0
                                {
                                    string temp_unit = app.GetTempUnit(cdevice);
                                    issDev.@params.Add(new ISSParamObject { key = "curtemp", value = cdev_value.ToString(CultureInfo.InvariantCulture), unit = temp_unit });
                                    issDev.TempDevice = cdevice;

                                    temp = cdev_value;
                                }
                                else if (cdtInfo.Device_Type == (int)DeviceTypeInfo_m.DeviceTypeInfo.eDeviceType_Thermostat.Setpoint)
                                {
                                    // The first setpoint child is the primary setpoint and also
                                    // decides the step and the allowed range sent to the client.
                                    if (issDev.SetPointDevice == null)//set point should be child 1
                                    {
                                        string temp_unit = app.GetTempUnit(cdevice);
                                        issDev.@params.Add(new ISSParamObject { key = "cursetpoint", value = cdev_value.ToString(CultureInfo.InvariantCulture) });
                                        // A step of "1" is sent only for Fahrenheit; for any other
                                        // unit no step param is added.
                                        if (temp_unit == "°F")
                                            issDev.@params.Add(new ISSParamObject { key = "step", value = "1" });
                                        issDev.SetPointDevice = cdevice;

                                        setpoint = cdev_value;

                                        // Bounds follow the unit: 40 to 100 for "°F", otherwise 5
                                        // to 37.
                                        issDev.@params.Add(new ISSParamObject { key = "minval", value = ((temp_unit == "°F") ? "40" : "5") });
                                        issDev.@params.Add(new ISSParamObject { key = "maxval", value = ((temp_unit == "°F") ? "100" : "37") });
                                    }
                                    else if (issDev.SetPoint1Device == null)//set point1 should be child1 if needed
                                    {
                                        issDev.@params.Add(new ISSParamObject { key = "cursetpoint1", value = cdev_value.ToString(CultureInfo.InvariantCulture) });
                                        issDev.SetPoint1Device = cdevice;

                                        setpoint1 = cdev_value;
                                    }
                                }
                                else if (cdtInfo.Device_Type == (int)DeviceTypeInfo_m.DeviceTypeInfo.eDeviceType_Thermostat.Mode_Set && issDev.ModeDevice == null)
                                {
                                    //add the mode
                                    int curmodedevref = cdevice.get_Ref(hs);
                                    // The available modes are the control labels joined with
                                    // commas, e.g. labels Off, Heat and Cool give "Off,Heat,Cool".
                                    string avail_modes = string.Empty;
                                    CAPI.CAPIControl[] cModeControls = hs.CAPIGetControl(curmodedevref);
                                    foreach (var cm in cModeControls)
                                    {
                                        if (!string.IsNullOrEmpty(avail_modes))
                                            avail_modes += ",";
                                        avail_modes += cm.Label;
                                    }
                                    // The current mode is sent as the device status text, which
                                    // lets the client match it against the label list.
                                    issDev.@params.Add(new ISSParamObject { key = "curmode", value = hs.CAPIGetStatus(curmodedevref).Status });
                                    issDev.@params.Add(new ISSParamObject { key = "availablemodes", value = avail_modes });
                                    issDev.ModeDevice = cdevice;
                                }
                                else if (cdtInfo.Device_Type == (int)DeviceTypeInfo_m.DeviceTypeInfo.eDeviceType_Thermostat.Fan_Mode_Set && issDev.FanModeDevice == null)
                                {
                                    //add the fan mode
                                    int curfanmodedevref = cdevice.get_Ref(hs);
                                    string avail_modes = string.Empty;
                                    // Same label-joining as for the mode device, applied to the
                                    // fan mode child.
                                    CAPI.CAPIControl[] cModeControls = hs.CAPIGetControl(curfanmodedevref);
                                    foreach (var cm in cModeControls)
                                    {
                                        if (!string.IsNullOrEmpty(avail_modes))
                                            avail_modes += ",";
                                        avail_modes += cm.Label;
                                    }
                                    issDev.@params.Add(new ISSParamObject { key = "curfanmode", value = hs.CAPIGetStatus(curfanmodedevref).Status });
                                    issDev.@params.Add(new ISSParamObject { key = "availablefanmodes", value = avail_modes });
                                    issDev.FanModeDevice = cdevice;
                                }
                            }
                        }
                    }

                    // With two setpoints, the index marks the one nearer the current temperature.
                    if ((temp > -1000) && (setpoint > -1000) && (setpoint1 > -1000))
                    {
                        // Example: temp 20, setpoint 19, setpoint1 23 gives distances 1 and 3, so
                        // index "0"; on equal distances the strict comparison picks "1".
                        if (Math.Abs(temp - setpoint) < Math.Abs(temp - setpoint1))
                            issDev.@params.Add(new ISSParamObject { key = "cursetpointindex", value = "0" });
                        else
                            issDev.@params.Add(new ISSParamObject { key = "cursetpointindex", value = "1" });
                    }


                    // Without a temperature child a "0" curtemp is still sent, using the primary
                    // setpoint's unit, because the client expects that param on every thermostat.
                    if (issDev.TempDevice == null)
                    {
                        string temp_unit = app.GetTempUnit(issDev.SetPointDevice);
                        issDev.@params.Add(new ISSParamObject { key = "curtemp", value = "0", unit = temp_unit });//needed fake data for thermostat
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
                issDev = null;
            }

            return issDev;
        }

        /// <summary>
        /// The mode text from the client is used as the control label to look up on the mode
        /// device; an unknown label leads to the "can't find" response.
        /// </summary>
        private ISSActionResponseObject SetMode(string mode)
        {
            if (ModeDevice == null) return new ISSActionResponseObject { success = false, errormsg = "no HS Mode Device attached to this ISS device" };

            IHSApplication hs = ImperiHomeApp.GetInstance().HS;
            int modeDevId = ModeDevice.get_Ref(null);
            CAPI.CAPIControl modeCtrl = hs.CAPIGetSingleControl(modeDevId, true, mode, false, false);

            if (modeCtrl != null)
            {
                // Anything other than All_Success is reported as failure, quoting the value of the
                // control that was attempted.
                if (hs.CAPIControlHandler(modeCtrl) != CAPI.CAPIControlResponse.All_Success)
                    return new ISSActionResponseObject { success = false, errormsg = string.Format("problem while trying to set device {0} value to {1}", modeDevId, modeCtrl.ControlValue) };
            }
            else
                return new ISSActionResponseObject { success = false, errormsg = string.Format("can't find {0} control for device {1}", mode, modeDevId) };

            return new ISSActionResponseObject { success = true, errormsg = "ok" };
        }

        /// <summary>
        /// Same flow as SetMode, but against the fan mode child device.
        /// </summary>
        private ISSActionResponseObject SetFanMode(string mode)
        {
            if (FanModeDevice == null) return new ISSActionResponseObject { success = false, errormsg = "no HS Fan Mode Device attached to this ISS device" };

            IHSApplication hs = ImperiHomeApp.GetInstance().HS;
            int modeDevId = FanModeDevice.get_Ref(null);
            CAPI.CAPIControl modeCtrl = hs.CAPIGetSingleControl(modeDevId, true, mode, false, false);

            if (modeCtrl != null)
            {
                if (hs.CAPIControlHandler(modeCtrl) != CAPI.CAPIControlResponse.All_Success)
                    return new ISSActionResponseObject { success = false, errormsg = string.Format("problem while trying to set device {0} value to {1}", modeDevId, modeCtrl.ControlValue) };
            }
            else
                return new ISSActionResponseObject { success = false, errormsg = string.Format("can't find {0} control for device {1}", mode, modeDevId) };

            return new ISSActionResponseObject { success = true, errormsg = "ok" };
        }

        /// <summary>
        /// Runs the setpoint control that accepts the requested value on either the primary or the
        /// second setpoint device.
        /// </summary>
        private ISSActionResponseObject SetSetpoint(double setpoint, bool setPoint1)
        {
            // The flag comes from the action name, so "setsetpoint1" targets the second setpoint
            // child and "setsetpoint" the first.
            DeviceClass dev2Use = setPoint1 ? SetPoint1Device : SetPointDevice;

            if (dev2Use == null) return new ISSActionResponseObject { success = false, errormsg = "no HS Setpoint Device attached to this ISS device" };

            IHSApplication hs = ImperiHomeApp.GetInstance().HS;
            int spDevId = dev2Use.get_Ref(null);
            CAPI.CAPIControl[] allControls = hs.CAPIGetControlEx(spDevId,false);
            // A control whose own value equals the target exactly is preferred.
            CAPI.CAPIControl spCtrl = Array.Find(allControls, c=> c.ControlValue == setpoint);

            if (spCtrl == null)
            {
                // The fallback reloads the controls with the second argument true and takes the
                // first range that contains the target, e.g. 21.5 within a 5–37 range.
                allControls = hs.CAPIGetControlEx(spDevId, true);
                spCtrl = Array.Find(allControls, c=> (c.Range != null) && (c.Range.RangeStart <= setpoint) && (c.Range.RangeEnd >= setpoint));
                if (spCtrl != null)
                    spCtrl.ControlValue = setpoint;
            }

            if (spCtrl != null)
            {
                // The requested value is written into the chosen control before it is run, so the
                // range control executes with the exact target.
                spCtrl.ControlValue = setpoint;
                
                if (hs.CAPIControlHandler(spCtrl) != CAPI.CAPIControlResponse.All_Success)
                    return new ISSActionResponseObject { success = false, errormsg = string.Format("problem while trying to set device {0} value to {1}", spDevId, setpoint) };
            }
            else
                return new ISSActionResponseObject { success = false, errormsg = string.Format("can't find Setpoint control for device {0}", spDevId) };

            return new ISSActionResponseObject { success = true, errormsg = "ok" };
        }

        /// <summary>
        /// Action names are matched case-insensitively; mode arguments are passed through
        /// unchanged, while setpoint arguments must parse as numbers.
        /// </summary>
        public override ISSActionResponseObject DoAction(string actionName, string actionParams)
        {
            ISSActionResponseObject resp = new ISSActionResponseObject();

            if (actionName.ToLower() == "setmode")
            {
                resp = SetMode(actionParams);
            }
            else if (actionName.ToLower() == "setfanmode")
            {
                resp = SetFanMode(actionParams);
            }
            else if ((actionName.ToLower() == "setsetpoint") || (actionName.ToLower() == "setsetpoint1"))
            {
                double level = 0;
                // Parsing uses invariant culture, so "21.5" is read as twenty-one and a half on
                // any server locale.
                if (Double.TryParse(actionParams, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture, out level))
                {
                    resp = SetSetpoint(level, (actionName.ToLower() == "setsetpoint1"));
                }
                else
                {
                    resp.success = false;
                    resp.errormsg = string.Format("cannot parse params {0} for setSetPoint action", actionParams);
                }
            }
            else
            {
                resp.success = false;
                resp.errormsg = string.Format("action {0} non implemented", actionName);
            }

            return resp;

        }
    }
}
