/*
 * Builds an ImperiHome sensor entry from a configured Sensor record and the HomeSeer devices it
 * refers to, and answers history queries for it. FromSensor resolves the primary device, and for
 * some types a second device, through the shared ImperiHomeApp instance. It reads their current
 * values and turns them into typed key/value params whose keys depend on the sensor type. Any
 * failure while building makes the caller get null instead of a half-built object. GetHistoData
 * hands the primary device reference to the application database reader.
 */
using System;
using System.Collections.Generic;

using System.Globalization;

using Scheduler;
using Scheduler.Classes;
using HomeSeerAPI;

namespace HSPI_ImperiHome
{
    class ISSDeviceSensor : ISSDeviceObject
    {
        /// <summary>
        /// The attribute keeps this HomeSeer device object out of the JSON sent to the client; only
        /// the id, name, room, type and params fields are meant to be serialized.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public DeviceClass Device2 { get; set; }


        /// <summary>
        /// Returns null when the primary device cannot be found, when the configured type is not
        /// one Sensor.IsSensor accepts, or when any call throws; otherwise returns a filled-in
        /// sensor.
        /// </summary>
        public static ISSDeviceSensor FromSensor(Sensor sensor)
        {
            ISSDeviceSensor issDev = null;

            try
            {
                IHSApplication hs = ImperiHomeApp.GetInstance().HS;

                DeviceClass dev = (DeviceClass)hs.GetDeviceByRef(sensor.DvRef1);
                // Both devices are resolved up front, but only the two-device types read dev2, and
                // they check it for null, so a missing second device only drops the second param.
                DeviceClass dev2 = (DeviceClass)hs.GetDeviceByRef(sensor.DvRef2);

                if ((dev != null) && (Sensor.IsSensor(sensor.Type)))
                {
                    // The primary value is read once and reused by every case below.
                    double value = dev.get_devValue(hs);

                    issDev = new ISSDeviceSensor();
                    // Ids and rooms get a letter prefix, so sensor 12 in room 3 becomes id "S12"
                    // in room "L3", which keeps them distinct from other kinds of entries with the
                    // same number.
                    issDev.id = "S" + sensor.Id;
                    issDev.name = sensor.Name;
                    issDev.room = "L" + sensor.Room;
                    issDev.Device = dev;
                    issDev.type = sensor.Type;

                    switch(sensor.Type)
                    {
                        // These types carry no params at all, so the client only receives id,
                        // name, room and type for them.
                        case ISSDeviceType.DevCO2Alert://the following do not need extra params
                        case ISSDeviceType.DevDimmer:
                        case ISSDeviceType.DevDoor:
                        case ISSDeviceType.DevFlood:
                        case ISSDeviceType.DevLock:
                        case ISSDeviceType.DevMotion:
                        case ISSDeviceType.DevMultiSwitch:
                        case ISSDeviceType.DevThermostat:
                            break;

                        case ISSDeviceType.DevCO2:
                        case ISSDeviceType.DevHygrometry:
                        case ISSDeviceType.DevLuminosity:
                        case ISSDeviceType.DevNoise:
                        case ISSDeviceType.DevPressure:
                        case ISSDeviceType.DevTemperature:
                        case ISSDeviceType.DevUV:
                             {
                                 // Invariant culture keeps the decimal point fixed, so 21.5 is
                                 // always sent as "21.5" and never as "21,5" on a server with a
                                 // comma locale.
                                 var p = new ISSParamObject { key = "Value", value = value.ToString(CultureInfo.InvariantCulture) };
                                 p.unit = sensor.Unit1;
                                 p.graphable = sensor.Graphable1;
                                 issDev.@params.Add(p);
                             }
                            break;

                        case ISSDeviceType.DevGenericSensor://single device, value either as status string or as number
                            {
                                string str;
                                // StringStatus switches from the numeric value to the HomeSeer
                                // status text of the primary device, so the client may get a word
                                // rather than a number.
                                if (sensor.StringStatus)
                                    str = hs.CAPIGetStatus(sensor.DvRef1).Status;
                                else
                                    str = value.ToString(CultureInfo.InvariantCulture);

                                var p = new ISSParamObject { key = "Value", value = str };
                                p.unit = sensor.Unit1;
                                p.graphable = sensor.Graphable1;
                                issDev.@params.Add(p);
                            }
                            break;

                        // Watts comes from the primary device and carries Unit1 and Graphable1;
                        // the total-consumption param is added only when dev2 resolved.
                        case ISSDeviceType.DevElectricity://we need 2 devices dev => watts, dev2 => total consumption
                            {
                                var p = new ISSParamObject { key = "Watts", value = value.ToString(CultureInfo.InvariantCulture) };
                                p.unit = sensor.Unit1;
                                p.graphable = sensor.Graphable1;
                                issDev.@params.Add(p);

                                if (dev2 != null)
                                {
                                    double value2 = dev2.get_devValue(hs);
                                    // The second param takes Unit2 and never sets graphable, so it
                                    // keeps whatever default ISSParamObject gives it.
                                    p = new ISSParamObject { key = "ConsoTotal", value = value2.ToString(CultureInfo.InvariantCulture) };
                                    p.unit = sensor.Unit2;
                                    issDev.@params.Add(p);
                                }
                            } 
                            break;
                        case ISSDeviceType.DevRain://we need 2 devices dev => rain rate, dev2 => rain accumulation
                            {
                                var p = new ISSParamObject { key = "Value", value = value.ToString(CultureInfo.InvariantCulture) };
                                p.unit = sensor.Unit1;
                                p.graphable = sensor.Graphable1;
                                issDev.@params.Add(p);

                                if (dev2 != null)
                                {
                                    double value2 = dev2.get_devValue(hs);
                                    p = new ISSParamObject { key = "Accumulation", value = value2.ToString(CultureInfo.InvariantCulture) };
                                    p.unit = sensor.Unit2;
                                    issDev.@params.Add(p);
                                }
                            }
                            break;
                        case ISSDeviceType.DevTempHygro://we need 2 devices dev => temperature, dev2 => humidity
                            {
                                var p = new ISSParamObject { key = "temp", value = value.ToString(CultureInfo.InvariantCulture) };
                                p.unit = sensor.Unit1;
                                p.graphable = sensor.Graphable1;
                                issDev.@params.Add(p);

                                if (dev2 != null)
                                {
                                    double value2 = dev2.get_devValue(hs);
                                    p = new ISSParamObject { key = "hygro", value = value2.ToString(CultureInfo.InvariantCulture) };
                                    p.unit = sensor.Unit2;
                                    issDev.@params.Add(p);
                                }
                            }
                            break;
                        case ISSDeviceType.DevWind://we need 2 devices dev => Wind Speed, dev2 => Wind Direction
                            {
                                var p = new ISSParamObject { key = "Speed", value = value.ToString(CultureInfo.InvariantCulture) };
                                p.unit = sensor.Unit1;
                                p.graphable = sensor.Graphable1;
                                issDev.@params.Add(p);

                                if (dev2 != null)
                                {
                                    double value2 = dev2.get_devValue(hs);
                                    p = new ISSParamObject { key = "Direction", value = value2.ToString(CultureInfo.InvariantCulture) };
                                    p.unit = sensor.Unit2;
                                    issDev.@params.Add(p);
                                }
                            }
                            break;
                    }


                }

            }
            catch (Exception ex)
            {
                // Logging and nulling here means an exception after the object was created still
                // yields null rather than a partly populated sensor.
                Logger.LogError(ex.ToString());
                issDev = null;
            }

            return issDev;
        }

        /// <summary>
        /// History is read from the database by the primary device reference alone; paramKey takes
        /// no part in the lookup, so every key of this sensor returns the same series.
        /// </summary>
        public override List<ISSHistoDataObject> GetHistoData(string paramKey, long startDate, long endDate)
        {
            var app = ImperiHomeApp.GetInstance();
            int devId = Device.get_Ref(null);

            return app.DB.ReadDevHistoData(devId, startDate, endDate);
        }

    }
}
