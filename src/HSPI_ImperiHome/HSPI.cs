/*
 * Implements the HomeSeer plug-in interface as a thin adapter: the host calls these methods
 * through the HSCF service base, and nearly all of them forward to the ImperiHomeApp object held
 * in m_objApp. That object's Triggers and Actions members take the event-trigger and event-action
 * calls. Capability, instance and configuration queries get fixed answers, and the condition
 * methods report false. PluginFunction and the two property methods let callers reach public
 * members of this class by name through reflection, logging failures rather than throwing them.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Runtime.CompilerServices;
using System.Collections.Specialized;
using System.Timers;

using HomeSeerAPI;
using HSCF.Communication.ScsServices.Service;
using HSCF;
using VB = Scheduler.Classes;
using System.Reflection;

namespace HSPI_ImperiHome
{
    class HSPI : ScsService, IPlugInAPI
    {
        /// <summary>
        /// A public field, not a property, so PluginPropertyGet and PluginPropertySet cannot find
        /// it by name. InstanceFriendlyName reads m_objApp.Instance instead of this field.
        /// </summary>
        public string OurInstanceFriendlyName = "";
        /// <summary>
        /// Public, so PluginFunction can call it by passing "myLocalFunction" with no parameters.
        /// </summary>
        public int myLocalFunction()
        {
            return 42;
        }
        public void SpeakIn(int device, string text, bool wait, string host)
        {
            m_objApp.SpeakIn(device, text, wait, host);
        }
        /// <summary>
        /// FreeBooze always returns true, so the first branch is the one taken: 12345678 / 6172839
        /// in integer division is exactly 2, which is what this returns.
        /// </summary>
        public int AccessLevel()
        {
            if (FreeBooze())
                return (MrLahey()) / (Randy());
            else
                return (MrLahey());
        }
        /// <summary>
        /// The enum is cast to int because the interface returns a plain integer.
        /// </summary>
        public int Capabilities()
        {
            return (int)HomeSeerAPI.Enums.eCapabilities.CA_IO;
        }
        public string GetPagePlugin(string page, string user, int userRights, string queryString)
        {
            return m_objApp.GetPagePlugin(page, user, userRights, queryString);
        }
        public bool HSCOMPort
        {
            get
            {
                return false;
            }
        }
        public void HSEvent(HomeSeerAPI.Enums.HSEvent EventType, object[] parms)
        {
            m_objApp.HSEvent(EventType, parms);
        }
        /// <summary>
        /// The port argument is not passed on, and HSCOMPort reports false. The status string comes
        /// from m_objApp.Init.
        /// </summary>
        public string InitIO(string comPort)
        {
            return m_objApp.Init();
        }
        public string InstanceFriendlyName()
        {
            return m_objApp.Instance;
        }
        /// <summary>
        /// Always reports OK; no state from m_objApp is consulted.
        /// </summary>
        public HomeSeerAPI.IPlugInAPI.strInterfaceStatus InterfaceStatus()
        {
            IPlugInAPI.strInterfaceStatus statusOk = new IPlugInAPI.strInterfaceStatus();
            statusOk.intStatus = IPlugInAPI.enumInterfaceStatus.OK;
            return statusOk;
        }
        public string Name
        {
            get
            {
                return "ImperiHome";
            }
        }
        /// <summary>
        /// Type.GetMethod with only a name searches public members, so private helpers such as
        /// MrLahey cannot be reached. Overloaded names raise AmbiguousMatchException, and a
        /// parameter count or type mismatch makes Invoke throw. Both are caught and logged, and the
        /// caller receives null, the same result as a missing method.
        /// </summary>
        public object PluginFunction(string procName, object[] parms)
        {
            try
            {
                MethodInfo theMethod = this.GetType().GetMethod(procName);
                if (theMethod == null)
                {
                    Logger.LogError("Method " + procName + " does not exist in this plugin.");
                    return null;
                }
                return theMethod.Invoke(this, parms);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error in PluginFunction: " + ex.Message);
            }
            return null;
        }
        /// <summary>
        /// GetValue is called with a null index, so only non-indexed public properties such as
        /// Name, HasTriggers or TriggerCount can be read. The parms array is not consulted.
        /// </summary>
        public object PluginPropertyGet(string procName, object[] parms)
        {
            try
            {
                PropertyInfo theProperty = this.GetType().GetProperty(procName);
                if (theProperty == null)
                {
                    Logger.LogError("Property " + procName + " does not exist in this plugin.");
                    return null;
                }
                return theProperty.GetValue(this, null);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error in PluginPropertyGet: " + ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Setting a property with no setter, such as Name, throws and is logged here instead of
        /// reaching the caller. Setting ActionAdvancedMode succeeds but its setter discards the
        /// value.
        /// </summary>
        public void PluginPropertySet(string procName, object value)
        {
            try
            {
                PropertyInfo theProperty = this.GetType().GetProperty(procName);
                if (theProperty == null)
                {
                    Logger.LogError("Property " + procName + " does not exist in this plugin.");
                    return;
                }
                theProperty.SetValue(this, value, null);
            }
            catch (Exception ex)
            {
                Logger.LogError("Error in PluginPropertySet: " + ex.Message);
            }
        }
        public string PostBackProc(string page, string data, string user, int userRights)
        {
            return m_objApp.PostBackProc(page, data, user, userRights);
        }
        public bool RaisesGenericCallbacks()
        {
            return true;
        }
        /// <summary>
        /// Controls are forwarded one at a time in list order, each by its device reference and
        /// value. An empty list does nothing, and a null list throws.
        /// </summary>
        public void SetIOMulti(List<CAPI.CAPIControl> colSend)
        {
            foreach (CAPI.CAPIControl ctrl in colSend)
            {
                m_objApp.SetControlValue(ctrl.Ref, ctrl.ControlValue);
            }
        }
        public void ShutdownIO()
        {
            m_objApp.Shutdown();
        }
        public bool SupportsAddDevice()
        {
            return false;
        }
        public bool SupportsConfigDevice()
        {
            return false;
        }
        public bool SupportsConfigDeviceAll()
        {
            return false;
        }
        /// <summary>
        /// Multiple instances are supported, but the next method reports that each needs its own
        /// process.
        /// </summary>
        public bool SupportsMultipleInstances()
        {
            return true;
        }
        public bool SupportsMultipleInstancesSingleEXE()
        {
            return false;
        }
        public bool HasTriggers
        {
            get
            {
                return true;
            }
        }
        public String TriggerBuildUI(String sUnique, IPlugInAPI.strTrigActInfo trigInfo)
        {
            return m_objApp.Triggers.TriggerBuildUI(sUnique, trigInfo);
        }
        public int TriggerCount
        {
            get
            {
                return m_objApp.Triggers.TriggerCount;
            }
        }
        public String TriggerFormatUI(IPlugInAPI.strTrigActInfo trigInfo)
        {
            return m_objApp.Triggers.TriggerFormatUI(trigInfo);
        }
        public IPlugInAPI.strMultiReturn TriggerProcessPostUI(NameValueCollection postData, IPlugInAPI.strTrigActInfo trigInfoIN)
        {
            return m_objApp.Triggers.TriggerProcessPostUI(postData, trigInfoIN);
        }
        public bool TriggerReferencesDevice(IPlugInAPI.strTrigActInfo trigInfo, int dvRef)
        {
            return m_objApp.Triggers.TriggerReferencesDevice(trigInfo, dvRef);
        }
        public int get_SubTriggerCount(int triggerNumber)
        {
            return m_objApp.Triggers.get_SubTriggerCount(triggerNumber);
        }
        public String get_SubTriggerName(int triggerNumber, int subTriggerNumber)
        {
            return m_objApp.Triggers.get_SubTriggerName(triggerNumber, subTriggerNumber);
        }
        public bool get_TriggerConfigured(IPlugInAPI.strTrigActInfo trigInfo)
        {
            return m_objApp.Triggers.get_TriggerConfigured(trigInfo);
        }
        public String get_TriggerName(int triggerNumber)
        {
            return m_objApp.Triggers.get_TriggerName(triggerNumber);
        }
        /// <summary>
        /// Trigger condition support is reported as absent: these methods return false, and
        /// set_Condition ignores its value.
        /// </summary>
        public bool TriggerTrue(IPlugInAPI.strTrigActInfo trigInfo)
        {
            return false;
        }
        public bool get_Condition(IPlugInAPI.strTrigActInfo trigInfo)
        {
            return false;
        }
        public bool get_HasConditions(int triggerNumber)
        {
            return false;
        }
        public void set_Condition(IPlugInAPI.strTrigActInfo trigInfo, bool value)
        {
        }
        public bool ActionAdvancedMode
        {
            get
            {
                return false;
            }
            set
            {
            }
        }
        public String ActionBuildUI(String sUnique, IPlugInAPI.strTrigActInfo actInfo)
        {
            return m_objApp.Actions.ActionBuildUI(sUnique, actInfo);
        }
        public bool ActionConfigured(IPlugInAPI.strTrigActInfo actInfo)
        {
            return m_objApp.Actions.ActionConfigured(actInfo);
        }
        /// <summary>
        /// Exposed as a method here although the Actions object supplies the count as a property.
        /// </summary>
        public int ActionCount()
        {
            return m_objApp.Actions.ActionCount;
        }
        public String get_ActionName(int actionNumber)
        {
            return m_objApp.Actions.get_ActionName(actionNumber);
        }
        public String ActionFormatUI(IPlugInAPI.strTrigActInfo actInfo)
        {
            return m_objApp.Actions.ActionFormatUI(actInfo);
        }
        public IPlugInAPI.strMultiReturn ActionProcessPostUI(NameValueCollection postData, IPlugInAPI.strTrigActInfo actInfo)
        {
            return m_objApp.Actions.ActionProcessPostUI(postData, actInfo);
        }
        public bool ActionReferencesDevice(IPlugInAPI.strTrigActInfo actInfo, int dvRef)
        {
            return m_objApp.Actions.ActionReferencesDevice(actInfo, dvRef);
        }
        public bool HandleAction(IPlugInAPI.strTrigActInfo actInfo)
        {
            return m_objApp.Actions.HandleAction(actInfo);
        }


        /// <summary>
        /// Assigned by the field initializer, so it is set before any interface method can run.
        /// Every forwarding method depends on it being non-null.
        /// </summary>
        private ImperiHomeApp m_objApp = ImperiHomeApp.GetInstance();

        private static Int32 MrLahey()
        {
            return 12345678;
        }
        private static Int32 Randy()
        {
            return 6172839;
        }
        private static bool FreeBooze()
        {
            return true;
        }

    }
}
