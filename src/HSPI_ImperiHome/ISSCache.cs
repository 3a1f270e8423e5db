using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HomeSeerAPI;
using Scheduler.Classes;

namespace HSPI_ImperiHome
{
    /// <summary>
    /// Identity block returned by SystemObject; ISSCache always sets id in its constructor and
    /// leaves apiversion at 1.
    /// </summary>
    public class ISSSystemObject
    {
        public string id { get; set; }
        public int apiversion { get; set; }
    }

    /// <summary>
    /// Room entry whose equality and hash use id alone, so two entries with the same id but
    /// different names count as one inside a HashSet.
    /// </summary>
    public class ISSRoomObject
    {
        public string id { get; set; }
        public string name { get; set; }

        public override bool Equals(object obj)
        {
            var roomObject = obj as ISSRoomObject;
            if (roomObject == null)
                return false;
            
            return id == roomObject.id;
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }
    }

    public class ISSCache
    {
        /// <summary>
        /// Singleton app object; it supplies the HS interface, the INI file name, the instance name
        /// and the configured device lists read by the build methods.
        /// </summary>
        private readonly ImperiHomeApp m_app;
        private readonly IHSApplication m_hs;
        /// <summary>
        /// Starts as "HS3" with apiversion 1; the constructor overwrites id in both of its
        /// branches, so "HS3" alone is never what callers see.
        /// </summary>
        private readonly ISSSystemObject m_systemObject = new ISSSystemObject { id = "HS3", apiversion = 1 };
        /// <summary>
        /// BuildListOfRooms fills a local set and only then assigns it here, so a set stored in
        /// this field is never modified afterwards.
        /// </summary>
        private HashSet<ISSRoomObject> m_rooms = new HashSet<ISSRoomObject>();
        /// <summary>
        /// One dictionary per device kind, keyed by the integer that FindDevice parses after the
        /// kind prefix. The fields are not readonly because Build and the rebuild methods swap in
        /// new dictionaries, while the single-entry Update and Remove methods edit the current one.
        /// </summary>
        private ConcurrentDictionary<int, ISSDeviceObject> m_events = new ConcurrentDictionary<int, ISSDeviceObject>();
        private ConcurrentDictionary<int, ISSDeviceObject> m_cameras = new ConcurrentDictionary<int, ISSDeviceObject>();
        private ConcurrentDictionary<int, ISSDeviceObject> m_sensors = new ConcurrentDictionary<int, ISSDeviceObject>();
        private ConcurrentDictionary<int, ISSDeviceObject> m_securityDevices = new ConcurrentDictionary<int, ISSDeviceObject>();
        private ConcurrentDictionary<int, ISSDeviceObject> m_multiSwitchs = new ConcurrentDictionary<int, ISSDeviceObject>();
        private ConcurrentDictionary<int, ISSDeviceObject> m_rgbLights = new ConcurrentDictionary<int, ISSDeviceObject>();
        private ConcurrentDictionary<int, ISSDeviceObject> m_shutters = new ConcurrentDictionary<int, ISSDeviceObject>();
        private ConcurrentDictionary<int, ISSDeviceObject> m_autoGenDevices = new ConcurrentDictionary<int, ISSDeviceObject>();

        /// <summary>
        /// Needs the ImperiHomeApp singleton and its HS interface to be ready, because the INI
        /// setting is read during construction.
        /// </summary>
        public ISSCache()
        {
            m_app = ImperiHomeApp.GetInstance();
            m_hs = m_app.HS;

            // An empty system_id setting selects a generated id; any other value is used exactly
            // as stored. Example: no setting, machine name SERVER1 and instance Second give "HS3
            // SERVER1 Second"; with no instance the result is "HS3 SERVER1".
            var prefix = m_hs.GetINISetting("ISS", "system_id", "", m_app.IniFile);

            if (String.IsNullOrEmpty(prefix))
            {
                m_systemObject.id = "HS3 " + System.Environment.MachineName;

                if (!String.IsNullOrEmpty(m_app.Instance))
                    m_systemObject.id += " " + m_app.Instance;
            }
            else
            {
                m_systemObject.id = prefix;
            }
        }

        public ISSSystemObject SystemObject
        {
            get { return m_systemObject; }
        }

        public IEnumerable<ISSRoomObject> ISSRooms
        {
            // Returns the set held at the time of the call; a later rebuild assigns a new set and
            // does not change this one.
            get { return m_rooms; }
        }

        public IEnumerable<ISSDeviceObject> ISSDevices
        {
            get { return m_autoGenDevices.Values
                  .Concat(m_securityDevices.Values)
                  .Concat(m_sensors.Values)
                  .Concat(m_multiSwitchs.Values)
                  .Concat(m_rgbLights.Values)
                  .Concat(m_shutters.Values)
                  .Concat(m_cameras.Values)
                  .Concat(m_events.Values);
                }
        }

        /// <summary>
        /// The first character picks the dictionary and is tested case-insensitively; the rest must
        /// parse as an int. Example: "m12" parses to 12, starts with "m" and returns
        /// m_multiSwitchs[12] if that key exists. A number that will not parse, a prefix other than
        /// d, m, r, h, y, e or s, or a missing key all give null.
        /// </summary>
        public ISSDeviceObject FindDevice(String deviceId)
        {
            ISSDeviceObject device = null;
            int deviceIdInt;

            if (Int32.TryParse(deviceId.Substring(1), out deviceIdInt))
            {
                if (deviceId.ToLower().StartsWith("d"))
                {
                    if (m_autoGenDevices.ContainsKey(deviceIdInt))
                        device = m_autoGenDevices[deviceIdInt];
                }
                else if (deviceId.ToLower().StartsWith("m"))
                {
                    if (m_multiSwitchs.ContainsKey(deviceIdInt))
                        device = m_multiSwitchs[deviceIdInt];
                }
                else if (deviceId.ToLower().StartsWith("r"))
                {
                    if (m_rgbLights.ContainsKey(deviceIdInt))
                        device = m_rgbLights[deviceIdInt];
                }
                else if (deviceId.ToLower().StartsWith("h"))
                {
                    if (m_shutters.ContainsKey(deviceIdInt))
                        device = m_shutters[deviceIdInt];
                }
                else if (deviceId.ToLower().StartsWith("y"))
                {
                    if (m_securityDevices.ContainsKey(deviceIdInt))
                        device = m_securityDevices[deviceIdInt];
                }
                else if (deviceId.ToLower().StartsWith("e"))
                {
                    if (m_events.ContainsKey(deviceIdInt))
                        device = m_events[deviceIdInt];
                }
                else if (deviceId.ToLower().StartsWith("s"))
                {
                    if (m_sensors.ContainsKey(deviceIdInt))
                        device = m_sensors[deviceIdInt];
                }
            }

            return device;
        }

        /// <summary>
        /// Starts Build on a new task and returns at once without any completion signal. Until the
        /// task ends, readers see the previous collections, which are empty the first time, and
        /// each one switches over as its assignment in Build runs.
        /// </summary>
        public void BuildAsync()
        {
            var taskCacheBuilder = new Task(() => Build());
            taskCacheBuilder.Start();
        }

        /// <summary>
        /// Order matters for rooms: BuildListOfRooms walks m_autoGenDevices, so it must run after
        /// that field has been replaced. Each BuildListOf method catches its own errors and returns
        /// what it had collected, so one failing kind does not stop the others from being rebuilt.
        /// The outer catch only logs at debug level.
        /// </summary>
        public void Build()
        {
            try
            {
                Logger.LogDebug("Start building cache");
                m_events = BuildListOfEvents();
                m_autoGenDevices = BuildListOfAutoGenDevices();
                m_securityDevices = BuildListOfSecurityDevices();
                m_sensors = BuildListOfSensors();
                m_multiSwitchs = BuildListOfMultiSwitchs();
                m_rgbLights = BuildListOfRGBLights();
                m_shutters = BuildListOfShutters();
                m_cameras = BuildListOfCameras();
                m_rooms = BuildListOfRooms();
                Logger.LogDebug("End building cache");
            }
            catch (Exception ex)
            {
                Logger.LogDebug(ex.ToString());
            }
        }

        #region Fonctions dédiées aux rooms
        private HashSet<ISSRoomObject> BuildListOfRooms()
        {
            var rooms = new HashSet<ISSRoomObject>();
                       
            try
            {
                foreach (var device in m_autoGenDevices.Values)
                {
                    var roomName = m_app.GetDeviceGroup(device.Device);
                    rooms.Add(new ISSRoomObject {id = "L" + roomName, name = roomName});
                }
                foreach (var device in m_app.SecurityDevices)
                {
                    var roomName = device.Room;
                    rooms.Add(new ISSRoomObject { id = "L" + roomName, name = roomName });
                }
                foreach (var device in m_app.Sensors)
                {
                    var roomName = device.Room;
                    rooms.Add(new ISSRoomObject { id = "L" + roomName, name = roomName });
                }
                foreach (var device in m_app.MultiSwitchs)
                {
                    var roomName = device.Room;
                    rooms.Add(new ISSRoomObject { id = "L" + roomName, name = roomName });
                }
                foreach (var device in m_app.RGBLights)
                {
                    var roomName = device.Room;
                    rooms.Add(new ISSRoomObject { id = "L" + roomName, name = roomName });
                }
                foreach (var device in m_app.Shutters)
                {
                    var roomName = device.Room;
                    rooms.Add(new ISSRoomObject { id = "L" + roomName, name = roomName });
                }
                foreach (var device in m_app.Cameras)
                {
                    var roomName = device.Room;
                    rooms.Add(new ISSRoomObject { id = "L" + roomName, name = roomName });
                }

             
                // An event group becomes a room only when the app marks it enabled, the same group
                // filter that BuildListOfEvents applies to events.
                strEventGroupData[] eventsGroupData = m_hs.Event_Group_Info_All();
                if (eventsGroupData != null)
                {
                    for (int i = 0; i < eventsGroupData.Length; i++)
                    {
                        if (m_app.IsEventGroupEnabled(eventsGroupData[i].GroupID))
                            rooms.Add(new ISSRoomObject {id = "G" + eventsGroupData[i].GroupID.ToString(), name = eventsGroupData[i].GroupName});
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }

            return rooms;
        }

        #endregion

        #region Fonctions dédiées aux events

        /// <summary>
        /// Keeps an event only when both its group and the event itself are enabled, and keys it by
        /// Event_Ref. A null result from FromEvent drops the event, and a repeated ref keeps the
        /// last conversion. On an exception, the partly filled dictionary is returned.
        /// </summary>
        private ConcurrentDictionary<int, ISSDeviceObject> BuildListOfEvents()
        {
            var events = new ConcurrentDictionary<int, ISSDeviceObject>();

            try
            {
                var eventsList = m_hs.Event_Info_All();
                if (eventsList != null)
                {
                    for (var i = 0; i < eventsList.Length; i++)
                    {
                        var eventRef = eventsList[i].Event_Ref;
                        if (m_app.IsEventGroupEnabled(eventsList[i].GroupID) && m_app.IsEventEnabled(eventRef))
                        {
                            var newDevice = ISSDeviceScene.FromEvent(eventsList[i]);
                            if (newDevice != null)
                            {
                                events.AddOrUpdate(eventRef, newDevice, (k, v) => newDevice);
                            }
                        }
                    }
                }            
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }

            return events;
        }

        #endregion

        #region Functions dédiées aux Auto-generated devices

        /// <summary>
        /// Walks every AutoGenDeviceType value and uses its integer value as an index into
        /// m_app.AllAutoGenDevices, so that array must hold one dictionary per enum value at the
        /// matching position. UpdateDevice relies on the same position-to-type mapping. An entry is
        /// kept only when it is enabled, is found in HomeSeer by its key ref, and converts to an
        /// object that has a Device attached.
        /// </summary>
        private ConcurrentDictionary<int, ISSDeviceObject> BuildListOfAutoGenDevices()
        {
            var devices = new ConcurrentDictionary<int, ISSDeviceObject>();

            try
            {
                // for all autogen devices type
                foreach (var agt in (AutoGenDeviceType[])Enum.GetValues(typeof(AutoGenDeviceType)))
                {
                    // for all autogen device in each type
                    foreach (var autoGenEntry in m_app.AllAutoGenDevices[(int)agt])
                    {
                        if (m_app.IsAutoGenDeviceEnabled(agt, autoGenEntry.Key))
                        {
                            var rootDevice = (DeviceClass)m_hs.GetDeviceByRef(autoGenEntry.Key);
                            if (rootDevice != null)
                            {
                                var newDevice = ISSDeviceObject.FromDevice(rootDevice);
                                if (newDevice != null && newDevice.Device != null)
                                    devices.AddOrUpdate(autoGenEntry.Key, newDevice, (k, v) => newDevice);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }

            return devices;
        }

        #endregion

        #region Fonctions dédiées aux Cameras

        /// <summary>
        /// The configured kinds share one pattern: convert each object from the app's list, skip
        /// null results, and key the result by the object's Id so a later Update or Remove call
        /// with the same Id finds it.
        /// </summary>
        private ConcurrentDictionary<int, ISSDeviceObject> BuildListOfCameras()
        {
            var cameras = new ConcurrentDictionary<int, ISSDeviceObject>();

            try
            {
                foreach (var camera in m_app.Cameras)
                {
                    var newDevice = ISSDeviceObject.FromCamera(camera);
                    if (newDevice != null)
                    {
                        cameras.AddOrUpdate(camera.Id, newDevice, (k, v) => newDevice);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }

            return cameras;            
        }

        #endregion

        #region Fonctions dédiées aux SecurityDevices

        /// <summary>
        /// FindDevice reaches these entries with the prefix y followed by the SecurityDevice Id.
        /// </summary>
        private ConcurrentDictionary<int, ISSDeviceObject> BuildListOfSecurityDevices()
        {
            var securityDevices = new ConcurrentDictionary<int, ISSDeviceObject>();

            try
            {
                foreach (var secDevice in m_app.SecurityDevices)
                {
                    var newDevice = ISSDeviceSecurityDevice.FromSecurityDevice(secDevice);
                    if (newDevice != null)
                        securityDevices.AddOrUpdate(secDevice.Id, newDevice, (k, v) => newDevice);                    
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }

            return securityDevices;
        }

        #endregion

        #region Fonctions dédiées aux Sensors

        /// <summary>
        /// FindDevice reaches these entries with the prefix s followed by the Sensor Id.
        /// </summary>
        private ConcurrentDictionary<int, ISSDeviceObject> BuildListOfSensors()
        {
            var sensors = new ConcurrentDictionary<int, ISSDeviceObject>();

            try
            {
                foreach (var sensor in m_app.Sensors)
                {
                    var newDevice = ISSDeviceSensor.FromSensor(sensor);
                    if (newDevice != null)
                        sensors.AddOrUpdate(sensor.Id, newDevice, (k, v) => newDevice);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }

            return sensors;
        }

        #endregion

        #region Fonctions dédiées aux MultiSwitchs

        /// <summary>
        /// Keyed by MultiSwitch Id, the same number ISSDeviceMultiSwitch puts after "M" in its id,
        /// so FindDevice("M" + Id) returns it.
        /// </summary>
        private ConcurrentDictionary<int, ISSDeviceObject> BuildListOfMultiSwitchs()
        {
            var multiSwitchs = new ConcurrentDictionary<int, ISSDeviceObject>();

            try
            {
                foreach (var multi in m_app.MultiSwitchs)
                {
                    var newDevice = ISSDeviceMultiSwitch.FromMultiSwitch(multi);
                    if (newDevice != null)
                        multiSwitchs.AddOrUpdate(multi.Id, newDevice, (k, v) => newDevice);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }

            return multiSwitchs;
        }

        #endregion

        #region Fonctions dédiées aux RGBLights

        /// <summary>
        /// FindDevice reaches these entries with the prefix r followed by the RGBLight Id.
        /// </summary>
        private ConcurrentDictionary<int, ISSDeviceObject> BuildListOfRGBLights()
        {
            var rgbLights = new ConcurrentDictionary<int, ISSDeviceObject>();

            try
            {
                foreach (var rgb in m_app.RGBLights)
                {
                    var newDevice = ISSDeviceRGBLight.FromRGBLight(rgb);
                    if (newDevice != null)
                        rgbLights.AddOrUpdate(rgb.Id, newDevice, (k, v) => newDevice);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }

            return rgbLights;
        }

        #endregion

        #region Fonctions dédiées aux Shutters
        
        /// <summary>
        /// FindDevice reaches these entries with the prefix h followed by the Shutter Id.
        /// </summary>
        private ConcurrentDictionary<int, ISSDeviceObject> BuildListOfShutters()
        {
            var shutters = new ConcurrentDictionary<int, ISSDeviceObject>();

            try
            {
                foreach (var shu in m_app.Shutters)
                {
                    var newDevice = ISSDeviceShutter.FromShutter(shu);
                    if (newDevice != null)
                        shutters.AddOrUpdate(shu.Id, newDevice, (k, v) => newDevice);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }

            return shutters;
        }

        #endregion

        #region Dynamic update function

        public void UpdateDevice(int dvRef)
        {
            try
            {
                var rootDevice = (DeviceClass)m_hs.GetDeviceByRef(dvRef);
                var newDevice = ISSDeviceObject.FromDevice(rootDevice);

                if (newDevice != null)
                {
                    var dvRefReal = newDevice.Device.get_Ref(null);
                    var autoGenType = Array.FindIndex(m_app.AllAutoGenDevices, devices => devices.ContainsKey(dvRefReal));
                    // Example: ref 57 found in list 2 and disabled for type 2 returns here with
                    // the dictionary unchanged.
                    if (autoGenType >= 0 && !m_app.IsAutoGenDeviceEnabled((AutoGenDeviceType)autoGenType, dvRefReal))
                        return;
                    m_autoGenDevices.AddOrUpdate(dvRefReal, newDevice, (k, v) => newDevice);

                    Logger.LogDebug("ISSCache: Device {0} (ref={1}) added or updated", newDevice.name, dvRefReal);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
        }

        public void RemoveDevice(int dvRef)
        {
            try
            {
                ISSDeviceObject device;
                if (m_autoGenDevices.TryRemove(dvRef, out device) && device != null)
                    Logger.LogDebug("ISSCache: Device {0} (ref={1}) removed", device.name, dvRef);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// Patches one entry by Id. If conversion returns null, any previous entry for that Id
        /// stays as it was; the other Update methods below behave the same way.
        /// </summary>
        public void UpdateSecurityDevice(SecurityDevice sec)
        {
            try
            {
                var newDevice = ISSDeviceSecurityDevice.FromSecurityDevice(sec);
                if (newDevice != null)
                {
                    m_securityDevices.AddOrUpdate(sec.Id, newDevice, (k, v) => newDevice);
                    Logger.LogDebug("ISSCache: Security Device {0} (id={1}) added or updated", sec.Name, sec.Id);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// Removal uses only sec.Id, so an Id that is not present just skips the log line; the
        /// other Remove methods work the same way.
        /// </summary>
        public void RemoveSecurityDevice(SecurityDevice sec)
        {
            try
            {
                ISSDeviceObject device;
                if (m_securityDevices.TryRemove(sec.Id, out device))
                    Logger.LogDebug("ISSCache: Security Device {0} (id={1}) removed", sec.Name, sec.Id);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
        }

        public void UpdateSensor(Sensor sensor)
        {
            try
            {
                var newDevice = ISSDeviceSensor.FromSensor(sensor);
                if (newDevice != null)
                {
                    m_sensors.AddOrUpdate(sensor.Id, newDevice, (k, v) => newDevice);
                    Logger.LogDebug("ISSCache: Sensor {0} (id={1}) added or updated", sensor.Name, sensor.Id);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
        }

        public void RemoveSensor(Sensor sen)
        {
            try
            {
                ISSDeviceObject device;
                if (m_sensors.TryRemove(sen.Id, out device))
                    Logger.LogDebug("ISSCache: Sensor {0} (id={1}) removed", sen.Name, sen.Id);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// Converts the whole object again, so the stored Choices list and Value reflect the
        /// device's controls, hidden settings and status at the time of this call.
        /// </summary>
        public void UpdateMultiSwitch(MultiSwitch mul)
        {
            try
            {
                var newDevice = ISSDeviceMultiSwitch.FromMultiSwitch(mul);
                if (newDevice != null)
                {
                    m_multiSwitchs.AddOrUpdate(mul.Id, newDevice, (k, v) => newDevice);
                    Logger.LogDebug("ISSCache: MultiSwitch {0} (id={1}) added or updated", mul.Name, mul.Id);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
        }

        public void RemoveMultiSwitch(MultiSwitch mul)
        {
            try
            {
                ISSDeviceObject device;
                if (m_multiSwitchs.TryRemove(mul.Id, out device))
                    Logger.LogDebug("ISSCache: MultiSwitch {0} (id={1}) removed", mul.Name, mul.Id);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
        }

        public void UpdateRGBLight(RGBLight rgb)
        {
            try
            {
                var newDevice = ISSDeviceRGBLight.FromRGBLight(rgb);
                if (newDevice != null)
                {
                    m_rgbLights.AddOrUpdate(rgb.Id, newDevice, (k, v) => newDevice);
                    Logger.LogDebug("ISSCache: RGBLight {0} (id={1}) added or updated", rgb.Name, rgb.Id);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
        }

        public void RemoveRGBLight(RGBLight rgb)
        {
            try
            {
                ISSDeviceObject device;
                if (m_rgbLights.TryRemove(rgb.Id, out device))
                    Logger.LogDebug("ISSCache: RGBLight {0} (id={1}) removed", rgb.Name, rgb.Id);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
        }

        public void UpdateShutter(Shutter shu)
        {
            try
            {
                var newDevice = ISSDeviceShutter.FromShutter(shu);
                if (newDevice != null)
                {
                    m_shutters.AddOrUpdate(shu.Id, newDevice, (k, v) => newDevice);
                    Logger.LogDebug("ISSCache: Shutter {0} (id={1}) added or updated", shu.Name, shu.Id);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
        }

        public void RemoveShutter(Shutter shu)
        {
            try
            {
                ISSDeviceObject device;
                if (m_shutters.TryRemove(shu.Id, out device))
                    Logger.LogDebug("ISSCache: Shutter {0} (id={1}) removed", shu.Name, shu.Id);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// Uses the base-class FromCamera, as BuildListOfCameras does, so single updates and full
        /// builds produce the same object shape.
        /// </summary>
        public void UpdateCamera(Camera cam)
        {
            try
            {
                var newDevice = ISSDeviceObject.FromCamera(cam);
                if (newDevice != null)
                {
                    m_cameras.AddOrUpdate(cam.Id, newDevice, (k, v) => newDevice);
                    Logger.LogDebug("ISSCache: Camera {0} (id={1}) added or updated", cam.Name, cam.Id);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
        }

        public void RemoveCamera(Camera cam)
        {
            try
            {
                ISSDeviceObject device;
                if (m_cameras.TryRemove(cam.Id, out device))
                    Logger.LogDebug("ISSCache: Camera {0} (id={1}) removed", cam.Name, cam.Id);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// called after a group rename or creation or deletion
        /// </summary>
        public void UpdateRooms()
        {
            try
            {
                m_rooms = BuildListOfRooms();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// called after an event creation or deletion
        /// </summary>
        public void UpdateEvents()
        {
            try
            {
                // Replaces the whole dictionary, so events deleted or disabled since the last
                // build disappear in one step.
                m_events = BuildListOfEvents();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
        }

        public void UpdateAutoGenDevices()
        {
            try
            {
                m_autoGenDevices = BuildListOfAutoGenDevices();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
        }

        #endregion


    }
}
