/*
 * Implements the HomeSeer event action for ImperiHome devices: one action whose sub-type
 * (dashboard page, wake up, speech or camera view) is picked in the event editor. ActionBuildUI
 * renders the editor controls, and ActionProcessPostUI serialises the posted form into
 * actInfo.DataIn as a URL-encoded query string. ActionFormatUI, ActionConfigured and HandleAction
 * each parse that same string back by key prefix. Control names are a prefix plus a per-action
 * uid, so parsing matches only the prefix and ignores the uid suffix. The target device is found
 * by Id in ImperiHomeApp's ControlAPIDevices list, and HandleAction forwards the chosen command to
 * it over HTTP through ControlAPI.
 */
using HomeSeerAPI;
using Scheduler;
using Scheduler.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text;
using System.Collections.Specialized;

namespace HSPI_ImperiHome
{
    public class Actions
    {
        /// <summary>
        /// Wraps one sub-type name; the name is both the text shown in the drop-down and the value
        /// saved in the action data, and every branch below compares against these exact strings.
        /// </summary>
        private class ActionType
        {
            public string Name { get; set; }

            public ActionType(string name)
            {
                Name = name;
            }
        }

        private string m_pageName = "Events";

        /// <summary>
        /// The sub-types offered in the editor; a lookup by saved name returns null for any string
        /// not in this list, and callers treat that as an unconfigured or invalid action.
        /// </summary>
        private static List<ActionType> s_actionTypeList = new List<ActionType>()
        {
            new ActionType("Go To Dashboard Page"),
            new ActionType("Wake Up"),
            new ActionType("Speak"),
            new ActionType("View Camera")
        };


        /// <summary>
        /// Only one action is exposed to HomeSeer; the four sub-types live inside it and are chosen
        /// through the action-type drop-down.
        /// </summary>
        public int ActionCount
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Returns the same name for any actionNumber, with the instance name appended when one is
        /// set, e.g. instance "Upstairs" gives "ImperiHome Action - Upstairs".
        /// </summary>
        public string get_ActionName(int actionNumber)
        {
            ImperiHomeApp app = ImperiHomeApp.GetInstance();
            string actionName = "ImperiHome Action";
            if (app.Instance != "")
                actionName += string.Format(" - {0}", app.Instance);
            return actionName;
        }

        /// <summary>
        /// Builds the editor HTML in stages: the action-type list always, then the device list once
        /// a known type is saved, then the type-specific fields. Every control id is a prefix such
        /// as "actiontype_" followed by the action's UID and sUnique, so several actions on one
        /// page get distinct ids while the parsers still match by prefix. The values these controls
        /// post come back through ActionProcessPostUI.
        /// </summary>
        public string ActionBuildUI(string sUnique, IPlugInAPI.strTrigActInfo actInfo)
        {
            StringBuilder stb = new StringBuilder();
            ImperiHomeApp app = ImperiHomeApp.GetInstance();

            // unique identification of this action 
            string uid = actInfo.UID.ToString() + sUnique;

            // parameter defaults
            ActionType actType = null;
            string actionType = "";
            string tts = "";
            int ttsVolume = -1;
            int pageIdx = 0;
            int deviceId = -1;
            string cameraId = "";

            // get saved values if any 
            if (actInfo.DataIn != null)
            {
                // DataIn holds the UTF-8 query string written by ActionProcessPostUI;
                // ParseQueryString undoes its URL encoding.
                NameValueCollection coll = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(actInfo.DataIn));
                foreach (string key in coll.AllKeys)
                {
                    // A query part with no '=' yields a null key, so it is skipped before
                    // StartsWith is called on it.
                    if (key == null) continue;
                    // If a key prefix repeats, the last value wins. A volume, page or device value
                    // that fails to parse becomes 0, because int.TryParse writes 0 on failure
                    // rather than keeping the default above.
                    if (key.StartsWith("actiontype_")) actionType = coll[key];
                    else if (key.StartsWith("tts_")) tts = coll[key];
                    else if (key.StartsWith("volume_")) int.TryParse(coll[key], out ttsVolume);
                    else if (key.StartsWith("pageidx_")) int.TryParse(coll[key], out pageIdx);
                    else if (key.StartsWith("deviceid_")) int.TryParse(coll[key], out deviceId);
                    else if (key.StartsWith("cameraid_")) cameraId = coll[key];
                }
            }

            // A null result means no type has been saved yet or the saved name is not in
            // s_actionTypeList.
            actType = s_actionTypeList.Find(delegate (ActionType actType_) { return actType_.Name == actionType; });

            // Display Select List for Action Type Selection
            var actTypeSelect = new clsJQuery.jqDropList("actiontype_" + uid, m_pageName, true);
            // "-1" is the placeholder value; ActionConfigured treats a device id of -1 as
            // unconfigured.
            actTypeSelect.AddItem("--Please Select--", "-1", false);
            foreach (var actType_ in s_actionTypeList)
            {
                actTypeSelect.AddItem(actType_.Name, actType_.Name, (actType_.Name == actionType));
            }
            stb.Append("Action Type:");
            stb.Append(actTypeSelect.Build());

            // Until a valid type is saved, only the type list is shown.
            if (actType == null)
                return stb.ToString();

            // Display Select List for Device Selection
            var deviceSelect = new clsJQuery.jqDropList("deviceid_" + uid, m_pageName, true);
            deviceSelect.AddItem("--Please Select--", "-1", false);
            // Remembers the device whose Id matches the saved one so the camera branch can ask it
            // for its cameras.
            ControlAPI selectedControlAPIDevice = null;
            foreach (var dev in app.ControlAPIDevices)
            {
                deviceSelect.AddItem(dev.Name, dev.Id.ToString(), dev.Id == deviceId);
                if (dev.Id == deviceId)
                    selectedControlAPIDevice = dev;
            }
            stb.Append("<br>Device:");
            stb.Append(deviceSelect.Build());

            // Speak adds a text box and a volume list with Default (-1) and 0 to 100 percent; -1
            // keeps the vol parameter out of the request in ControlAPI.Speak.
            if (actType.Name == "Speak")
            {
                var ttsTextBox = new clsJQuery.jqTextBox("tts_" + uid, "text", tts, m_pageName, 100, true);
                stb.Append("<br>Text to be spoken:");
                stb.Append(ttsTextBox.Build());
                var volumeSelect = new clsJQuery.jqDropList("volume_" + uid, m_pageName, true);
                volumeSelect.AddItem("Default", "-1", (ttsVolume == -1));
                for (int i = 0; i <= 100; i++)
                {
                    volumeSelect.AddItem(i + "%", i.ToString(), (ttsVolume == i));
                }
                stb.Append("<br>Volume:");
                stb.Append(volumeSelect.Build());
            }
            else if (actType.Name == "Go To Dashboard Page")
            {
                // The page index is free text; input that is not a number reads back as 0 when
                // parsed.
                var pageIdxTextBox = new clsJQuery.jqTextBox("pageidx_" + uid, "text", pageIdx.ToString(), m_pageName, 5, true);
                stb.Append("<br>Page index:");
                stb.Append(pageIdxTextBox.Build());
            }
            else if (actType.Name == "View Camera")
            {
                // Asks the selected device for its cameras over HTTP while the page is built,
                // bounded by the request timeout in ControlAPI; null means no device was chosen,
                // the request failed or there was no list.
                List<ControlAPI.Camera> cameraList = null;
                if (selectedControlAPIDevice != null)
                    cameraList = selectedControlAPIDevice.GetCameraList();

                // With a non-empty list the user picks by name and the camera's devid is saved;
                // otherwise a free-text box takes the id directly, and both controls use the same
                // key.
                if (cameraList != null && cameraList.Count > 0)
                {
                    var cameraSelect = new clsJQuery.jqDropList("cameraid_" + uid, m_pageName, true);
                    cameraSelect.AddItem("--Please Select--", "-1", false);
                    foreach (var cam in cameraList)
                    {
                        cameraSelect.AddItem(cam.name, cam.devid, cam.devid == cameraId);
                    }
                    stb.Append("<br>Camera:");
                    stb.Append(cameraSelect.Build());
                }
                else
                {
                    var cameraIdTextBox = new clsJQuery.jqTextBox("cameraid_" + uid, "text", cameraId, m_pageName, 15, true);
                    stb.Append("<br>Camera ID:");
                    stb.Append(cameraIdTextBox.Build());
                }
            }

            return stb.ToString();
        }

        /// <summary>
        /// Produces the HTML summary shown for the configured action. The type and instance come
        /// first, the device line appears only when the saved id still matches a device, and the
        /// device name and spoken text are HTML-encoded.
        /// </summary>
        public string ActionFormatUI(IPlugInAPI.strTrigActInfo actInfo)
        {
            if (actInfo.DataIn == null)
                return "Error, actInfo.DataIn is null";

            ImperiHomeApp app = ImperiHomeApp.GetInstance();

            // output buffer
            string stb = "";

            // parameter defaults
            string actionType = "";
            string tts = "";
            int ttsVolume = -1;
            int pageIdx = 0;
            int deviceId = -1;
            string cameraId = "";

            NameValueCollection coll = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(actInfo.DataIn));
            foreach (string key in coll.AllKeys)
            {
                if (key == null) continue;
                if (key.StartsWith("actiontype_")) actionType = coll[key];
                else if (key.StartsWith("tts_")) tts = coll[key];
                else if (key.StartsWith("volume_")) int.TryParse(coll[key], out ttsVolume);
                else if (key.StartsWith("pageidx_")) int.TryParse(coll[key], out pageIdx);
                else if (key.StartsWith("deviceid_")) int.TryParse(coll[key], out deviceId);
                else if (key.StartsWith("cameraid_")) cameraId = coll[key];
            }

            ActionType actType = s_actionTypeList.Find(delegate (ActionType actType_) { return actType_.Name == actionType; });
            if (actType == null)
                return "Error, cannot find action type " + actionType;
           

            // Example: with no instance and type Wake Up this gives "ImperiHome: Wake Up"; with
            // instance "A" it gives "ImperiHome - A: Wake Up".
            if (string.IsNullOrEmpty(app.Instance))
                stb += "ImperiHome: " + actionType;
            else
                stb += "ImperiHome - " + app.Instance + ": " + actionType;

            // get the device
            ControlAPI device = app.ControlAPIDevices.Find(delegate (ControlAPI dev) { return dev.Id == deviceId; });
            if (device != null)
                stb += "<br>Device = " + HttpUtility.HtmlEncode(device.Name);

            if (actType.Name == "Speak")
            {
                stb += "<br>Text to be spoken =" + HttpUtility.HtmlEncode(tts);
                // A volume of -1 means the device default, so no volume line is shown.
                if (ttsVolume >= 0)
                    stb += "<br>Volume = " + ttsVolume + "%";
            }
            else if (actType.Name == "Go To Dashboard Page")
            {
                stb += "<br>Page index = " + pageIdx.ToString();
            }
            else if (actType.Name == "View Camera")
            {
                stb += "<br>Camera ID = " + cameraId;
            }


            return stb;
        }

        /// <summary>
        /// Turns the posted form into the stored action data. Every posted key is kept as it is and
        /// each value is URL-encoded, e.g. a type of Speak and text "Hello world" give
        /// "actiontype_&lt;uid&gt;=Speak&amp;tts_&lt;uid&gt;=Hello+world", which the parsers above
        /// decode back.
        /// </summary>
        public IPlugInAPI.strMultiReturn ActionProcessPostUI(NameValueCollection postData, IPlugInAPI.strTrigActInfo actInfo)
        {
            IPlugInAPI.strMultiReturn multiRet = new IPlugInAPI.strMultiReturn();

            multiRet.sResult = "";
            // DataOut starts as the existing data, so an empty post leaves the saved action
            // unchanged.
            multiRet.DataOut = actInfo.DataIn;
            multiRet.TrigActInfo = actInfo;

            if (postData == null || postData.Count < 1)
            {
                return multiRet; // nothing to process
            }

            // store everything
            string data = "";
            foreach (string key in postData.AllKeys)
            {
                // Puts '&' only between pairs, giving the query-string format that
                // ParseQueryString reads.
                if (data != "") data += "&";
                data += key + "=" + HttpUtility.UrlEncode(postData[key]);
            }

            multiRet.DataOut = System.Text.Encoding.UTF8.GetBytes(data);
            return multiRet;
        }

        /// <summary>
        /// Always reports no reference to the given HomeSeer device; the target here is an
        /// ImperiHome device chosen by its own Id.
        /// </summary>
        public bool ActionReferencesDevice(IPlugInAPI.strTrigActInfo actInfo, int dvRef)
        {
            return false;
        }

        /// <summary>
        /// Decides whether the saved data is complete enough to run. It requires a known type and a
        /// device id other than -1; Speak also needs text, and View Camera needs a camera id that
        /// is neither empty nor the "-1" placeholder. Volume is not read, since it has a default.
        /// </summary>
        public bool ActionConfigured(IPlugInAPI.strTrigActInfo actInfo)
        {
            if (actInfo.DataIn == null)
                return false;

            string actionType = "";
            string tts = "";
            int pageIdx = 0;
            int deviceId = -1;
            string cameraId = "";

            NameValueCollection coll = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(actInfo.DataIn));
            foreach (string key in coll.AllKeys)
            {
                if (key == null) continue;
                if (key.StartsWith("actiontype_")) actionType = coll[key];
                else if (key.StartsWith("tts_")) tts = coll[key];
                else if (key.StartsWith("pageidx_")) int.TryParse(coll[key], out pageIdx);
                else if (key.StartsWith("deviceid_")) int.TryParse(coll[key], out deviceId);
                else if (key.StartsWith("cameraid_")) cameraId = coll[key];
            }

            ActionType actType = s_actionTypeList.Find(delegate (ActionType actType_) { return actType_.Name == actionType; });

            if (actType == null)
                return false;

            // -1 is both the default here and the placeholder value of the device list.
            if (deviceId == -1)
                return false;
            
            if (actType.Name == "Speak")
            {
                if (string.IsNullOrEmpty(tts))
                    return false;
            }
            else if (actType.Name == "View Camera")
            {
                if (string.IsNullOrEmpty(cameraId) || cameraId == "-1")
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the saved action against its device. Returns true only when the type is known and
        /// the device id matches an entry in ControlAPIDevices. The HTTP helper in ControlAPI
        /// catches and logs its own request failures, so true does not mean the device answered.
        /// </summary>
        public bool HandleAction(IPlugInAPI.strTrigActInfo actInfo)
        {
            ActionType actType = null;
            bool ret = false;

            // parameter defaults
            string tts = "";
            int ttsVolume = -1;
            int pageIdx = 0;
            int deviceId = -1;
            string cameraId = "";

            // get saved values if any 
            if (actInfo.DataIn != null)
            {
                NameValueCollection coll = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(actInfo.DataIn));
                foreach (string key in coll.AllKeys)
                {
                    if (key == null) continue;
                    // Unlike the other parsers, this one looks the type up as soon as its key is
                    // read; an unknown name sets actType to null.
                    if (key.StartsWith("actiontype_")) actType = s_actionTypeList.Find(delegate (ActionType actType_) { return actType_.Name == coll[key]; });
                    else if (key.StartsWith("tts_")) tts = coll[key];
                    else if (key.StartsWith("volume_")) int.TryParse(coll[key], out ttsVolume);
                    else if (key.StartsWith("pageidx_")) int.TryParse(coll[key], out pageIdx);
                    else if (key.StartsWith("deviceid_")) int.TryParse(coll[key], out deviceId);
                    else if (key.StartsWith("cameraid_")) cameraId = coll[key];
                }
            }

            try
            {

                // is there an action on this event?
                if (actType != null)
                {
                    // get the device we are going to communicate with
                    ControlAPI device = ImperiHomeApp.GetInstance().ControlAPIDevices.Find(delegate (ControlAPI dev) { return dev.Id == deviceId; });

                    if (device != null)
                    {
                        if (actType.Name == "Speak")
                        {
                            device.Speak(tts, ttsVolume);
                        }
                        else if (actType.Name == "Go To Dashboard Page")
                        {
                            device.GotoDashboardPage(pageIdx);
                        }
                        else if (actType.Name == "Wake Up")
                        {
                            device.WakeUp();
                        }
                        else if (actType.Name == "View Camera")
                        {
                            device.ViewCamera(cameraId);
                        }
                        ret = true;
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception is logged here, and the method returns false because ret is set
                // only after the command call returns.
                Logger.LogError(exception.Message);
                Logger.LogDebug(exception.StackTrace);
            }

            return ret;
        }
    }
}
