/*
 * Represents a HomeSeer-controlled shutter to the ImperiHome client, both for reporting its
 * position and for carrying out commands on it. FromShutter reads the device value once and
 * converts it to a 0–100 level, either by scaling within the set-level range control or by
 * matching the open and close control values. It stores the Shutter configuration in Data and the
 * HomeSeer device in Device; SetLevel, Stop and Pulse read both to pick a HomeSeer control and
 * hand it to CAPIControlHandler. DoAction parses the client's action name and argument and
 * dispatches to one of those three, returning a success flag and error message.
 */
using System;

using System.Globalization;

using Scheduler;
using Scheduler.Classes;
using HomeSeerAPI;

namespace HSPI_ImperiHome
{
    class ISSDeviceShutter : ISSDeviceObject
    {
        /// <summary>
        /// Holds the shutter configuration whose control values (open, close, stop, set-level range
        /// start) the action methods use; FromShutter assigns it alongside Device, and it is
        /// excluded from the JSON.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        private Shutter Data { get; set; }

        /// <summary>
        /// Returns null when the device cannot be found or any call throws; the level and stopable
        /// params are added only for a found device.
        /// </summary>
        public static ISSDeviceShutter FromShutter(Shutter shu)
        {
            ISSDeviceShutter issDev = null;

            try
            {
                IHSApplication hs = ImperiHomeApp.GetInstance().HS;

                DeviceClass dev = (DeviceClass)hs.GetDeviceByRef(shu.DvRef);

                if (dev != null)
                {
                    double value = dev.get_devValue(hs);

                    issDev = new ISSDeviceShutter();
                    // The "H" prefix keeps shutter ids apart from sensor and device ids that share
                    // the same number.
                    issDev.id = "H" + shu.Id;
                    issDev.name = shu.Name;
                    issDev.room = "L" + shu.Room;
                    issDev.Device = dev;
                    issDev.type = shu.Type;
                    issDev.Data = shu;

                    // -1 marks that no level has been derived yet, so the open/close fallback
                    // below runs whenever the range scaling did not apply.
                    int level = -1;

                    if (shu.CtrlSetLevel != Shutter.UNKNOWN_CTRL)
                    {
                        CAPI.CAPIControl[] controls = hs.CAPIGetControlEx(shu.DvRef, true);
                        // The set-level control is recognised as the one with a range whose start
                        // equals the configured CtrlSetLevel value; a control without a range can
                        // never match.
                        CAPI.CAPIControl cSetLevel = Array.Find(controls, c => (c.Range != null) && (c.Range.RangeStart == shu.CtrlSetLevel));

                        // Scaling applies only when the current value lies inside that range; a
                        // value outside it, such as an open or close command value, falls through
                        // to the checks below.
                        if ((cSetLevel != null) && (value >= cSetLevel.Range.RangeStart) && (value <= cSetLevel.Range.RangeEnd))
                            level = Util.CustomScaleValueToPercent((int)value, (int)cSetLevel.Range.RangeStart, (int)cSetLevel.Range.RangeEnd);
                    }

                    if (level == -1)
                    {
                        // Fallback: if the value equals CtrlOpen the level reads 100, if it equals
                        // CtrlClose it reads 0, and any other value is sent as-is truncated to an
                        // int, e.g. 37.8 becomes 37.
                        if (shu.CtrlOpen == value) level = 100;
                        else if (shu.CtrlClose == value) level = 0;
                        else level = (int)value;
                    }

                    issDev.@params.Add(new ISSParamObject { key = "Level", value = level.ToString(CultureInfo.InvariantCulture) }); 
                    // "1" tells the client a stop command exists; it depends only on CtrlStop
                    // being configured, not on the control being present on the device.
                    issDev.@params.Add(new ISSParamObject { key = "stopable", value = ((shu.CtrlStop != Shutter.UNKNOWN_CTRL)?"1":"0") }); 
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
        /// Picks one HomeSeer control for the requested percentage and runs it; any path that finds
        /// no control reports failure instead of doing nothing silently.
        /// </summary>
        private ISSActionResponseObject SetLevel(double level)
        {
            if (Device == null) return new ISSActionResponseObject { success = false, errormsg = "no Device attached to this ISSShutter device" };

            IHSApplication hs = ImperiHomeApp.GetInstance().HS;
            int devId = Device.get_Ref(null);
            CAPI.CAPIControl[] allControls = hs.CAPIGetControlEx(devId, true);

            CAPI.CAPIControl c = null;

            // Exactly 100 and exactly 0 prefer the dedicated open and close commands when
            // configured; only other levels, or ends without such commands, use the set-level
            // range control.
            if (level == 100 && Data.CtrlOpen != Shutter.UNKNOWN_CTRL)
                c = Array.Find(allControls, ctrl => ctrl.ControlValue == Data.CtrlOpen);
            else if (level == 0 && Data.CtrlClose != Shutter.UNKNOWN_CTRL)
                c = Array.Find(allControls, ctrl => ctrl.ControlValue == Data.CtrlClose);
            else if (Data.CtrlSetLevel != Shutter.UNKNOWN_CTRL)
            { 
                c = Array.Find(allControls, ctrl => (ctrl.Range != null) && (ctrl.Range.RangeStart == Data.CtrlSetLevel));
                if (c != null)
                    c.ControlValue = Util.PercentToCustomScaleValue((int)level, (int)c.Range.RangeStart, (int)c.Range.RangeEnd);
            }

            if (c != null)
            {
                // Anything other than All_Success counts as failure, including partial success.
                if (hs.CAPIControlHandler(c) != CAPI.CAPIControlResponse.All_Success)
                    return new ISSActionResponseObject { success = false, errormsg = string.Format("problem while trying to set device {0} level to {1}", devId, level) };
            
            }
            else
                return new ISSActionResponseObject { success = false, errormsg = string.Format("can't find  control for device {0}", devId) };

            return new ISSActionResponseObject { success = true, errormsg = "ok" };
        }

        /// <summary>
        /// Runs the control whose value equals the configured CtrlStop; the Device check comes
        /// first, so the control lookup only happens for an attached device.
        /// </summary>
        private ISSActionResponseObject Stop()
        {
            if (Device == null) return new ISSActionResponseObject { success = false, errormsg = "no Device attached to this ISSShutter device" };

            IHSApplication hs = ImperiHomeApp.GetInstance().HS;
            int devId = Device.get_Ref(null);
            CAPI.CAPIControl[] allControls = hs.CAPIGetControlEx(devId, true);

            CAPI.CAPIControl c = Array.Find(allControls, ctrl => ctrl.ControlValue == Data.CtrlStop);

            if (c != null)
            {
                if (hs.CAPIControlHandler(c) != CAPI.CAPIControlResponse.All_Success)
                    return new ISSActionResponseObject { success = false, errormsg = string.Format("problem while trying to stop device {0}", devId) };
            }
            else
                return new ISSActionResponseObject { success = false, errormsg = string.Format("can't find  control for device {0}", devId) };


            return new ISSActionResponseObject { success = true, errormsg = "ok" };
        }

        /// <summary>
        /// Runs the open control for up and the close control for down, matching controls by their
        /// exact command value.
        /// </summary>
        private ISSActionResponseObject Pulse(bool up)
        {
            if (Device == null) return new ISSActionResponseObject { success = false, errormsg = "no Device attached to this ISSShutter device" };

            IHSApplication hs = ImperiHomeApp.GetInstance().HS;
            int devId = Device.get_Ref(null);
            double ctrlValue = up ? Data.CtrlOpen : Data.CtrlClose;
            CAPI.CAPIControl c = Array.Find(hs.CAPIGetControlEx(devId, true), ctrl => ctrl.ControlValue == ctrlValue);

            if (c == null)
                return new ISSActionResponseObject { success = false, errormsg = string.Format("can't find  control for device {0}", devId) };

            if (hs.CAPIControlHandler(c) != CAPI.CAPIControlResponse.All_Success)
                return new ISSActionResponseObject { success = false, errormsg = string.Format("problem while trying to pulse device {0} {1}", devId, up ? "up" : "down") };

            return new ISSActionResponseObject { success = true, errormsg = "ok" };
        }

        /// <summary>
        /// Action names are compared case-insensitively, but the pulse argument is compared as-is.
        /// </summary>
        public override ISSActionResponseObject DoAction(string actionName, string actionParams)
        {
            ISSActionResponseObject resp = new ISSActionResponseObject();

            if (actionName.ToLower() == "setlevel")
            {
                double level = 0;
                // The level is parsed with invariant culture, so "42.5" is accepted as a decimal
                // number whatever the server locale.
                if (Double.TryParse(actionParams, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture, out level))
                {
                    // The range is inclusive; a parsed value such as 150 is rejected with the same
                    // "cannot parse" message as unparsable text.
                    if ((level >= 0) && (level <= 100))
                        resp = SetLevel(level);
                    else
                    {
                        resp.success = false;
                        resp.errormsg = string.Format("cannot parse params {0} for setLevel action", actionParams);
                    }
                }
                else
                {
                    resp.success = false;
                    resp.errormsg = string.Format("cannot parse params {0} for setLevel action", actionParams);
                }
            }
            else if (actionName.ToLower() == "pulseshutter")
            {
                // Only the exact strings "up" and "down" are accepted; anything else, including
                // "UP", is rejected.
                if ((actionParams == "up") || (actionParams == "down"))
                    resp = Pulse(actionParams == "up");
                else
                {
                    resp.success = false;
                    resp.errormsg = string.Format("cannot parse params {0} for pulseShutter action", actionParams);
                }
            }
            else if (actionName.ToLower() == "stopshutter")
            {
                // Stop takes no argument, so actionParams is not read here.
                resp = Stop();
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
