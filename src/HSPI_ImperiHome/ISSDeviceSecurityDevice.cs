/*
 * Builds an ImperiHome security sensor from a HomeSeer device. A Tripped param is added when the
 * device value matches the alarm or OK value, along with the last change time as a Unix timestamp.
 * Null is returned when the device is missing, the type is not a security type, or anything
 * throws.
 */
using System;
using Newtonsoft.Json;

namespace HSPI_ImperiHome
{
    class ISSDeviceSecurityDevice:ISSDeviceObject
    {
        [JsonIgnore]
        public Scheduler.Classes.DeviceClass Device2 { get; set; }

        public static ISSDeviceSecurityDevice FromSecurityDevice(SecurityDevice sec)
        {
            ISSDeviceSecurityDevice d = null;
            try
            {
                ImperiHomeApp app = ImperiHomeApp.GetInstance();
                HomeSeerAPI.IHSApplication hs = app.HS;
                Scheduler.Classes.DeviceClass dev1 = (Scheduler.Classes.DeviceClass)hs.GetDeviceByRef(sec.DvRef1);
                
                // Both checks must pass, or d stays null.
                if ((dev1 != null) && (SecurityDevice.IsSecurityDevice(sec.Type)))
                {
                    double dev1Val = dev1.get_devValue(null);

                    d = new ISSDeviceSecurityDevice();
                    d.id = "Y" + sec.Id;
                    d.name = sec.Name;
                    d.room = "L" + sec.Room;
                    d.Device = dev1;
                    d.type = sec.Type;
                    // A value matching neither StatusAlarm nor StatusOK adds no Tripped param at
                    // all.
                    if (dev1Val == sec.StatusAlarm)
                    {
                        d.@params.Add(new ISSParamObject() { key = "Tripped", value = "1" });
                    }
                    else if (dev1Val == sec.StatusOK)
                    {
                        d.@params.Add(new ISSParamObject() { key = "Tripped", value = "0" });
                    }

                    // The timestamp is cast to long, which truncates any fractional seconds.
                    long timestamp = (long)Util.DateTimeToUnixTimestamp(dev1.get_Last_Change(null));
                    d.@params.Add(new ISSParamObject() { key = "lasttrip", value = timestamp.ToString() });

                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
                d = null;
            }
            return d;
        }
    }
}
