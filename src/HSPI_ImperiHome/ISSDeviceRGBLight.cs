/*
 * Builds the ImperiHome view of an RGB light from several HomeSeer devices and carries out the
 * actions ImperiHome sends back to it. FromRGBLight reads the on/off device, the optional dim
 * device and up to three colour devices, and reports status, level and an eight-digit hex colour
 * as params. GetRGBValuesFromDevices turns the colour devices into RGB, either from a
 * colour-picker hex string or from three ranged values read as RGB, HSL or HSV. DoAction sends
 * setstatus, setlevel and setcolor to SetStatus, SetLevel and SetColor. These write back through
 * CAPI controls, using the RGBLight settings and devices that FromRGBLight stored on the instance.
 */
using System;
using System.Linq;
using System.Globalization;
using ColorMine.ColorSpaces;


namespace HSPI_ImperiHome
{
    /// <summary>
    /// One instance is made per RGBLight by FromRGBLight, and the action methods use the Device,
    /// DimDev and Data it stores.
    /// </summary>
    class ISSDeviceRGBLight : ISSDeviceObject
    {
        /// <summary>
        /// The dim device is kept out of the JSON and held so that SetLevel can find its reference;
        /// it is null when the light has no dim device.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Scheduler.Classes.DeviceClass DimDev { get; set; }

        /// <summary>
        /// The RGBLight settings are kept out of the JSON; SetStatus reads the on/off control
        /// values from them and SetColor reads the colour system and device references.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        private RGBLight Data { get; set; }

        /// <summary>
        /// Returns null when the on/off device cannot be found, and also when anything inside
        /// throws, since the exception is logged and d is reset to null.
        /// </summary>
        public static ISSDeviceRGBLight FromRGBLight(RGBLight rgb)
        {
            ISSDeviceRGBLight d = null;
            try
            {
                ImperiHomeApp app = ImperiHomeApp.GetInstance();
                HomeSeerAPI.IHSApplication hs = app.HS;
                Scheduler.Classes.DeviceClass swOn = (Scheduler.Classes.DeviceClass)hs.GetDeviceByRef(rgb.OnOffDvRef);
                Scheduler.Classes.DeviceClass dim = (Scheduler.Classes.DeviceClass)hs.GetDeviceByRef(rgb.DimDvRef);

                // Without the on/off device no object is made at all, even if the dim and colour
                // devices exist.
                if (swOn != null)
                {
                    double swValue = swOn.get_devValue(null);

                    d = new ISSDeviceRGBLight();
                    // Ids get an "R" prefix and rooms an "L" prefix.
                    d.id = "R" + rgb.Id;
                    d.name = rgb.Name;
                    d.room = "L" + rgb.Room;
                    d.Device = swOn;
                    d.DimDev = dim;
                    d.type = rgb.Type;
                    d.Data = rgb;
                    d.@params.Add(new ISSParamObject() { key = "dimmable", value = rgb.Dimmable ? "1" : "0" });
                    // Status is "0" only when the switch value exactly equals CtrlOff; any other
                    // value, including values that match neither CtrlOn nor CtrlOff, is reported
                    // as "1".
                    d.@params.Add(new ISSParamObject() { key = "Status", value = (swValue == rgb.CtrlOff) ? "0" : "1" });

                    // Level is only reported when the light is flagged dimmable and its dim device
                    // exists.
                    if (rgb.Dimmable && dim != null)
                    {
                        double dimValue = dim.get_devValue(null);

                        // Uses the first control of the dim device that has a Range, and treats
                        // that range as the device's native scale.
                        HomeSeerAPI.CAPI.CAPIControl controlDim = Array.Find(app.HS.CAPIGetControlEx(rgb.DimDvRef, true), c => (c.Range != null));
                        // The value is rescaled to 0..100 only when it falls inside the control's
                        // range. With no ranged control, or a value outside the range, the raw
                        // device value is reported as it is.
                        if ((controlDim != null) && (dimValue >= controlDim.Range.RangeStart) && (dimValue <= controlDim.Range.RangeEnd))
                        {
                            dimValue = Util.ScaleValue(dimValue, controlDim.Range.RangeStart, controlDim.Range.RangeEnd, 0, 100);
                        }
                        d.@params.Add(new ISSParamObject() { key = "Level", value = dimValue.ToString(CultureInfo.InvariantCulture) });
                    }

                    // The colour param is left out when no colour could be built, for example for
                    // a colour system not handled below.
                    IRgb rgbValues = GetRGBValuesFromDevices(rgb);
                    if (rgbValues != null)
                    {
                        // The channels are cast to int, which truncates, so 127.9 becomes 7F. The
                        // result is "FF" followed by two hex digits each for R, G and B, e.g.
                        // R=255, G=0, B=0 gives "FFFF0000".
                        string hexaColor = string.Format("FF{0:X2}{1:X2}{2:X2}", (int)rgbValues.R, (int)rgbValues.G, (int)rgbValues.B);
                        d.@params.Add(new ISSParamObject() { key = "color", value = hexaColor });
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
                d = null;
            }
            return d;
        }

        /// <summary>
        /// Returns null for a null light, for a missing or badly sized picker string, and for a
        /// colour system not handled by the switches below. Missing or out-of-range X, Y or Z
        /// devices in the other systems leave that channel at 0 instead.
        /// </summary>
        private static IRgb GetRGBValuesFromDevices(RGBLight rgb)
        {
            IRgb result = null;
            if (rgb != null)
            {
                ImperiHomeApp app = ImperiHomeApp.GetInstance();
                HomeSeerAPI.IHSApplication hs = app.HS;
                Scheduler.Classes.DeviceClass colorPicker = (Scheduler.Classes.DeviceClass)hs.GetDeviceByRef(rgb.DvRefColorX);
                Scheduler.Classes.DeviceClass colorY = (Scheduler.Classes.DeviceClass)hs.GetDeviceByRef(rgb.DvRefColorY);
                Scheduler.Classes.DeviceClass colorZ = (Scheduler.Classes.DeviceClass)hs.GetDeviceByRef(rgb.DvRefColorZ);
                // In picker mode the colour comes from the X device's string alone, and the Y and
                // Z devices fetched above are not used.
                if (rgb.ColorSystem == ColorSystem.ColorPicker)
                {
                    if (colorPicker != null)
                    {
                        string colorCode = colorPicker.get_devString(null);   // "0068FF";
                        // Eight characters: the first two are skipped, so "FFFF0000" gives R =
                        // 0xFF = 255, G = 0, B = 0. Characters that are not hex make
                        // Convert.ToInt32 throw, and FromRGBLight's catch turns that into a null
                        // device.
                        if (colorCode.Length == 8) // i.e: FFFF0000
                        {
                            result = new ColorMine.ColorSpaces.Rgb()
                            {
                                R = Convert.ToInt32(colorCode.Substring(2, 2), 16),
                                G = Convert.ToInt32(colorCode.Substring(4, 2), 16),
                                B = Convert.ToInt32(colorCode.Substring(6, 2), 16)
                            };
                        }
                        else if (colorCode.Length == 6) // i.e: FF0000
                        {
                            result = new ColorMine.ColorSpaces.Rgb()
                            {
                                R = Convert.ToInt32(colorCode.Substring(0, 2), 16),
                                G = Convert.ToInt32(colorCode.Substring(2, 2), 16),
                                B = Convert.ToInt32(colorCode.Substring(4, 2), 16)
                            };
                        }
                        else
                        {
                            Logger.LogDebug("Color string {0} is not a valid hex color", colorCode);
                        }
                    }
                }
                else
                {
                    // v holds each channel's value in the target colour space. Each device value
                    // is scaled from its control range to [n, r], with n the lower and r the upper
                    // bound.
                    double v0 = 0;
                    double v1 = 0;
                    double v2 = 0;

                    double r0 = 0;
                    double r1 = 0;
                    double r2 = 0;

                    double n0 = 0;
                    double n1 = 0;
                    double n2 = 0;

                    // Sets the target ranges: RGB uses 0..255 for every channel, HSL uses hue
                    // 0..360 with S and L 0..100, and HSV uses hue 0..360 with S and V 0..1. A
                    // system not listed leaves all bounds at 0.
                    switch (rgb.ColorSystem)
                    {
                        case ColorSystem.RGB:
                            n0 = n1 = n2 = 0;
                            r0 = r1 = r2 = 255;
                            break;
                        case ColorSystem.HSL:
                            n0 = n1 = n2 = 0;
                            r0 = 360;
                            r2 = r1 = 100;
                            break;
                        case ColorSystem.HSV:
                            n0 = n1 = n2 = 0;
                            r0 = 360;
                            r2 = r1 = 1;
                            break;
                    }
                    // X feeds the first channel (R or H). The device value is rescaled only when a
                    // ranged control exists and the value lies inside its range; otherwise the
                    // channel stays 0.
                    if (colorPicker != null)
                    {
                        double colorCode = colorPicker.get_devValue(null);
                        HomeSeerAPI.CAPI.CAPIControl controlCode = Array.Find(app.HS.CAPIGetControlEx(rgb.DvRefColorX, true), c => (c.Range != null));
                        if ((controlCode != null) && (colorCode >= controlCode.Range.RangeStart) && (colorCode <= controlCode.Range.RangeEnd))
                        {
                            v0 = Util.ScaleValue(colorCode, controlCode.Range.RangeStart, controlCode.Range.RangeEnd, n0, r0);
                        }
                    }

                    // Y feeds the second channel (G or S) in the same way.
                    if (colorY != null)
                    {
                        double colorCode = colorY.get_devValue(null);
                        HomeSeerAPI.CAPI.CAPIControl controlCode = Array.Find(app.HS.CAPIGetControlEx(rgb.DvRefColorY, true), c => (c.Range != null));
                        if ((controlCode != null) && (colorCode >= controlCode.Range.RangeStart) && (colorCode <= controlCode.Range.RangeEnd))
                        {
                            v1 = Util.ScaleValue(colorCode, controlCode.Range.RangeStart, controlCode.Range.RangeEnd, n1, r1);
                        }
                    }

                    // Z feeds the third channel (B, L or V) in the same way.
                    if (colorZ != null)
                    {
                        double colorCode = colorZ.get_devValue(null);
                        HomeSeerAPI.CAPI.CAPIControl controlCode = Array.Find(app.HS.CAPIGetControlEx(rgb.DvRefColorZ, true), c => (c.Range != null));
                        if ((controlCode != null) && (colorCode >= controlCode.Range.RangeStart) && (colorCode <= controlCode.Range.RangeEnd))
                        {
                            v2 = Util.ScaleValue(colorCode, controlCode.Range.RangeStart, controlCode.Range.RangeEnd, n2, r2);
                        }
                    }

                    // Converts to RGB; for a colour system not listed, result stays null.
                    switch (rgb.ColorSystem)
                    {
                        case ColorSystem.RGB:
                            result = new ColorMine.ColorSpaces.Rgb()
                            {
                                R = v0,
                                G = v1,
                                B = v2
                            };
                            break;
                        case ColorSystem.HSL:
                            result = new ColorMine.ColorSpaces.Hsl()
                            {
                                H = v0,
                                S = v1,
                                L = v2
                            }.ToRgb();
                            break;
                        case ColorSystem.HSV:
                            result = new ColorMine.ColorSpaces.Hsv()
                            {
                                H = v0,
                                S = v1,
                                V = v2
                            }.ToRgb();
                            break;
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Expects an eight-character hex string such as "FF00FF00" and always skips its first two
        /// characters. A shorter string makes Substring throw, and nothing here catches it. When
        /// Data is null nothing is sent and the response still reports success.
        /// </summary>
        private ISSActionResponseObject SetColor(string hexColorCode)
        {
            bool isError = false;
            string errorMsg = "ok";

            Logger.LogTrace("Setting color {0}", hexColorCode);

            if (Data != null)
            {
                ImperiHomeApp app = ImperiHomeApp.GetInstance();
                HomeSeerAPI.CAPI.CAPIControl capiCtrl;
                HomeSeerAPI.IHSApplication hs = app.HS;
                // Picker mode sends the colour as a string to the X device's Color_Picker control
                // and does not touch Y or Z.
                if (Data.ColorSystem == ColorSystem.ColorPicker)
                {
                    if (Data.DvRefColorX > 0)
                    {
                        capiCtrl = Array.Find(app.HS.CAPIGetControlEx(Data.DvRefColorX, true), c => (c.ControlType == HomeSeerAPI.Enums.CAPIControlType.Color_Picker));
                        if (capiCtrl != null)
                        {
                            // Drops the first two characters, so "FF00FF00" is sent as "00FF00".
                            capiCtrl.ControlString = hexColorCode.Substring(2);
                            if (hs.CAPIControlHandler(capiCtrl) != HomeSeerAPI.CAPI.CAPIControlResponse.All_Success)
                            {
                                isError = true;
                                errorMsg = String.Format("problem while trying to set device {0} to {1}", Data.DvRefColorX, hexColorCode);
                            }
                        }
                        else
                        {
                            isError = true;
                            errorMsg = String.Format("can't find color picker control for device {0}", Data.DvRefColorX);
                        }
                    }
                    else
                    {
                        isError = true;
                        errorMsg = String.Format("ColorPicjer device Undefined", Data.DvRefColorX);
                    }
                }
                else
                {
                    // For ranged systems the colour is parsed into RGB first and then converted to
                    // the light's colour system below.
                    Rgb rgbVal = new Rgb()
                    {
                        R = Convert.ToInt32(hexColorCode.Substring(2, 2), 16),
                        G = Convert.ToInt32(hexColorCode.Substring(4, 2), 16),
                        B = Convert.ToInt32(hexColorCode.Substring(6, 2), 16)
                    };

                    double v0 = 0;
                    double v1 = 0;
                    double v2 = 0;

                    double r0 = 0;
                    double r1 = 0;
                    double r2 = 0;

                    double n0 = 0;
                    double n1 = 0;
                    double n2 = 0;

                    // Uses the same target ranges as GetRGBValuesFromDevices, so a colour read
                    // back is scaled the same way it was written.
                    switch (Data.ColorSystem)
                    {
                        case ColorSystem.RGB:
                            n0 = n1 = n2 = 0;
                            r0 = r1 = r2 = 255;
                            v0 = rgbVal.R;
                            v1 = rgbVal.G;
                            v2 = rgbVal.B;
                            Logger.LogTrace("RGB Values = ({0}, {1}, {2})", v0, v1, v2);
                            break;
                        case ColorSystem.HSL:
                            n0 = n1 = n2 = 0;
                            r0 = 360;
                            r2 = r1 = 100;
                            Hsl hsl = rgbVal.To<Hsl>();
                            v0 = hsl.H;
                            v1 = hsl.S;
                            v2 = hsl.L;
                            Logger.LogTrace("Converting RGB Values ({0}, {1}, {2}) to HSL values ({3}, {4}, {5})", rgbVal.R, rgbVal.G, rgbVal.B, v0, v1, v2);
                            break;
                        case ColorSystem.HSV:
                            n0 = n1 = n2 = 0;
                            r0 = 360;
                            r2 = r1 = 1;
                            Hsv hsv = rgbVal.To<Hsv>();
                            v0 = hsv.H;
                            v1 = hsv.S;
                            v2 = hsv.V;
                            Logger.LogTrace("Converting RGB Values ({0}, {1}, {2}) to HSV values ({3}, {4}, {5})", rgbVal.R, rgbVal.G, rgbVal.B, v0, v1, v2);
                            break;
                    }
                    // Each of the three channels is written on its own. A missing device or failed
                    // write sets isError but does not stop the next channel, so errorMsg ends up
                    // describing only the last failure.
                    if (Data.DvRefColorX > 0)
                    {
                        capiCtrl = Array.Find(app.HS.CAPIGetControlEx(Data.DvRefColorX, true), c => (c.Range != null));
                        if (capiCtrl != null)
                        {
                            // Scales the channel from [n0, r0] to the control's range, and the int
                            // cast truncates any fraction.
                            capiCtrl.ControlValue = (int)Util.ScaleValue(v0, n0, r0, capiCtrl.Range.RangeStart, capiCtrl.Range.RangeEnd);
                            Logger.LogTrace("Scaled ColorX value from {0} in [{1},{2}] to {3} in [{4},{5}]",v0, n0, r0, capiCtrl.ControlValue, capiCtrl.Range.RangeStart, capiCtrl.Range.RangeEnd);
                            if (hs.CAPIControlHandler(capiCtrl) != HomeSeerAPI.CAPI.CAPIControlResponse.All_Success)
                            {
                                isError = true;
                                errorMsg = String.Format("problem while trying to set device {0} to {1}", Data.DvRefColorX, v0);
                            }
                        }
                        else
                        {
                            isError = true;
                            errorMsg = String.Format("can't find range control for device {0}", Data.DvRefColorX);
                        }
                    }
                    else
                    {
                        isError = true;
                        errorMsg = String.Format("ColorX device Undefined", Data.DvRefColorX);
                    }

                    // Same steps for Y with the second channel.
                    if (Data.DvRefColorY > 0)
                    {
                        capiCtrl = Array.Find(app.HS.CAPIGetControlEx(Data.DvRefColorY, true), c => (c.Range != null));
                        if (capiCtrl != null)
                        {
                            capiCtrl.ControlValue = (int)Util.ScaleValue(v1, n1, r1, capiCtrl.Range.RangeStart, capiCtrl.Range.RangeEnd);
                            Logger.LogTrace("Scaled ColorX value from {0} in [{1},{2}] to {3} in [{4},{5}]",v1, n1, r1, capiCtrl.ControlValue, capiCtrl.Range.RangeStart, capiCtrl.Range.RangeEnd);
                            if (hs.CAPIControlHandler(capiCtrl) != HomeSeerAPI.CAPI.CAPIControlResponse.All_Success)
                            {
                                isError = true;
                                errorMsg = String.Format("problem while trying to set device {0} to {1}", Data.DvRefColorY, v1);
                            }
                        }
                        else
                        {
                            isError = true;
                            errorMsg = String.Format("can't find range control for device {0}", Data.DvRefColorY);
                        }
                    }
                    else
                    {
                        isError = true;
                        errorMsg = String.Format("ColorY device Undefined", Data.DvRefColorY);
                    }

                    // Same steps for Z with the third channel.
                    if (Data.DvRefColorZ > 0)
                    {
                        capiCtrl = Array.Find(app.HS.CAPIGetControlEx(Data.DvRefColorZ, true), c => (c.Range != null));
                        if (capiCtrl != null)
                        {
                            capiCtrl.ControlValue = (int)Util.ScaleValue(v2, n2, r2, capiCtrl.Range.RangeStart, capiCtrl.Range.RangeEnd);
                            Logger.LogTrace("Scaled ColorZ value from {0} in [{1},{2}] to {3} in [{4},{5}]", v2, n2, r2, capiCtrl.ControlValue, capiCtrl.Range.RangeStart, capiCtrl.Range.RangeEnd);
                            if (hs.CAPIControlHandler(capiCtrl) != HomeSeerAPI.CAPI.CAPIControlResponse.All_Success)
                            {
                                isError = true;
                                errorMsg = String.Format("problem while trying to set device {0} to {1}", Data.DvRefColorZ, v2);
                            }
                        }
                        else
                        {
                            isError = true;
                            errorMsg = String.Format("can't find range control for device {0}", Data.DvRefColorZ);
                        }
                    }
                    else
                    {
                        isError = true;
                        errorMsg = String.Format("ColorZ device Undefined", Data.DvRefColorZ);
                    }
                }
            }
            return new ISSActionResponseObject()
            {
                success = !isError,
                errormsg = errorMsg
            };
        }
        
        /// <summary>
        /// Uses the on/off device stored by FromRGBLight and sends the control whose value equals
        /// CtrlOn or CtrlOff exactly.
        /// </summary>
        private ISSActionResponseObject SetStatus(bool on)
        {
            if (Device == null)
            {
                return new ISSActionResponseObject()
                {
                    success = false,
                    errormsg = "no On/Off Device attached to this ISSDeviceRGBLight device"
                };
            }

            ImperiHomeApp app = ImperiHomeApp.GetInstance();
            HomeSeerAPI.IHSApplication hs = app.HS;
            int devRef = Device.get_Ref(null);
            double ctrlValue = on ? Data.CtrlOn : Data.CtrlOff;

            // If no control of the device has that exact value, nothing is sent and an error is
            // returned.
            HomeSeerAPI.CAPI.CAPIControl capiCtrl = Array.Find(app.HS.CAPIGetControlEx(devRef, false), c => (c.ControlValue == ctrlValue));
            if (capiCtrl != null)
            {
                if (hs.CAPIControlHandler(capiCtrl) != HomeSeerAPI.CAPI.CAPIControlResponse.All_Success)
                {
                    return new ISSActionResponseObject()
                    {
                        success = false,
                        errormsg = String.Format("problem while trying to turn {0} device {1}", (on ? "on" : "off"), devRef)
                    };
                }
            }
            else
            {
                return new ISSActionResponseObject()
                {
                    success = false,
                    errormsg = String.Format("can't find {0} control for device {1}", (on ? "On" : "Off"),devRef)
                };
            }

            return new ISSActionResponseObject()
            {
                success = true,
                errormsg = "ok"
            };
        }

        /// <summary>
        /// Expects level in 0..100, which DoAction checks before calling, and maps it onto the
        /// first ranged control of the dim device.
        /// </summary>
        private ISSActionResponseObject SetLevel(double level)
        {
            if (DimDev == null)
            {
                return new ISSActionResponseObject()
                {
                    success = false,
                    errormsg = "no Dim Device attached to this ISSDeviceRGBLight device"
                };
            }

            ImperiHomeApp app = ImperiHomeApp.GetInstance();
            HomeSeerAPI.IHSApplication hs = app.HS;
            int devRef = DimDev.get_Ref(null);

            HomeSeerAPI.CAPI.CAPIControl capiCtrl = Array.Find(app.HS.CAPIGetControlEx(devRef, true), c => (c.Range != null));
            if (capiCtrl != null)
            {
                // The scaled value is truncated by the int cast before it is sent.
                capiCtrl.ControlValue = (int)Util.ScaleValue(level, 0, 100, capiCtrl.Range.RangeStart, capiCtrl.Range.RangeEnd);
                if (hs.CAPIControlHandler(capiCtrl) != HomeSeerAPI.CAPI.CAPIControlResponse.All_Success)
                {
                    return new ISSActionResponseObject()
                    {
                        success = false,
                        errormsg = String.Format("problem while trying to set device {0} level to {1}", devRef, level)
                    };
                }
            }
            else
            {
                return new ISSActionResponseObject()
                {
                    success = false,
                    errormsg = String.Format("can't find Dim control for device {0}", devRef)
                };
            }

            return new ISSActionResponseObject()
            {
                success = true,
                errormsg = "ok"
            };

        }

        /// <summary>
        /// Action names are matched case-insensitively through ToLower, and unknown names get a
        /// failure response.
        /// </summary>
        public override ISSActionResponseObject DoAction(string actionName, string actionParams)
        {
            ISSActionResponseObject ret = new ISSActionResponseObject();
            if (actionName.ToLower() == "setstatus")
            {
                int val = 0;
                // Only "0" or "1" are accepted, e.g. "1" turns the light on and "2" is rejected.
                if (Int32.TryParse(actionParams, out val) && ((val == 0) || (val == 1)))
                {
                    ret = SetStatus(val == 1);
                }
                else
                {
                    ret.success = false;
                    ret.errormsg = String.Format("cannot parse params {0} for setStatus action", actionParams);

                }
            }
            else if (actionName.ToLower() == "setlevel")
            {
                double doubleVal = 0;
                // Parsed with the invariant culture, so "50.5" is accepted, and values outside
                // 0..100 are rejected.
                if (Double.TryParse(actionParams, NumberStyles.Number, CultureInfo.InvariantCulture, out doubleVal) && (doubleVal >= 0) && (doubleVal <= 100))
                {
                    ret = SetLevel(doubleVal);
                }
                else
                {
                    ret.success = false;
                    ret.errormsg = String.Format("cannot parse params {0} for setLevel action", actionParams);
                }
            }
            else if (actionName.ToLower() == "setcolor")
            {
                // The colour string is passed on unchecked, so its format is left to SetColor.
                ret = SetColor(actionParams);
            }
            else
            {
                ret.success = false;
                ret.errormsg = string.Format("action {0} non implemented", actionName);
            }
            return ret;
        }
    }
}
