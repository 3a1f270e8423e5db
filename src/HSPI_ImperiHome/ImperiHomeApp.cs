/*
 * Core singleton of a HomeSeer plug-in that publishes HomeSeer devices, events and user-defined
 * items (cameras, sensors, security devices, multi-switches, RGB lights, shutters) through an ISS
 * server fed by an ISSCache, and that forwards speech to Control API devices. Init needs HS and
 * HSCallback to be set, and Instance should be set before it because it picks the INI file. Init
 * reads settings, registers pages and links, and then, on a background task, loads devices and
 * items, builds the cache, subscribes to HomeSeer events and starts the server and a polling
 * timer. HSEvent refreshes the cached items bound to a changed device. The Set, Add and Delete
 * methods find an item by Id, change it, save it and refresh the cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using HomeSeerAPI;
using static HomeSeerAPI.CAPI;
using static HomeSeerAPI.DeviceTypeInfo_m;
using Scheduler.Classes;

namespace HSPI_ImperiHome
{   
	/// <summary>
	/// A process-wide singleton obtained through GetInstance; the private constructor keeps other
	/// code from creating a second copy.
	/// </summary>
	class ImperiHomeApp
	{
		/// <summary>
		/// Used as the plug-in name in every HomeSeer registration, as the prefix of the INI file
		/// name and as the interface name of the devices created here.
		/// </summary>
		public const string PLUGIN_IN_NAME_SHORT = "ImperiHome";

		/// <summary>
		/// Section names in the plug-in INI file; the sections read or written in this class are
		/// GENERAL, SENSORS, DEVICES, SPEAK_PROXY and EVENTS.
		/// </summary>
		public const string INI_SECTION_GENERAL = "GENERAL";
		public const string INI_SECTION_ISS = "ISS";
		public const string INI_SECTION_CAMERAS = "CAMERAS";
		public const string INI_SECTION_SENSORS = "SENSORS";
		public const string INI_SECTION_SECURITY_DEVICES = "SECURITY_DEVICES";
		public const string INI_SECTION_MULTI_SWITCH = "MULTI_SWITCH";
		public const string INI_SECTION_RGB_LIGHTS = "RGB_LIGHTS";
		public const string INI_SECTION_SHUTTERS = "SHUTTERS";
		public const string INI_SECTION_DEVICES = "DEVICES";
		public const string INI_CONTROL_API_DEVICES = "CONTROL_API_DEVICES";
		public const string INI_SECTION_SPEAK_PROXY = "SPEAK_PROXY";
		public const string INI_SECTION_EVENTS = "EVENTS";

		/// <summary>
		/// Devices created by CreateDevice get this as Location and the instance name as Location2,
		/// which keeps devices from several instances apart.
		/// </summary>
		private const string DEV_LOCATION = "ImperiHome"; 
		private const string DEV_TYPE = "ImperiHome";
		public const string IMAGES_DIR = "images/ImperiHome/";

		/// <summary>
		/// Created lazily by GetInstance; s_objLock guards only the first creation.
		/// </summary>
		private static ImperiHomeApp s_objSingletonInstance = null;
		private static readonly object s_objLock = new object();

		private HomeSeerAPI.IAppCallbackAPI m_hsCallback = null;
		private IHSApplication m_hs = null;
		/// <summary>
		/// Volatile because it is written by Init and Shutdown and may be read from other threads,
		/// such as the background initialisation task or timer callbacks.
		/// </summary>
		private volatile bool m_willShutDown;
		private string m_instance = "";
		/// <summary>
		/// Default name for the root instance; the Instance setter replaces it when a non-empty
		/// instance name is given.
		/// </summary>
		private string m_iniFile = $"{PLUGIN_IN_NAME_SHORT}.ini";
		private WebConfig m_configPage;
		/// <summary>
		/// Stays null unless something else assigns it; while it is null, SetDeviceAttributes
		/// creates child devices without linking them to a root device.
		/// </summary>
		private DeviceClass m_rootDev = null;
		private ISSCache m_cache;
		/// <summary>
		/// Maps every HomeSeer device ref to the key "Location2 Location Name", trimmed. The
		/// dictionary also serves as the lock object for itself and for m_allAutoGenDevices during
		/// builds and configuration changes.
		/// </summary>
		private Dictionary<int, string> m_allDevices = new Dictionary<int, string>();
		/// <summary>
		/// One dictionary per AutoGenDeviceType, indexed by the enum value cast to int. Because
		/// Init and RebuildListOfAllDevices loop over every enum value, that enum's values must
		/// stay within 0 to 3.
		/// </summary>
		private Dictionary<int, string>[] m_allAutoGenDevices = new[] {
			new Dictionary<int, string>(), new Dictionary<int, string>(), new Dictionary<int, string>(), new Dictionary<int, string>()
		};
		private List<Camera> m_cameras;
		private List<Sensor> m_sensors;
		private List<SecurityDevice> m_securityDevices;
		private List<MultiSwitch> m_multiSwitchs;
		private List<RGBLight> m_rgbLights;
		private List<Shutter> m_shutters;
		private string m_groupDevicesBy;
		private bool m_globalTempScaleF;

		/// <summary>
		/// These sets hold exceptions to the default. When events are enabled by default they list
		/// the disabled event ids or group ids; otherwise they list the enabled ones.
		/// </summary>
		private HashSet<int> m_filteredEvents = new HashSet<int>();
		private HashSet<int> m_filteredEventGroups = new HashSet<int>();

		private bool m_eventsEnabledByDefault = true;
		/// <summary>
		/// The same exception-list scheme as the event sets, with one set per AutoGenDeviceType.
		/// How each set is read depends on the matching entry in m_autoGenDevicesEnabledByDefault.
		/// </summary>
		private HashSet<int>[] m_filteredAutoGenDevices = new[] {
			new HashSet<int>(), new HashSet<int>(), new HashSet<int>(), new HashSet<int>()
		};
		private bool[] m_autoGenDevicesEnabledByDefault = new[] {
			true, true, true, true
		};

		private List<ControlAPI> m_controlAPIDevices;
		private bool m_actAsSpeakProxy;
		private bool m_useCustomHttpServer = true;
		private bool m_forwardSpeakActionsToHS = true;
		/// <summary>
		/// Initialised to -1 and loaded from the INI file with -1 as the default; the value is
		/// passed unchanged to ControlAPI.Speak.
		/// </summary>
		private int m_speakProxyVolume = -1;
		
		private System.Timers.Timer m_pollingTimer;
		/// <summary>
		/// The interval is in milliseconds, as System.Timers.Timer expects; the INI default of
		/// 3600000 means one poll per hour.
		/// </summary>
		private int m_pollingInterval;

		private ImperiHomeApp()
		{
		}

		~ImperiHomeApp()
		{
		}

		public static ImperiHomeApp GetInstance()
		{
			// Double-checked locking: the outer test skips the lock once the instance exists, and
			// the inner test stops two threads that both passed the outer test from each creating
			// an instance.
			if (s_objSingletonInstance == null)
			{
				lock (s_objLock)
				{
					if (s_objSingletonInstance == null)
					{
						s_objSingletonInstance = new ImperiHomeApp();
					}
				}
			}
			return s_objSingletonInstance;
		}

		public Triggers Triggers { get; protected set; }
		public Actions Actions { get; protected set; }
		public ISSServer ISSServer { get; protected set; }
		/// <summary>
		/// This is null until the background task started by Init has created the cache, so callers
		/// that run during start-up may get null.
		/// </summary>
		public ISSCache ISSCache => m_cache;
		public Database DB { get; protected set; }

		public IAppCallbackAPI HSCallback
		{
			get => m_hsCallback;
			set => m_hsCallback = value;
		}
		public IHSApplication HS
		{
			get => m_hs;
			set => m_hs = value;
		}
		public bool WillShutDown
		{
			get => m_willShutDown;
			set => m_willShutDown = value;
		}

		public string Instance
		{
			get => m_instance;
			set
			{
				// Setting an empty name leaves IniFile as it was. A non-empty name gives the file
				// "ImperiHome_<name>.ini", with the name passed through Util.RemoveNonAlphanum
				// first.
				m_instance = value;
				if (m_instance != "")
				{
					m_iniFile = $"{PLUGIN_IN_NAME_SHORT}_" + Util.RemoveNonAlphanum(m_instance) + ".ini";
				}
			}
		}
		public string IniFile => m_iniFile;

		public Dictionary<int, string> AllDevices => m_allDevices;
		public Dictionary<int, string>[] AllAutoGenDevices => m_allAutoGenDevices;
		public Dictionary<int, string> AllThermostats => m_allAutoGenDevices[(int)AutoGenDeviceType.Thermostat];
		public Dictionary<int, string> AllOnOffDevices => m_allAutoGenDevices[(int)AutoGenDeviceType.OnOffDevice];
		public Dictionary<int, string> AllDimmers => m_allAutoGenDevices[(int)AutoGenDeviceType.Dimmer];
		public Dictionary<int, string> AllDoorLocks => m_allAutoGenDevices[(int)AutoGenDeviceType.DoorLock];

		public string GroupDevicesBy
		{
			get => m_groupDevicesBy;
			set
			{
				// The INI file is written only when the value actually changes. GetDeviceGroup
				// understands location1, location2, location1_location2 and location2_location1.
				if (value != m_groupDevicesBy)
				{
					m_groupDevicesBy = value;
					m_hs.SaveINISetting(INI_SECTION_DEVICES, "group_by", m_groupDevicesBy, IniFile);
				}
			}
		}

		public bool EventsEnabledByDefault
		{
			get => m_eventsEnabledByDefault;
			set
			{
				// The filter sets must be reloaded because the INI key they come from depends on
				// the default, for example "disabled_events" versus "enabled_events". After that,
				// events and rooms in the cache are refreshed.
				if (value != m_eventsEnabledByDefault)
				{
					m_eventsEnabledByDefault = value;
					m_hs.SaveINISetting(INI_SECTION_EVENTS, "events_enabled_by_default", m_eventsEnabledByDefault.ToString(), IniFile);
					LoadFilteredEvents();
					m_cache.UpdateEvents();
					m_cache.UpdateRooms();
				}
			}
		}

		public bool ThermostatEnabledByDefault
		{
			get => m_autoGenDevicesEnabledByDefault[(int)AutoGenDeviceType.Thermostat];
			set => SetAutoGenDeviceEnabledByDefault(AutoGenDeviceType.Thermostat, value);
		}

		public bool OnOffDevicesEnabledByDefault
		{
			get => m_autoGenDevicesEnabledByDefault[(int)AutoGenDeviceType.OnOffDevice];
			set => SetAutoGenDeviceEnabledByDefault(AutoGenDeviceType.OnOffDevice, value);
		}

		public bool DimmerEnabledByDefault
		{
			get => m_autoGenDevicesEnabledByDefault[(int)AutoGenDeviceType.Dimmer];
			set => SetAutoGenDeviceEnabledByDefault(AutoGenDeviceType.Dimmer, value);
		}

		public bool DoorLocksEnabledByDefault
		{
			get => m_autoGenDevicesEnabledByDefault[(int)AutoGenDeviceType.DoorLock];
			set => SetAutoGenDeviceEnabledByDefault(AutoGenDeviceType.DoorLock, value);
		}

		/// <summary>
		/// The default is stored under a key built from the lower-cased type name, for example
		/// "onoffdevice_enabled_by_default" for OnOffDevice. The filter set is then reloaded, since
		/// its key switches between "disabled_onoffdevice" and "enabled_onoffdevice".
		/// </summary>
		private void SetAutoGenDeviceEnabledByDefault(AutoGenDeviceType type, bool enabled)
		{
			if (enabled != m_autoGenDevicesEnabledByDefault[(int)type])
			{
				m_autoGenDevicesEnabledByDefault[(int)type] = enabled;
				m_hs.SaveINISetting(INI_SECTION_DEVICES, $"{type.ToString().ToLower()}_enabled_by_default", enabled.ToString(), IniFile);
				LoadFilteredAutoGenDevices(type);
				m_cache.UpdateAutoGenDevices();
				m_cache.UpdateRooms();
			}
		}

		public List<Camera> Cameras => m_cameras;
		public List<Sensor> Sensors => m_sensors;
		public List<SecurityDevice> SecurityDevices => m_securityDevices;
		public List<MultiSwitch> MultiSwitchs => m_multiSwitchs;
		public List<RGBLight> RGBLights => m_rgbLights;
		public List<Shutter> Shutters => m_shutters;

		public List<ControlAPI> ControlAPIDevices => m_controlAPIDevices;
		public bool ActAsSpeakProxy
		{
			get => m_actAsSpeakProxy;
			set
			{
				// The setting is saved every time. HomeSeer registration changes only on a
				// transition, so setting the same value twice does not register or unregister the
				// proxy twice.
				bool previousValue = m_actAsSpeakProxy;
				m_actAsSpeakProxy = value;
				m_hs.SaveINISetting(INI_SECTION_SPEAK_PROXY, "enable", m_actAsSpeakProxy.ToString(), IniFile);
				if (m_actAsSpeakProxy && !previousValue)
				{
					m_hsCallback.RegisterProxySpeakPlug(PLUGIN_IN_NAME_SHORT, m_instance);
				}
				else if (!m_actAsSpeakProxy & previousValue)
				{
					m_hsCallback.UnRegisterProxySpeakPlug(PLUGIN_IN_NAME_SHORT, m_instance);
				}
			}
		}

		public bool ForwardSpeakActionsToHS
		{
			get => m_forwardSpeakActionsToHS;
			set
			{
				m_forwardSpeakActionsToHS = value;
				m_hs.SaveINISetting(INI_SECTION_SPEAK_PROXY, "forward_to_hs", m_forwardSpeakActionsToHS.ToString(), IniFile);
			}
		}

		public int SpeakProxyVolume
		{
			get => m_speakProxyVolume;
			set
			{
				m_speakProxyVolume = value;
				m_hs.SaveINISetting(INI_SECTION_SPEAK_PROXY, "volume", m_speakProxyVolume.ToString(), IniFile);
			}
		}

		public bool UseCustomHttpServer
		{
			get => m_useCustomHttpServer;
			set
			{
				// Any change stops the running ISS server and starts the other kind through
				// InitISSServer, using the current cache.
				if (value != m_useCustomHttpServer)
				{
					m_useCustomHttpServer = value;
					m_hs.SaveINISetting(INI_SECTION_GENERAL, "use_custom_http_server", m_useCustomHttpServer.ToString(), IniFile);
					InitISSServer();
				}
			}
		}


		/// <summary>
		/// Returns an empty string on success, or the exception text after setting WillShutDown.
		/// Work started on the background task is not waited for, and its failures are only logged.
		/// </summary>
		public string Init()
		{
			string returnVal = "";
			try
			{
				Logger.Init();
				Logger.LogInfo("{0} version {1}", PLUGIN_IN_NAME_SHORT, System.Reflection.Assembly.GetEntryAssembly().GetName().Version);

				Triggers = new Triggers();
				Actions = new Actions();

				// This reads HomeSeer's own settings.ini rather than the plug-in INI file;
				// GetTempUnit uses it as the fallback temperature unit.
				m_globalTempScaleF = Convert.ToBoolean(m_hs.GetINISetting("Settings", "gGlobalTempScaleF", "True", "settings.ini"));

				m_groupDevicesBy = m_hs.GetINISetting(INI_SECTION_DEVICES, "group_by", "location1", IniFile);

				m_actAsSpeakProxy = Convert.ToBoolean(m_hs.GetINISetting(INI_SECTION_SPEAK_PROXY, "enable", "false", IniFile));
				if (m_actAsSpeakProxy)
				{
					// This registration mirrors the ActAsSpeakProxy setter, which is skipped here
					// because the field is assigned directly.
					m_hsCallback.RegisterProxySpeakPlug(PLUGIN_IN_NAME_SHORT, m_instance);
				}
				m_forwardSpeakActionsToHS = Convert.ToBoolean(m_hs.GetINISetting(INI_SECTION_SPEAK_PROXY, "forward_to_hs", "true", IniFile));
				m_speakProxyVolume = Convert.ToInt32(m_hs.GetINISetting(INI_SECTION_SPEAK_PROXY, "volume", "-1", IniFile));

				m_eventsEnabledByDefault = Convert.ToBoolean(m_hs.GetINISetting(INI_SECTION_EVENTS, "events_enabled_by_default", "true", IniFile));
				// LoadFilteredEvents must run after m_eventsEnabledByDefault is read, because that
				// flag chooses which INI key the filter list comes from.
				LoadFilteredEvents();

				foreach (AutoGenDeviceType type in Enum.GetValues(typeof(AutoGenDeviceType)))
				{
					// For each type, the default is read before LoadFilteredAutoGenDevices for the
					// same reason: the default chooses between the "disabled_" and "enabled_"
					// keys.
					m_autoGenDevicesEnabledByDefault[(int)type] = Convert.ToBoolean(m_hs.GetINISetting(INI_SECTION_DEVICES, $"{type.ToString().ToLower()}_enabled_by_default", "true", IniFile));
					LoadFilteredAutoGenDevices(type);
				}

				m_useCustomHttpServer = Convert.ToBoolean(m_hs.GetINISetting(INI_SECTION_GENERAL, "use_custom_http_server", "true", IniFile));
				
				// Registration of the configuration web page
				string configPageName = PLUGIN_IN_NAME_SHORT.ToLower() + "config";
				// With instance "A", WebConfig receives "imperihomeconfig:A", while RegisterPage
				// gets "imperihomeconfig" and the instance separately. GetPagePlugin rebuilds the
				// suffixed name before delegating.
				m_configPage = new WebConfig(configPageName + (m_instance != "" ? (":" + m_instance) : ""));
				m_hs.RegisterPage(configPageName, PLUGIN_IN_NAME_SHORT, m_instance);

				HomeSeerAPI.WebPageDesc wpd = new HomeSeerAPI.WebPageDesc();
				wpd.link = configPageName;
				wpd.linktext = "Config";
				if (m_instance != "")
				{
					wpd.linktext += " - " + m_instance;
				}
				wpd.page_title = $"{PLUGIN_IN_NAME_SHORT} Plug-In Configuration";
				wpd.plugInName = PLUGIN_IN_NAME_SHORT;
				wpd.plugInInstance = m_instance;
				m_hsCallback.RegisterConfigLink(wpd);
				m_hsCallback.RegisterLink(wpd);

				// Registration of user guide and forum links only if the instance is the root instance
				if (String.IsNullOrEmpty(m_instance))
				{
					wpd = new HomeSeerAPI.WebPageDesc();
					wpd.link = $"http://board.homeseer.com/showthread.php?t=179641";
					wpd.linktext = "User Guide";
					wpd.page_title = $"{PLUGIN_IN_NAME_SHORT} Plug-in User Guide";
					wpd.plugInName = PLUGIN_IN_NAME_SHORT;
					wpd.plugInInstance = m_instance;
					m_hs.RegisterHelpLink(wpd);
					m_hsCallback.RegisterLink(wpd);

					wpd = new HomeSeerAPI.WebPageDesc();
					wpd.link = $"http://board.homeseer.com/forumdisplay.php?f=1490";
					wpd.linktext = "Forum";
					wpd.page_title = $"{PLUGIN_IN_NAME_SHORT} Plug-in Forum";
					wpd.plugInName = PLUGIN_IN_NAME_SHORT;
					wpd.plugInInstance = m_instance;
					m_hsCallback.RegisterLink(wpd);
				}

				// Until this task finishes, the item lists, the cache, DB and the server are still
				// null. Callbacks that arrive earlier and touch them throw, and their own handlers
				// catch and log the exception.
				Task.Factory.StartNew(() =>
				{
					try
					{
						DB = new Database();
						DB.Init();

						// The device maps are built under the same lock used by
						// RebuildListOfAllDevices and by CONFIG_CHANGE handling.
						lock (m_allDevices) BuildListOfAllDevices();

						m_cameras = Camera.CreateCamerasFromIni();

						m_sensors = Sensor.CreateSensorsFromIni();
						m_securityDevices = SecurityDevice.CreateSecurityDevicesFromIni();
						m_multiSwitchs = MultiSwitch.CreateMultiSwitchsFromIni();
						m_rgbLights = RGBLight.CreateRGBLightsFromIni();
						m_shutters = Shutter.CreateShuttersFromIni();
						// The cache is created only after every item list is loaded, and before
						// the HomeSeer event callbacks that update it are registered.
						m_cache = new ISSCache();
						m_cache.BuildAsync();
						m_controlAPIDevices = ControlAPI.CreateControlAPIDevicesFromIni();

						m_hsCallback.RegisterEventCB( HomeSeerAPI.Enums.HSEvent.STRING_CHANGE, PLUGIN_IN_NAME_SHORT, m_instance);
						m_hsCallback.RegisterEventCB( HomeSeerAPI.Enums.HSEvent.VALUE_CHANGE, PLUGIN_IN_NAME_SHORT, m_instance);
						m_hsCallback.RegisterEventCB( HomeSeerAPI.Enums.HSEvent.CONFIG_CHANGE, PLUGIN_IN_NAME_SHORT, m_instance);

						// The server must start after m_cache exists, because both server kinds
						// are constructed with the current m_cache value.
						InitISSServer();

						m_pollingInterval = Convert.ToInt32(m_hs.GetINISetting(INI_SECTION_SENSORS, "polling_interval", "3600000", IniFile));
						m_pollingTimer = new System.Timers.Timer(m_pollingInterval);
						m_pollingTimer.AutoReset = true;
						// AutoReset makes the timer fire again every interval. PollSensorDevices
						// runs on a thread-pool thread, which is why it locks m_sensors.
						m_pollingTimer.Elapsed += new ElapsedEventHandler(PollSensorDevices);
						m_pollingTimer.Start();
					}
					catch (Exception ex)
					{
						Logger.LogError(ex.ToString());
					}
				});

				// These calls run right after the background task is started, without waiting for
				// it.
				Oss.Fire();
				Oss.InitCheck();
			}
			catch (Exception ex)
			{
				returnVal = ex.ToString();
				Logger.LogError(ex.ToString());
				m_willShutDown = true;
			}
			return returnVal;
		}

		public void Shutdown()
		{
			try
			{
				// The flag is set first, so code that checks WillShutDown stops while the rest is
				// torn down.
				m_willShutDown = true;

				if (m_pollingTimer != null)
				{
					// The timer is stopped before DB is shut. A callback that is already running
					// can still reach DB, and its per-sensor catch handles the resulting failure.
					m_pollingTimer.Stop();
					m_pollingTimer = null;
				}

				if (DB != null)
				{
					DB.Shut();
					DB = null;
				}

				if (m_actAsSpeakProxy)
				{
					m_hsCallback.UnRegisterProxySpeakPlug(PLUGIN_IN_NAME_SHORT, m_instance);
				}

				if (ISSServer != null)
				{
					ISSServer.Stop();
					ISSServer = null;
				}
				// The logger is shut after the other resources, so failures while stopping them
				// can still be logged.
				Logger.Shut();

				m_hsCallback = null;
				m_hs = null;
			}
			catch (Exception ex)
			{
				Logger.LogError(ex.ToString());
			}
		}

		/// <summary>
		/// Any running server is stopped before it is replaced. The custom server or the
		/// HomeSeer-hosted one is chosen from m_useCustomHttpServer, and both get the current
		/// cache.
		/// </summary>
		private void InitISSServer() 
		{
			if (ISSServer != null) {
				ISSServer.Stop();
			}
			if (m_useCustomHttpServer)
			{
				ISSServer = new ISSServerCustom(m_cache);
			}
			else
			{
				ISSServer = new ISSServerHS(m_cache);
			}
			ISSServer.Start();

		}

		/// <summary>
		/// Requests whose page name begins with the HomeSeer-hosted ISS server's PageName go to
		/// that server. All other requests go to the config page, under the name with the instance
		/// suffix that WebConfig was created with.
		/// </summary>
		public string GetPagePlugin(string page, string user, int userRights, string queryString)
		{
			string configPageName = page;
			if (m_instance != "") {
				configPageName += ":" + m_instance;
			}

			// This cast is null when the custom HTTP server is in use, so every page then goes to
			// the config page.
			var issServerHS = ISSServer as ISSServerHS;
			if (issServerHS != null && page.StartsWith(issServerHS.PageName)) {
				return issServerHS.GetPagePlugin(page, user, userRights, queryString);
		
			}
			return m_configPage.GetPagePlugin(configPageName, user, userRights, queryString);

		}

		public string PostBackProc(string page, string data, string user, int userRights)
		{
			var issServerHS = ISSServer as ISSServerHS;
			if (issServerHS != null && page.StartsWith(issServerHS.PageName)) {
				return issServerHS.PostBackProc(page, data, user, userRights);
		
			}
			// Unlike GetPagePlugin, the page name is passed here without the instance suffix.
			return m_configPage.postBackProc(page, data, user, userRights);
		}

		public void ButtonPress(string buttonName, int dvref)
		{
			DeviceClass dev = (DeviceClass)m_hs.GetDeviceByRef(dvref);
			switch (buttonName)
			{
			default:
				break;
			}
		}

		public void SliderChange(int dvref, double value)
		{
			DeviceClass dev = (DeviceClass)m_hs.GetDeviceByRef(dvref);
			DeviceTypeInfo dti = dev.get_DeviceType_Get(m_hs);
			if (dti != null)
			{
				switch (dti.Device_Type)
				{
				default:
					break;
				}
			}
		}

		/// <summary>
		/// The unit comes from the end of the device's scale text; for example, a scale text ending
		/// in "F" gives "°F". A null device, empty scale text or text ending in neither C nor F
		/// falls back to the global HomeSeer setting.
		/// </summary>
		internal string GetTempUnit(DeviceClass dev)
		{
			if (dev != null) 
			{
				string tempScale = dev.get_ScaleText(null);
				if (!String.IsNullOrEmpty(tempScale))
				{
					if (tempScale.EndsWith("C"))
					{
						return "°C";
					}
					else if (tempScale.EndsWith("F"))
					{
						return "°F";
					}
				}
			}

			if (m_globalTempScaleF)
			{
				return "°F"; 
			} else {
				return "°C";
			}
		}
		
		private void BuildListOfAllDevices()
		{
			try
			{
				clsDeviceEnumeration deviceEnumerator = (clsDeviceEnumeration) m_hs.GetDeviceEnumerator();

				if (deviceEnumerator != null)
				{
					while (deviceEnumerator.Finished == false)
					{
						DeviceClass dev = deviceEnumerator.GetNext();

						string location = dev.get_Location(null);
						string location2 = dev.get_Location2(null);
						// With Location2 empty, the key starts with a space, which Trim removes;
						// for example, "" + " " + "Kitchen" + " " + "Lamp" becomes "Kitchen Lamp".
						string key = location2 + " " + location + " " + dev.get_Name(null);
						int dvref = dev.get_Ref(null);
						DeviceTypeInfo dti = dev.get_DeviceType_Get(null);

						CAPIControl[] controls = m_hs.CAPIGetControlEx(dvref, true);
						CAPIControl controlOn = null, controlOff = null, controlDim = null, controlLock = null, controlUnlock = null;
						if (controls != null)
						{
							// If several controls share the same use, the last one in the array is
							// kept.
							foreach (var ctrl in controls)
							{
								switch (ctrl.ControlUse)
								{
								case ePairControlUse._On:
									controlOn = ctrl;
									break;
								case ePairControlUse._Off:
									controlOff = ctrl;
									break;
								case ePairControlUse._Dim:
									controlDim = ctrl;
									break;
								case ePairControlUse._DoorLock:
									controlLock = ctrl;
									break;
								case ePairControlUse._DoorUnLock:
									controlUnlock = ctrl;
									break;
								}
							}
						}

            m_allDevices.Add(dvref, key.Trim());

						// A device with On, Off and Dim controls is listed as a Dimmer, and one
						// with only On and Off as an OnOffDevice. A device with DoorLock and
						// DoorUnLock is a DoorLock only when it lacks the On/Off pair.
						if (controlOn != null && controlOff != null)
						{
							if (controlDim != null)
							{
								m_allAutoGenDevices[(int)AutoGenDeviceType.Dimmer].Add(dvref, key.Trim());
							}
							else
							{
								m_allAutoGenDevices[(int)AutoGenDeviceType.OnOffDevice].Add(dvref, key.Trim());
							}
						}
						else if (controlLock != null && controlUnlock != null)
						{
							m_allAutoGenDevices[(int)AutoGenDeviceType.DoorLock].Add(dvref, key.Trim());
						}

						// This check is separate from the control checks, so a thermostat can also
						// appear in another category. Only the root device of a thermostat is
						// listed, not its child devices.
						if (dti.Device_API == DeviceTypeInfo.eDeviceAPI.Thermostat && dev.get_Relationship(null) == Enums.eRelationship.Parent_Root)
						{
							m_allAutoGenDevices[(int)AutoGenDeviceType.Thermostat].Add(dvref, key.Trim());
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogError($"{nameof(BuildListOfAllDevices)}: {ex.Message}");
				Logger.LogDebug($"Stack: {ex.StackTrace}");
			}
		}

		/// <summary>
		/// Clearing and rebuilding under one lock means other code that locks m_allDevices never
		/// sees the maps half built.
		/// </summary>
		public void RebuildListOfAllDevices()
		{
			lock (m_allDevices)
			{
				m_allDevices.Clear();
				foreach (AutoGenDeviceType type in Enum.GetValues(typeof(AutoGenDeviceType)))
				{
					m_allAutoGenDevices[(int)type].Clear();
				}
				BuildListOfAllDevices();
			}
		}
	
		/// <summary>
		/// The call returns at once, and each event is handled on a thread-pool task. Two events
		/// for the same device may therefore be processed concurrently or out of order.
		/// </summary>
		public void HSEvent(Enums.HSEvent eventType, Object[] parms)
		{
			try
			{
				// Make it asynchronous
				Task.Factory.StartNew(() =>
				{
				HSEventAux(eventType, parms);
				});
			}
			catch (Exception ex)
			{
				Logger.LogError(ex.ToString());
			}


		}

			/// <summary>
			/// Parameter positions follow the log lines. For STRING_CHANGE, parms[2] is the new
			/// string and parms[3] the ref. For VALUE_CHANGE, parms[2] is the new value, parms[3]
			/// the old one and parms[4] the ref. For CONFIG_CHANGE, parms[1] is the kind, parms[3]
			/// the id, parms[4] the action and parms[5] a description.
			/// </summary>
			private void HSEventAux(Enums.HSEvent eventType, Object[] parms)
			{
				try
				{
					switch (eventType)
					{
					case Enums.HSEvent.STRING_CHANGE:
						Logger.LogDebug($"Device {parms[3]} string changed to {parms[2]}");
						int devRefStr = (int)parms[3];
						foreach (var sensor in FindSensorFromDeviceRef(devRefStr))
						{
							m_cache.UpdateSensor(sensor);
						}
						// A string change matters for RGB lights only when their colour-picker
						// system reads the colour from the X device.
						foreach (var rgbLight in FindRGBLightFromDeviceRefForStringChange(devRefStr))
						{
							m_cache.UpdateRGBLight(rgbLight);
						}
						break;
					
					case Enums.HSEvent.VALUE_CHANGE:
						Logger.LogDebug($"Device {parms[4]} value changed from {parms[3]} to {parms[2]}");
						int devRef = (int)parms[4];
						// The device itself is refreshed in the cache first, then every configured
						// item that references the ref, since one device may feed several items.
						m_cache.UpdateDevice(devRef);
						foreach (var sensor in FindSensorFromDeviceRef(devRef))
						{
							m_cache.UpdateSensor(sensor);
						}
						foreach (var sec in FindSecurityDeviceFromDeviceRef(devRef))
						{
							m_cache.UpdateSecurityDevice(sec);
						}
						foreach (var mul in FindMultiSwitchFromDeviceRef(devRef))
						{
							m_cache.UpdateMultiSwitch(mul);
						}
						foreach (var shu in FindShutterFromDeviceRef(devRef))
						{
							m_cache.UpdateShutter(shu);
						}
						foreach (var rgbLight in FindRGBLightFromDeviceRef(devRef))
						{
							m_cache.UpdateRGBLight(rgbLight);
						}
						break;

					case Enums.HSEvent.CONFIG_CHANGE:
						if ((ConfigChangeType)parms[1] == ConfigChangeType.DeviceChange) {
							int changedDevRef = (int)parms[3];
							lock (m_allDevices)
							{
								// Action 1 means added, 2 deleted and 3 changed. If an added ref
								// is already present, Add throws, and the outer catch logs the
								// exception.
								if ((int)parms[4] == 1) {
									Logger.LogDebug($"Device {changedDevRef} added");
									m_cache.UpdateDevice(changedDevRef);

									DeviceClass dev = (DeviceClass)m_hs.GetDeviceByRef(changedDevRef);
									string location = dev.get_Location(null);
									string location2 = dev.get_Location2(null);
									string key = location2 + " " + location + " " + dev.get_Name(null);
									m_allDevices.Add(changedDevRef, key.Trim());
								} else if ((int)parms[4] == 2) {
									// Device Deleted
									Logger.LogDebug($"Device {changedDevRef} deleted");
									m_cache.RemoveDevice(changedDevRef);
									m_allDevices.Remove(changedDevRef);
								} else if ((int)parms[4] == 3) {
									// Device Changed
									if (m_allDevices.ContainsKey(changedDevRef)) {
										Logger.LogDebug($"Device {changedDevRef} changed");
										string oldValue = (string)parms[5];
										// Only name or location changes are handled, because those
										// are the parts that make up the key and the room
										// grouping. Other changes to a known device are ignored.
										if (oldValue.Contains("Name") || oldValue.Contains("Location")) {
											DeviceClass dev = (DeviceClass)m_hs.GetDeviceByRef(changedDevRef);
											string location = dev.get_Location(null);
											string location2 = dev.get_Location2(null);
											string key = location2 + " " + location + " " + dev.get_Name(null);
											m_allDevices[changedDevRef] = key.Trim();
											m_cache.UpdateDevice(changedDevRef);
											m_cache.UpdateRooms();
										}
									} else {
										Logger.LogDebug($"Device {changedDevRef} added");
										DeviceClass dev = (DeviceClass)m_hs.GetDeviceByRef(changedDevRef);
										string location = dev.get_Location(null);
										string location2 = dev.get_Location2(null);
										string key = location2 + " " + location + " " + dev.get_Name(null);
										m_allDevices.Add(changedDevRef, key.Trim());
									}
								}
							}
						} else if ((ConfigChangeType)parms[1] == ConfigChangeType.EventChange) {
							// Event and event-group changes are only logged; the cached event
							// lists are not refreshed here.
							int changedEvRef = (int)parms[3];
							if ((int)parms[4] == 1) {
								Logger.LogDebug($"Event {changedEvRef} added");
							} else if ((int)parms[4] == 2) {
								// Event Deleted
								Logger.LogDebug($"Event {changedEvRef} deleted");
							} else if ((int)parms[4] == 3) {
								// Event Changed
								Logger.LogDebug($"Event {changedEvRef} changed");
							}
						} else if ((ConfigChangeType)parms[1] == ConfigChangeType.EventGroupChange) {
							int evGroupId = (int)parms[3];
							if ((int)parms[4] == 1) {
								Logger.LogDebug($"Event Group {evGroupId} added");
							} else if ((int)parms[4] == 2) {
								// Event Group Deleted
								Logger.LogDebug($"Event Group {evGroupId} deleted");
							} else if ((int)parms[4] == 3) {
								// Event Group Changed
								Logger.LogDebug($"Event Group {evGroupId} changed");
							}
						}
						break;
					}
				}
				catch (Exception ex)
				{
					Logger.LogError($"HSEvent callback. {ex.Message}");
					Logger.LogDebug($"Stack: {ex.StackTrace}");
				}
			}


		

		/// <summary>
		/// Runs on each timer tick. The lock on m_sensors keeps AddNewSensor and DeleteSensor from
		/// changing the list during the loop. For each sensor with Graphable1 set, the current
		/// value of DvRef1 is stored with a Unix timestamp taken from local time.
		/// </summary>
		public void PollSensorDevices(Object source, ElapsedEventArgs e)
		{
			lock (m_sensors)
			{
				foreach (var sensor in m_sensors)
				{
					if (sensor.Graphable1)
					{
						// A separate try per sensor lets one missing device or database failure
						// skip only that sensor.
						try
						{
							var dev = (DeviceClass)m_hs.GetDeviceByRef(sensor.DvRef1);
							double devValue = dev.get_devValue(null);
							DB.WriteDevHistoData(sensor.DvRef1, (long)Util.DateTimeToUnixTimestamp(DateTime.Now), devValue);
						}
						catch (Exception ex)
						{
							Logger.LogError($"{nameof(PollSensorDevices)}: {ex.Message}");
							Logger.LogDebug($"Stack: {ex.StackTrace}");
						}
					}
				}
			}
		}

		/// <summary>
		/// The host is a comma-separated list. An empty host or "*:*" targets every Control API
		/// device. Entries starting with "imperihome:" in any case target the device whose name
		/// matches the rest of the entry, and other entries are passed on to HomeSeer. For example,
		/// "imperihome:Tablet,Kitchen" speaks on the device named Tablet and forwards "Kitchen".
		/// </summary>
		public void SpeakIn(int device, string text, bool wait, string host = "")
		{
			try {
				string hsHosts = "";
				string translatorHosts = "";
				string[] hosts = host.Split(',');
				List<ControlAPI> translatorDevices = new List<ControlAPI>();
				bool forward2HS = m_forwardSpeakActionsToHS;

				// In the all-devices case forward2HS keeps its configured value, and HomeSeer
				// later receives the original host string.
				if ((hosts.Length == 1) && ((hosts[0].Trim().Equals("")) || (hosts[0].Trim().Equals("*:*")))) {
					// Play on all ControlAPI device + existing speak proxy or homeseer
					foreach(var ctrl in m_controlAPIDevices) {
						translatorDevices.Add(ctrl);
						if (!translatorHosts.Equals("")) {
							translatorHosts += ",";
						}
						translatorHosts += ctrl.Name;
					};
				} else {
					foreach (string h in hosts) {
						if (h.Trim().ToLower().StartsWith("imperihome:")) {
							// Forward to ControlAPI device
							var controlAPI = m_controlAPIDevices.Find( dev => (h.Trim().Substring(11) == dev.Name));
							if (controlAPI != null) {
								translatorDevices.Add(controlAPI);
								if (!translatorHosts.Equals("")) {
									translatorHosts += ",";
								}
								translatorHosts += controlAPI.Name;
							} else {
								Logger.LogError($"Cannot find control API device {h}");
							}
						} else {
							if (!hsHosts.Equals("")) {
								hsHosts += ",";
							}
							hsHosts += h;
						}
					}

					// When every host named a Control API device, nothing is left for HomeSeer, so
					// forwarding is turned off regardless of the setting.
					if (hsHosts.Equals("")) {
						forward2HS = false;
					}
				}

				// Replace variables with values
				string strText = m_hs.ReplaceVariables(text);
				
				// Remove HS ISY hidden text
				strText = Regex.Replace(strText, @"(\{.*?\})|(\<.*?\>)", string.Empty);

				if (!String.IsNullOrEmpty(translatorHosts))
				{
					Logger.LogDebug($"TTS ({translatorHosts}): {strText}");
				}

				foreach (ControlAPI translatorDevice in translatorDevices) {
					translatorDevice.Speak(strText, m_speakProxyVolume);
				}
				
				if (forward2HS)
				{
					// Forward to main speak proxy
					m_hs.SpeakProxy(device, text, wait, hsHosts.Equals("") ? host : hsHosts);
				}
			}
			catch (Exception ex)
			{
				Logger.LogError("SpeakIn: " + ex.Message);
				Logger.LogDebug("Stack: " + ex.StackTrace);
			}
		}

		private bool HasMethod(string method)
		{
			// Looks up a public method of that name on the runtime type of the HomeSeer object. If
			// several overloads share the name, GetMethod throws AmbiguousMatchException.
			return m_hs.GetType().GetMethod(method) != null;
		}

		/// <summary>
		/// An exact control value is preferred. If none matches, the first control whose range
		/// contains the value is used, with ControlValue set to that value. For example, 42 with no
		/// exact control but a range of 0 to 99 sends the range control carrying 42.
		/// </summary>
		private void SetDeviceValue(int dvref, double value) {
			try {
				CAPIControl ctrl = Array.Find(m_hs.CAPIGetControlEx(dvref, false), c => (c.ControlValue == value));
				if (ctrl == null) {
					ctrl = Array.Find(m_hs.CAPIGetControlEx(dvref, true), c => (c.Range != null) && (c.Range.RangeStart <= value) && (c.Range.RangeEnd >= value));
					if (ctrl != null) {
						ctrl.ControlValue = value;
					}
				}
				if (ctrl != null) {
					m_hs.CAPIControlHandler(ctrl);
				} else {
					Logger.LogError($"SetDeviceValue: Cannot find control value {value} for device {dvref}");
				}
				
			} catch(Exception ex) {
				Logger.LogError(ex.ToString());
			}
		}

		public void SetDeviceValueToVariable(int dvref, string variable, double offsetValue)
		{
			try
			{
				// Variables are replaced before parsing. A replaced text of "20.5" with an offset
				// of 1 sets 21.5, and text that is not numeric only logs an error. Double.TryParse
				// uses the current culture's decimal separator.
				variable = m_hs.ReplaceVariables(variable);
				double val;
				if (Double.TryParse(variable, out val)) {
					val += offsetValue;
					SetDeviceValue(dvref, val);
				} else {
					Logger.LogError($"SetDeviceValueToVariable: Cannot parse variable {variable} to a numerical value");
				}
			}
			catch (Exception ex)
			{
				Logger.LogError(ex.ToString());
			}
		}

		public void SetDeviceValueToAnotherDevice(int dvref, int dvref2, double offsetValue)
		{
			try
			{
				// The target gets the source device's current value plus the offset, matched to a
				// control as in SetDeviceValue.
				var value = m_hs.DeviceValueEx(dvref2);
				value += offsetValue;
				SetDeviceValue(dvref, value);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex.ToString());
			}
		}

		public void SetControlValue(int dvref, double value)
		{
			try
			{
				DeviceClass dev = (DeviceClass)m_hs.GetDeviceByRef(dvref);
				string refId = GetDeviceID(dev);
				DeviceTypeInfo dti = dev.get_DeviceType_Get(m_hs);
				if (dti != null)
				{
					switch (dti.Device_Type)
					{
					default:
						break;
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogError($"{nameof(SetControlValue)}: {ex.Message}");
				Logger.LogDebug($"Stack: {ex.StackTrace}");
			}
		}

		/// <summary>
		/// Returns the "id" entry stored in the device's plug-in extra data, or an empty string
		/// when the device has none.
		/// </summary>
		private string GetDeviceID(DeviceClass dev)
		{
			string res = "";
			var extraData = dev.get_PlugExtraData_Get(m_hs);
			if (extraData != null)
			{
				res = (string)extraData.GetNamed("id");
			}
			return res;
		}

		private void SetDeviceID(DeviceClass dev, string id)
		{
			// A new extra-data container is created when the device has none. Writing it back with
			// set_PlugExtraData_Set stores the change on the device.
			var extraData = dev.get_PlugExtraData_Get(m_hs);
			if (extraData == null)
			{
				extraData = new HomeSeerAPI.PlugExtraData.clsPlugExtraData();
			}
			extraData.AddNamed("id", id);
			dev.set_PlugExtraData_Set(m_hs, extraData);
		}

		/// <summary>
		/// Returns null if creating the ref or looking up the device fails. If a later step fails,
		/// the device may be returned only partly configured; the error is logged either way.
		/// </summary>
		private DeviceClass CreateDevice(string deviceName, string deviceID, bool showValues = false, bool root = false)
		{
			DeviceClass dev = null;
			int devRef = -1;

			try
			{
				devRef = m_hs.NewDeviceRef(deviceName);
				// Events and devices are saved as soon as the new ref exists, before the
				// attributes are set.
				m_hs.SaveEventsDevices();

				dev = (DeviceClass)m_hs.GetDeviceByRef(devRef);

				SetDeviceAttributes(dev, deviceName, showValues, root);
				SetDeviceID(dev, deviceID);
			}
			catch (Exception ex)
			{
				Logger.LogError($"while creating device {deviceName}: {ex.Message}");
				Logger.LogDebug($"Stack: {ex.StackTrace}");
			}
			return dev;
		}

		
		private void DeleteDevice(DeviceClass dev)
		{
			if (dev != null)
			{
				m_hs.DeleteDevice(dev.get_Ref(m_hs));
			}
		}

		/// <summary>
		/// Gives the device the Plug_In API with type 999 and this plug-in as its interface. A
		/// non-root device is linked both ways to m_rootDev when one exists. The child's
		/// associations are cleared first, so it points only at the root.
		/// </summary>
		private void SetDeviceAttributes(DeviceClass dev, string deviceName, bool showValues = false, bool root = false)
		{
			DeviceTypeInfo dti = new DeviceTypeInfo();
			dti.Device_API = DeviceTypeInfo.eDeviceAPI.Plug_In;
			dti.Device_Type = 999;
			dev.set_DeviceType_Set(m_hs, dti);
			dev.set_Address(m_hs, "");
			dev.set_Interface(m_hs, PLUGIN_IN_NAME_SHORT);
			dev.set_InterfaceInstance(m_hs, m_instance);
			dev.set_Last_Change(m_hs, new DateTime());
			dev.set_Name(m_hs, deviceName);
			dev.set_Location(m_hs, DEV_LOCATION);
			dev.set_Location2(m_hs, m_instance);
			dev.set_Device_Type_String(m_hs, DEV_TYPE);

			dev.set_ImageLarge(m_hs, $"{IMAGES_DIR}imperihome.png");
			dev.set_Image(m_hs, $"{IMAGES_DIR}imperihome64.png");
			
			if (showValues)
			{
				dev.MISC_Set(m_hs, Enums.dvMISC.SHOW_VALUES);
			}

			if (root)
			{
				dev.set_Relationship(m_hs, Enums.eRelationship.Parent_Root);
			}
			else
			{
				dev.set_Relationship(m_hs, Enums.eRelationship.Child);
				if (m_rootDev != null)
				{
					m_rootDev.AssociatedDevice_Add(m_hs, dev.get_Ref(m_hs));
					dev.AssociatedDevice_ClearAll(m_hs);
					dev.AssociatedDevice_Add(m_hs, m_rootDev.get_Ref(m_hs));
				}
			}
		}

		/// <summary>
		/// The new item is neither saved nor added to the cache here; the later Set calls save it
		/// with SaveToIni and refresh the cache.
		/// </summary>
		public int AddNewMultiSwitch()
		{
			var multiSwitch = new MultiSwitch(0);
			m_multiSwitchs.Add(multiSwitch);
			return multiSwitch.Id;
		}
		
		/// <summary>
		/// Returns every multi-switch bound to the ref, possibly none, since several items may
		/// share one device.
		/// </summary>
		private List<MultiSwitch> FindMultiSwitchFromDeviceRef(int dvRef) {
			return m_multiSwitchs.FindAll(mul => (mul.DvRef == dvRef));
		}

		public void DeleteMultiSwitch(int id)
		{
			// All Delete methods follow the same order: remove from the INI file, from the list
			// and from the cache, then rebuild the rooms. An unknown id is only logged.
			var multiSwitch = m_multiSwitchs.Find(mul => (mul.Id == id));
			if (multiSwitch != null) {
				multiSwitch.DeleteFromIni();
				m_multiSwitchs.Remove(multiSwitch);
				m_cache.RemoveMultiSwitch(multiSwitch);
				m_cache.UpdateRooms();
			} else {
				Logger.LogError("Can't find multi switch id=" + id);
			}
		}
		
		public void SetMultiSwitchName(int id, string name)
		{
			var multiSwitch = m_multiSwitchs.Find(mul => (mul.Id == id));
			if (multiSwitch != null) {
				multiSwitch.Name = name;
				// The override flag marks a user-chosen name. The type-reset methods keep such
				// names while clearing names that were not set this way.
				multiSwitch.NameOverride = true;
				multiSwitch.SaveToIni();
				m_cache.UpdateMultiSwitch(multiSwitch);
			} else {
				Logger.LogError("Can't find multi switch id=" + id);
			}
		}
		public void SetMultiSwitchRoom(int id, string room)
		{
			var multiSwitch = m_multiSwitchs.Find(mul => (mul.Id == id));
			if (multiSwitch != null) {
				multiSwitch.Room = room;
				multiSwitch.RoomOverride = true;
				multiSwitch.SaveToIni();
				m_cache.UpdateMultiSwitch(multiSwitch);
				m_cache.UpdateRooms();
			} else {
				Logger.LogError("Can't find multi switch id=" + id);
			}
		}

		public void SetMultiSwitchDevice(int id, int dvRef)
		{
			var multiSwitch = m_multiSwitchs.Find(mul => (mul.Id == id));
			if (multiSwitch != null) {
				multiSwitch.DvRef = dvRef;
				multiSwitch.SaveToIni();
				m_cache.UpdateMultiSwitch(multiSwitch);
				m_cache.UpdateRooms();
			} else {
				Logger.LogError("Can't find multi switch id=" + id);
			}
		}

		public void SetMultiSwitchControlHidden(int id, double ctrlValue, bool hidden)
		{
			var multiSwitch = m_multiSwitchs.Find(mul => (mul.Id == id));
			if (multiSwitch != null) {
				// The item's HiddenControls collection holds the control values that are hidden;
				// the change is saved and the cache refreshed in both cases.
				if (hidden) {
					multiSwitch.HiddenControls.Add(ctrlValue);
				} else {
					multiSwitch.HiddenControls.Remove(ctrlValue);
				}
				multiSwitch.SaveToIni();
				m_cache.UpdateMultiSwitch(multiSwitch);
			} else {
				Logger.LogError("Can't find multi switch id=" + id);
			}
		}

		public int AddNewSecurityDevice()
		{
			var securityDevice = new SecurityDevice(0);
			m_securityDevices.Add(securityDevice);
			return securityDevice.Id;
		}
		
		private List<SecurityDevice> FindSecurityDeviceFromDeviceRef(int dvRef) {
			return m_securityDevices.FindAll(sec => (sec.DvRef1 == dvRef) || (sec.DvRef2 == dvRef));
		}

		public void DeleteSecurityDevice(int id)
		{
			var securityDevice = m_securityDevices.Find(sec => (sec.Id == id));
			if (securityDevice != null) {
				securityDevice.DeleteFromIni();
				m_securityDevices.Remove(securityDevice);
				m_cache.RemoveSecurityDevice(securityDevice);
				m_cache.UpdateRooms();
			} else {
				Logger.LogError("Can't find security device id=" + id);
			}
		}

		/// <summary>
		/// Changing the type unbinds both devices and clears the name and room unless they were
		/// overridden. The item is removed from the cache rather than updated, and the rooms are
		/// not rebuilt here.
		/// </summary>
		public void SetSecurityDeviceType(int id, ISSDeviceType type)
		{
			var securityDevice = m_securityDevices.Find(sec => (sec.Id == id));
			if (securityDevice != null) {
				securityDevice.Type = type;
				securityDevice.DvRef1 = 0;
				securityDevice.DvRef2 = 0;
				if (!securityDevice.NameOverride) {
					securityDevice.Name = string.Empty;
				}
				if (!securityDevice.RoomOverride) {
					securityDevice.Room = string.Empty;
				}
				securityDevice.SaveToIni();
				m_cache.RemoveSecurityDevice(securityDevice);
			} else {
				Logger.LogError("Can't find security device id=" + id);
			}		
		}

		public void SetSecurityDeviceName(int id, string name)
		{
			var securityDevice = m_securityDevices.Find(sec => (sec.Id == id));
			if (securityDevice != null) {
				securityDevice.Name = name;
				securityDevice.NameOverride = true;
				securityDevice.SaveToIni();
				m_cache.UpdateSecurityDevice(securityDevice);
			} else {
				Logger.LogError("Can't find security device id=" + id);
			}
		}

		public void SetSecurityDeviceRoom(int id, string room)
		{
			var securityDevice = m_securityDevices.Find(sec => (sec.Id == id));
			if (securityDevice != null) {
				securityDevice.Room = room;
				securityDevice.RoomOverride = true;
				securityDevice.SaveToIni();
				m_cache.UpdateSecurityDevice(securityDevice);
				m_cache.UpdateRooms();
			} else {
				Logger.LogError("Can't find security device id=" + id);
			}
		}

		public void SetSecurityDeviceDevice(int id, int index, int dvRef)
		{
			var securityDevice = m_securityDevices.Find(sec => (sec.Id == id));
			if (securityDevice != null) {
				// Index 1 sets the first device, and any other index sets the second.
				if (index == 1) {
					securityDevice.DvRef1 = dvRef;
				} else {
					securityDevice.DvRef2 = dvRef;
				}
				securityDevice.SaveToIni();
				m_cache.UpdateSecurityDevice(securityDevice);
				m_cache.UpdateRooms();
			} else {
				Logger.LogError("Can't find security device id=" + id);
			}
		}
		
		public void SetSecurityDeviceStatusOK(int id, double statusOK)
		{
			var securityDevice = m_securityDevices.Find(sec => (sec.Id == id));
			if (securityDevice != null) {
				securityDevice.StatusOK = statusOK;
				securityDevice.SaveToIni();
				m_cache.UpdateSecurityDevice(securityDevice);
			} else {
				Logger.LogError("Can't find security device id=" + id);
			}
		}

		public void SetSecurityDeviceStatusAlarm(int id, double statusAlarm)
		{
			var securityDevice = m_securityDevices.Find(sec => (sec.Id == id));
			if (securityDevice != null) {
				securityDevice.StatusAlarm = statusAlarm;
				securityDevice.SaveToIni();
				m_cache.UpdateSecurityDevice(securityDevice);
			} else {
				Logger.LogError("Can't find security device id=" + id);
			}
		}

		public int AddNewSensor()
		{
			var sensor = new Sensor(0);
			// Adding and removing sensors lock the list because PollSensorDevices iterates it on
			// the timer thread.
			lock (m_sensors) m_sensors.Add(sensor);
			return sensor.Id;
		}
		
		private List<Sensor> FindSensorFromDeviceRef(int dvRef) {
			return m_sensors.FindAll(sen => (sen.DvRef1 == dvRef) || (sen.DvRef2 == dvRef));
		}

		public void DeleteSensor(int id)
		{
			var sensor = m_sensors.Find(sen => (sen.Id == id));
			if (sensor != null) {
				sensor.DeleteFromIni();
				lock (m_sensors) m_sensors.Remove(sensor);
				m_cache.RemoveSensor(sensor);
				m_cache.UpdateRooms();
			} else {
				Logger.LogError("Can't find sensor id=" + id);
			}
		}

		/// <summary>
		/// Besides the devices, the type reset clears both units and the string-status flag, since
		/// these depend on the sensor type.
		/// </summary>
		public void SetSensorType(int id, ISSDeviceType type)
		{
			var sensor = m_sensors.Find(sen => (sen.Id == id));
			if (sensor != null) {
				sensor.Type = type;
				sensor.DvRef1 = 0;
				sensor.DvRef2 = 0;
				sensor.Unit1 = string.Empty;
				sensor.Unit2 = string.Empty;
				sensor.StringStatus = false;
				if (!sensor.NameOverride) {
					sensor.Name = string.Empty;
				}
				if (!sensor.RoomOverride) {
					sensor.Room = string.Empty;
				}
				sensor.SaveToIni();
				m_cache.RemoveSensor(sensor);
			} else {
				Logger.LogError("Can't find sensor id=" + id);
			}		
		}

		public void SetSensorName(int id, string name)
		{
			var sensor = m_sensors.Find(sen => (sen.Id == id));
			if (sensor != null) {
				sensor.Name = name;
				sensor.NameOverride = true;
				sensor.SaveToIni();
				m_cache.UpdateSensor(sensor);
			} else {
				Logger.LogError("Can't find sensor id=" + id);
			}
		}

		public void SetSensorRoom(int id, string room)
		{
			var sensor = m_sensors.Find(sen => (sen.Id == id));
			if (sensor != null) {
				sensor.Room = room;
				sensor.RoomOverride = true;
				sensor.SaveToIni();
				m_cache.UpdateSensor(sensor);
				m_cache.UpdateRooms();
			} else {
				Logger.LogError("Can't find sensor id=" + id);
			}
		}

		public void SetSensorDevice(int id, int index, int dvRef)
		{
			var sensor = m_sensors.Find(sen => (sen.Id == id));
			if (sensor != null) {
				if (index == 1) {
					sensor.DvRef1 = dvRef;
				} else {
					sensor.DvRef2 = dvRef;
				}
				sensor.SaveToIni();
				m_cache.UpdateSensor(sensor);
				m_cache.UpdateRooms();
			} else {
				Logger.LogError("Can't find sensor id=" + id);
			}
		}
		
		public void SetSensorUnit(int id, int index, string unit)
		{
			var sensor = m_sensors.Find(sen => (sen.Id == id));
			if (sensor != null) {
				// A null, empty or whitespace unit is stored as "none".
				if (String.IsNullOrWhiteSpace(unit)) {
					unit = "none";
				}
				if (index == 1) {
					sensor.Unit1 = unit;
				} else {
					sensor.Unit2 = unit;
				}
				sensor.SaveToIni();
				m_cache.UpdateSensor(sensor);
			} else {
				Logger.LogError("Can't find sensor id=" + id);
			}
		}
		
		public void SetSensorGraphable(int id, int index, bool graphable)
		{
			var sensor = m_sensors.Find(sen => (sen.Id == id));
			if (sensor != null) {
				// Only index 1 has a graphable flag; that flag decides whether PollSensorDevices
				// records history for DvRef1. Any other index changes nothing, but the sensor is
				// still saved and refreshed.
				if (index == 1) {
					sensor.Graphable1 = graphable;
				}
				sensor.SaveToIni();
				m_cache.UpdateSensor(sensor);

			} else {
				Logger.LogError("Can't find sensor id=" + id);
			}
		}
		
		public void SetSensorStringStatus(int id, bool stringStatus)
		{
			var sensor = m_sensors.Find(sen => (sen.Id == id));
			if (sensor != null) {
				sensor.StringStatus = stringStatus;
				sensor.SaveToIni();
				m_cache.UpdateSensor(sensor);
			} else {
				Logger.LogError("Can't find sensor id=" + id);
			}
		}

		public int AddNewRGBLight()
		{
			var rgbLight = new RGBLight(0);
			m_rgbLights.Add(rgbLight);
			return rgbLight.Id;
		}
	
		/// <summary>
		/// Used for STRING_CHANGE events: it matches only colour-picker lights whose X device is
		/// the changed ref.
		/// </summary>
		private List<RGBLight> FindRGBLightFromDeviceRefForStringChange(int dvRef) {
			return m_rgbLights.FindAll(rgb => (rgb.DvRefColorX == dvRef) && (rgb.ColorSystem == ColorSystem.ColorPicker));
		}
		
		/// <summary>
		/// Used for VALUE_CHANGE events: it matches a light if the ref is its on/off device, its
		/// dim device or any of its three colour devices.
		/// </summary>
		private List<RGBLight> FindRGBLightFromDeviceRef(int dvRef) {
			return m_rgbLights.FindAll(rgb => (rgb.OnOffDvRef == dvRef) || (rgb.DimDvRef == dvRef) || (rgb.DvRefColorX == dvRef) || (rgb.DvRefColorY == dvRef) || (rgb.DvRefColorZ == dvRef));
		}

		public void DeleteRGBLight(int id)
		{
			var rgbLight = m_rgbLights.Find(rgb => (rgb.Id == id));
			if (rgbLight != null) {
				rgbLight.DeleteFromIni();
				m_rgbLights.Remove(rgbLight);
				m_cache.RemoveRGBLight(rgbLight);
				m_cache.UpdateRooms();
			} else {
				Logger.LogError("Can't find RGB Light id=" + id);
			}
		}

		public void SetRGBLightName(int id, string name)
		{
			var rgbLight = m_rgbLights.Find(rgb => (rgb.Id == id));
			if (rgbLight != null) {
				rgbLight.Name = name;
				rgbLight.NameOverride = true;
				rgbLight.SaveToIni();
				m_cache.UpdateRGBLight(rgbLight);
			} else {
				Logger.LogError("Can't find RGB Light id=" + id);
			}
		}
		
		public void SetRGBLightRoom(int id, string room)
		{
			var rgbLight = m_rgbLights.Find(rgb => (rgb.Id == id));
			if (rgbLight != null) {
				rgbLight.Room = room;
				rgbLight.RoomOverride = true;
				rgbLight.SaveToIni();
				m_cache.UpdateRGBLight(rgbLight);
				m_cache.UpdateRooms();
			} else {
				Logger.LogError("Can't find RGB Light id=" + id);
			}
		}

		public void SetRGBLightOnOffDevice(int id, int dvRef)
		{
			var rgbLight = m_rgbLights.Find(rgb => (rgb.Id == id));
			if (rgbLight != null) {
				rgbLight.OnOffDvRef = dvRef;
				rgbLight.SaveToIni();
				m_cache.UpdateRGBLight(rgbLight);
				m_cache.UpdateRooms();
			} else {
				Logger.LogError("Can't find RGB Light id=" + id);
			}
		}
		
		public void SetRGBLightOnCtrl(int id, double ctrl)
		{
			var rgbLight = m_rgbLights.Find(rgb => (rgb.Id == id));
			if (rgbLight != null) {
				rgbLight.CtrlOn = ctrl;
				rgbLight.SaveToIni();
				m_cache.UpdateRGBLight(rgbLight);
			} else {
				Logger.LogError("Can't find RGB Light id=" + id);
			}
		}
		
		public void SetRGBLightOffCtrl(int id, double ctrl)
		{
			var rgbLight = m_rgbLights.Find(rgb => (rgb.Id == id));
			if (rgbLight != null) {
				rgbLight.CtrlOff = ctrl;
				rgbLight.SaveToIni();
				m_cache.UpdateRGBLight(rgbLight);
			} else {
				Logger.LogError("Can't find RGB Light id=" + id);
			}
		}
		
		public void SetRGBLightDimmable(int id, bool dimmable)
		{
			var rgbLight = m_rgbLights.Find(rgb => (rgb.Id == id));
			if (rgbLight != null) {
				rgbLight.Dimmable = dimmable;
				rgbLight.SaveToIni();
				m_cache.UpdateRGBLight(rgbLight);
			} else {
				Logger.LogError("Can't find RGB Light id=" + id);
			}
		}
		
		public void SetRGBLightDimDevice(int id, int dvRef)
		{
			var rgbLight = m_rgbLights.Find(rgb => (rgb.Id == id));
			if (rgbLight != null) {
				rgbLight.DimDvRef = dvRef;
				rgbLight.SaveToIni();
				m_cache.UpdateRGBLight(rgbLight);
			} else {
				Logger.LogError("Can't find RGB Light id=" + id);
			}
		}

		/// <summary>
		/// The three colour devices are cleared because their meaning depends on the colour system,
		/// so they must be chosen again.
		/// </summary>
		public void SetRGBLightColorSystem(int id, ColorSystem colorSystem)
		{
			var rgbLight = m_rgbLights.Find(rgb => (rgb.Id == id));
			if (rgbLight != null) {
				rgbLight.ColorSystem = colorSystem;
				rgbLight.DvRefColorX = 0;
				rgbLight.DvRefColorY = 0;
				rgbLight.DvRefColorZ = 0;
				rgbLight.SaveToIni();
				m_cache.UpdateRGBLight(rgbLight);
			} else {
				Logger.LogError("Can't find RGB Light id=" + id);
			}
		}

		public void SetRGBLightColorXDevice(int id, int dvRef)
		{
			var rgbLight = m_rgbLights.Find(rgb => (rgb.Id == id));
			if (rgbLight != null) {
				rgbLight.DvRefColorX = dvRef;
				rgbLight.SaveToIni();
				m_cache.UpdateRGBLight(rgbLight);
			} else {
				Logger.LogError("Can't find RGB Light id=" + id);
			}
		}
		
		public void SetRGBLightColorYDevice(int id, int dvRef)
		{
			var rgbLight = m_rgbLights.Find(rgb => (rgb.Id == id));
			if (rgbLight != null) {
				rgbLight.DvRefColorY = dvRef;
				rgbLight.SaveToIni();
				m_cache.UpdateRGBLight(rgbLight);
			} else {
				Logger.LogError("Can't find RGB Light id=" + id);
			}
		}
		
		public void SetRGBLightColorZDevice(int id, int dvRef)
		{
			var rgbLight = m_rgbLights.Find(rgb => (rgb.Id == id));
			if (rgbLight != null) {
				rgbLight.DvRefColorZ = dvRef;
				rgbLight.SaveToIni();
				m_cache.UpdateRGBLight(rgbLight);
			} else {
				Logger.LogError("Can't find RGB Light id=" + id);
			}
		}

		public int AddNewShutter()
		{
			var shutter = new Shutter(0);
			m_shutters.Add(shutter);
			return shutter.Id;
		}
		
		private List<Shutter> FindShutterFromDeviceRef(int dvRef) {
			return m_shutters.FindAll(shu => (shu.DvRef == dvRef));
		}

		public void DeleteShutter(int id)
		{
			var shutter = m_shutters.Find(shu => (shu.Id == id));
			if (shutter != null) {
				shutter.DeleteFromIni();
				m_shutters.Remove(shutter);
				m_cache.RemoveShutter(shutter);
				m_cache.UpdateRooms();
			} else {
				Logger.LogError("Can't find Shutter id=" + id);
			}
		}

		public void SetShutterName(int id, string name)
		{
			var shutter = m_shutters.Find(shu => (shu.Id == id));
			if (shutter != null) {
				shutter.Name = name;
				shutter.NameOverride = true;
				shutter.SaveToIni();
				m_cache.UpdateShutter(shutter);
			} else {
				Logger.LogError("Can't find Shutter id=" + id);
			}
		}
		
		public void SetShutterRoom(int id, string room)
		{
			var shutter = m_shutters.Find(shu => (shu.Id == id));
			if (shutter != null) {
				shutter.Room = room;
				shutter.RoomOverride = true;
				shutter.SaveToIni();
				m_cache.UpdateShutter(shutter);
				m_cache.UpdateRooms();
			} else {
				Logger.LogError("Can't find Shutter id=" + id);
			}
		}

		public void SetShutterDevice(int id, int dvRef)
		{
			var shutter = m_shutters.Find(shu => (shu.Id == id));
			if (shutter != null) {
				shutter.DvRef = dvRef;
				shutter.SaveToIni();
				m_cache.UpdateShutter(shutter);
				m_cache.UpdateRooms();
			} else {
				Logger.LogError("Can't find shutter id=" + id);
			}
		}

		public void SetShutterPulseControl(int id, bool up, double ctrl)
		{
			var shutter = m_shutters.Find(shu => (shu.Id == id));
			if (shutter != null) {
				// When up is true the open control is set, otherwise the close control.
				if (up) {
					shutter.CtrlOpen = ctrl;
				} else {
					shutter.CtrlClose = ctrl;
				}
				shutter.SaveToIni();
				m_cache.UpdateShutter(shutter);
			} else {
				Logger.LogError("Can't find shutter id=" + id);
			}
		}

		public void SetShutterStopControl(int id, double ctrl)
		{
			var shutter = m_shutters.Find(shu => (shu.Id == id));
			if (shutter != null) {
				shutter.CtrlStop = ctrl;
				shutter.SaveToIni();
				m_cache.UpdateShutter(shutter);
			} else {
				Logger.LogError("Can't find shutter id=" + id);
			}
		}

		public void SetShutterSetLevelControl(int id, double ctrl)
		{
			var shutter = m_shutters.Find(shu => (shu.Id == id));
			if (shutter != null) {
				shutter.CtrlSetLevel = ctrl;
				shutter.SaveToIni();
				m_cache.UpdateShutter(shutter);
			} else {
				Logger.LogError("Can't find shutter id=" + id);
			}
		}
		
		/// <summary>
		/// Unlike the other item kinds, the camera arrives already built; it is saved, added to the
		/// list and cached at once.
		/// </summary>
		public void AddCamera(Camera camera)
		{
			camera.SaveToIni();
			m_cameras.Add(camera);
			m_cache.UpdateCamera(camera);
		}
		
		public void DeleteCamera(int id)
		{
			var camera = m_cameras.Find(cam => (cam.Id == id));
			if (camera != null) {
				camera.DeleteFromIni();
				m_cameras.Remove(camera);
				m_cache.RemoveCamera(camera);
				m_cache.UpdateRooms();
			} else {
				Logger.LogError("Can't find camera id=" + id);
			}
		}
		
		public void SetCameraRoom(int id, string room)
		{
			var camera = m_cameras.Find(cam => (cam.Id == id));
			if (camera != null) {
				camera.Room = room;
				camera.SaveToIni();
				m_cache.UpdateCamera(camera);
				m_cache.UpdateRooms();
			} else {
				Logger.LogError("Can't find camera id=" + id);
			}
		}
		
		public void SetCameraLocalJpegUrl(int id, string url)
		{
			var camera = m_cameras.Find(cam => (cam.Id == id));
			if (camera != null) {
				camera.LocalJpegUrl = url;
				camera.SaveToIni();
				m_cache.UpdateCamera(camera);
			} else {
				Logger.LogError("Can't find camera id=" + id);
			}
		}
		
		public void SetCameraLocalMjpegUrl(int id, string url)
		{
			var camera = m_cameras.Find(cam => (cam.Id == id));
			if (camera != null) {
				camera.LocalMjpegUrl = url;
				camera.SaveToIni();
				m_cache.UpdateCamera(camera);
			} else {
				Logger.LogError("Can't find camera id=" + id);
			}
		}
		
		public void SetCameraRemoteJpegUrl(int id, string url)
		{
			var camera = m_cameras.Find(cam => (cam.Id == id));
			if (camera != null) {
				camera.RemoteJpegUrl = url;
				camera.SaveToIni();
				m_cache.UpdateCamera(camera);
			} else {
				Logger.LogError("Can't find camera id=" + id);
			}
		}
		
		public void SetCameraRemoteMjpegUrl(int id, string url)
		{
			var camera = m_cameras.Find(cam => (cam.Id == id));
			if (camera != null) {
				camera.RemoteMjpegUrl = url;
				camera.SaveToIni();
				m_cache.UpdateCamera(camera);
			} else {
				Logger.LogError("Can't find camera id=" + id);
			}
		}
		
		public void SetCameraLogin(int id, string login)
		{
			var camera = m_cameras.Find(cam => (cam.Id == id));
			if (camera != null) {
				camera.Login = login;
				camera.SaveToIni();
				m_cache.UpdateCamera(camera);
			} else {
				Logger.LogError("Can't find camera id=" + id);
			}
		}
		
		public void SetCameraPassword(int id, string password)
		{
			var camera = m_cameras.Find(cam => (cam.Id == id));
			if (camera != null) {
				camera.Password = password;
				camera.SaveToIni();
				m_cache.UpdateCamera(camera);
			} else {
				Logger.LogError("Can't find camera id=" + id);
			}
		}
		
		public void AddControlAPIDevice(string ip)
		{
			// Only a parsable IP address is accepted. The device name is queried before saving,
			// and SpeakIn uses that name to match "imperihome:" hosts. Control API devices are not
			// added to the cache.
			if (System.Net.IPAddress.TryParse(ip, out _)) {
				var controlAPI = new ControlAPI(ip, 0);
				controlAPI.QueryDeviceName();
				controlAPI.SaveToIni();
				m_controlAPIDevices.Add(controlAPI);
			} else {
				Logger.LogError("{0} is not a valid IP Address", ip);
			}
		}
		
		public void DeleteControlAPIDevice(int id)
		{
			var controlAPI = m_controlAPIDevices.Find(dev => (dev.Id == id));
			if (controlAPI != null) {
				controlAPI.DeleteFromIni();
				m_controlAPIDevices.Remove(controlAPI);
			} else {
				Logger.LogError("Can't find Control API device id=" + id);
			}
		}
		
		public void SetControlAPIDevicePort(int id, int port)
		{
			var controlAPI = m_controlAPIDevices.Find(dev => (dev.Id == id));
			if (controlAPI != null) {
				controlAPI.Port = port;
				// The name is queried again because a different port may reach a different device.
				controlAPI.QueryDeviceName();
				controlAPI.SaveToIni();
			} else {
				Logger.LogError("Can't find Control API device id=" + id);
			}
		}
		
		public void SetControlAPIDeviceName(int id, string name)
		{
			var controlAPI = m_controlAPIDevices.Find(dev => (dev.Id == id));
			if (controlAPI != null) {
				controlAPI.Name = name;
				controlAPI.SaveToIni();
			} else {
				Logger.LogError("Can't find Control API device id=" + id);
			}
		}

		/// <summary>
		/// Returns an empty string for a null device or an unknown grouping. For example,
		/// "location1_location2" with Location "Kitchen" and Location2 "First Floor" gives "Kitchen
		/// First Floor".
		/// </summary>
		public string GetDeviceGroup(DeviceClass dev)
		{
			string deviceGroup = string.Empty;
			if (dev != null)
			{
				switch (GroupDevicesBy)
				{
				case "location2":
					deviceGroup = dev.get_Location2(null);
					break;
				case "location1":
					deviceGroup = dev.get_Location(null);
					break;
				case "location1_location2":
					deviceGroup = dev.get_Location(null) + " " + dev.get_Location2(null);
					break;
				case "location2_location1":
					deviceGroup = dev.get_Location2(null) + " " + dev.get_Location(null);
					break;
				}
			}
			return deviceGroup;
		}

		public bool IsEventEnabled(int evRef)
		{
			// Returns the default unless the id is in the exception set. If events are enabled by
			// default and the set is {5}, event 5 is disabled and all others are enabled; if they
			// are disabled by default, only event 5 is enabled.
			return (m_eventsEnabledByDefault && !m_filteredEvents.Contains(evRef)) || (!m_eventsEnabledByDefault && m_filteredEvents.Contains(evRef));
		}
		
		public void SetEventEnabled(int evRef, bool enabled)
		{
			// The id is kept in the set only when the requested state differs from the default.
			// The whole set is then written as a comma-separated list, in HashSet order, to the
			// key that matches the current default.
			if ((m_eventsEnabledByDefault && enabled) || (!m_eventsEnabledByDefault && !enabled)) {
				m_filteredEvents.Remove(evRef);
			} else {
				m_filteredEvents.Add(evRef);
			}
			var filtered = string.Empty;
			foreach (int evId in m_filteredEvents) {
				if (!string.IsNullOrEmpty(filtered)) {
				    filtered += ",";
				}
				filtered += evId.ToString();
			}
			m_hs.SaveINISetting(INI_SECTION_EVENTS, m_eventsEnabledByDefault ? "disabled_events" : "enabled_events"  , filtered, IniFile );
			m_cache.UpdateEvents();
		}

		public bool IsEventGroupEnabled(int groupId)
		{
			return (m_eventsEnabledByDefault && !m_filteredEventGroups.Contains(groupId)) || (!m_eventsEnabledByDefault && m_filteredEventGroups.Contains(groupId));
		}

		public void SetEventGroupEnabled(int groupId, bool enabled)
		{
			// This follows the same exception-list rule as SetEventEnabled. Rooms are also rebuilt
			// here, which SetEventEnabled does not do.
			if ((m_eventsEnabledByDefault && enabled) || (!m_eventsEnabledByDefault && !enabled)) {
				m_filteredEventGroups.Remove(groupId);
			} else {
				m_filteredEventGroups.Add(groupId);
			}
			var filtered = string.Empty;
			foreach (int id in m_filteredEventGroups) {
				if (!string.IsNullOrEmpty(filtered)) {
				    filtered += ",";
				}
				filtered += id.ToString();
			}
			m_hs.SaveINISetting(INI_SECTION_EVENTS, m_eventsEnabledByDefault ? "disabled_event_groups" : "enabled_event_groups", filtered, IniFile);
			m_cache.UpdateEvents();
			m_cache.UpdateRooms();
		}

		public void LoadFilteredEvents()
		{
			m_filteredEvents.Clear();
			var filteredEvents = m_hs.GetINISetting(INI_SECTION_EVENTS, m_eventsEnabledByDefault ? "disabled_events" : "enabled_events", "", IniFile);
			// An empty setting splits into one empty string, which fails TryParse and leaves the
			// set empty. Other non-numeric entries are skipped the same way.
			foreach (var strEvId in filteredEvents.Split(',')) {
				int evId;
				if (Int32.TryParse(strEvId, out evId)) {
					m_filteredEvents.Add(evId);
				}
			}
			m_filteredEventGroups.Clear();
			var filteredGroups = m_hs.GetINISetting(INI_SECTION_EVENTS, m_eventsEnabledByDefault ? "disabled_event_groups" : "enabled_event_groups", "", IniFile);
			foreach (var strGroupId in filteredGroups.Split(',')) {
				int groupId;
				if (Int32.TryParse(strGroupId, out groupId)) {
					m_filteredEventGroups.Add(groupId);
				}
			}
		}

		public bool IsAutoGenDeviceEnabled(AutoGenDeviceType type, int dvRef)
		{
			// This uses the same exception-list rule as IsEventEnabled, applied to the per-type
			// default and filter set.
			return (m_autoGenDevicesEnabledByDefault[(int)type] && !m_filteredAutoGenDevices[(int)type].Contains(dvRef)) || (!m_autoGenDevicesEnabledByDefault[(int)type] && m_filteredAutoGenDevices[(int)type].Contains(dvRef));
		}

		public void SetAutoGenDeviceEnabled(AutoGenDeviceType type, int dvRef, bool enabled)
		{
			if ((m_autoGenDevicesEnabledByDefault[(int)type] && enabled) || (!m_autoGenDevicesEnabledByDefault[(int)type] && !enabled)) {
				m_filteredAutoGenDevices[(int)type].Remove(dvRef);
			} else {
				m_filteredAutoGenDevices[(int)type].Add(dvRef);
			}
			var filtered = string.Empty;
			foreach (int id in m_filteredAutoGenDevices[(int)type]) {
				if (!string.IsNullOrEmpty(filtered)) {
				    filtered += ",";
				}
				filtered += id.ToString();
			}
			// The key is the prefix plus the lower-cased type, for example "disabled_thermostat"
			// when thermostats are enabled by default.
			m_hs.SaveINISetting(INI_SECTION_DEVICES, (m_autoGenDevicesEnabledByDefault[(int)type] ? "disabled_" : "enabled_") + type.ToString().ToLower(), filtered, IniFile);
			m_cache.UpdateAutoGenDevices();
			m_cache.UpdateRooms();
		}

		public void LoadFilteredAutoGenDevices(AutoGenDeviceType type)
		{
			m_filteredAutoGenDevices[(int)type].Clear();
			// Reads the list from the key chosen by the type's current default, so the default
			// must be loaded or set before this runs.
			var filteredDevs = m_hs.GetINISetting(INI_SECTION_DEVICES, (m_autoGenDevicesEnabledByDefault[(int)type] ? "disabled_" : "enabled_") + type.ToString().ToLower(), "", IniFile);
			foreach (var strDevId in filteredDevs.Split(',')) {
				int id;
				if (Int32.TryParse(strDevId, out id)) {
					m_filteredAutoGenDevices[(int)type].Add(id);
				}
			}
		}
	}
}
