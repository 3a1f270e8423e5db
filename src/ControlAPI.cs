/*
 * Represents one ImperiHome device reachable over HTTP and sends it REST commands. Address, port
 * and name are stored in the CONTROL_API_DEVICES INI section under "<id>###<field>" keys, and
 * loading skips any entry whose ip is empty or not a valid IP address. The command methods build a
 * path and query and all go through SendHttpRequest, which returns the response body, or an empty
 * string after a logged failure. QueryDeviceName and GetCameraList parse the JSON replies with
 * Json.NET into the nested response classes.
 */
using Newtonsoft.Json;
using Scheduler;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;

namespace HSPI_ImperiHome
{
    public class ControlAPI
    {
        /// <summary>
        /// Shared highest id; it works like the one in Camera, so new devices get one above any
        /// loaded id.
        /// </summary>
        private static int s_idMax = 0;

        public int Id { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public string Name { get; set; }
        public bool NameOverride { get; set; }

        /// <summary>
        /// An id of 0 marks a new device and takes the next id; the port defaults to 8080 and the
        /// name stays empty until it is set or queried.
        /// </summary>
        public ControlAPI(string ip, int id=0)
        {
            if (id == 0)
            {
                s_idMax++;
                Id = s_idMax; // id not provided: this is a new control device
            }
            else
            {
                Id = id;
            }
            IP = ip;
            Port = 8080;
            Name = string.Empty;
        }

        /// <summary>
        /// Overwrites the three stored keys with empty strings; NameOverride is not among the
        /// stored keys.
        /// </summary>
        public void DeleteFromIni()
        {
            // delete a control device from Ini
            ImperiHomeApp app = ImperiHomeApp.GetInstance();
            app.HS.SaveINISetting("CONTROL_API_DEVICES", Id + "###ip", "", app.IniFile);
            app.HS.SaveINISetting("CONTROL_API_DEVICES", Id + "###port", "", app.IniFile);
            app.HS.SaveINISetting("CONTROL_API_DEVICES", Id + "###name", "", app.IniFile);
        }

        public void SaveToIni()
        {
            // save a control device in Ini
            ImperiHomeApp app = ImperiHomeApp.GetInstance();
            app.HS.SaveINISetting("CONTROL_API_DEVICES", Id + "###ip", IP, app.IniFile);
            app.HS.SaveINISetting("CONTROL_API_DEVICES", Id + "###port", Port.ToString(), app.IniFile);
            app.HS.SaveINISetting("CONTROL_API_DEVICES", Id + "###name", Name, app.IniFile);
        }

        public static List<ControlAPI> CreateControlAPIDevicesFromIni()
        {
            // create a list of control devices from ini file
            List<ControlAPI> devices = new List<ControlAPI>();
            ImperiHomeApp app = ImperiHomeApp.GetInstance();
            string[] allOptions = app.HS.GetINISection("CONTROL_API_DEVICES", app.IniFile).Split('\0');
            List<int> searchIds = new List<int>();

            foreach(var option in allOptions)
            {
                if (option.Length > 0)
                {
                    int devId = Convert.ToInt32(option.Substring(0, option.IndexOf("###")));
                    if (!searchIds.Contains(devId))
                        searchIds.Add(devId);
                }
            }

            foreach(var id in searchIds)
            {
                string ip = app.HS.GetINISetting("CONTROL_API_DEVICES", id + "###ip", "", app.IniFile);
                IPAddress addr;
                if (!string.IsNullOrEmpty(ip) && IPAddress.TryParse(ip, out addr))
                {
                    ControlAPI dev = new ControlAPI(ip, id);
                    // The port falls back to 8080 when the key is missing.
                    dev.Port = Convert.ToInt32(app.HS.GetINISetting("CONTROL_API_DEVICES", id + "###port", "8080", app.IniFile));
                    dev.Name = app.HS.GetINISetting("CONTROL_API_DEVICES", id + "###name", "", app.IniFile);
                    devices.Add(dev);
                    // Only devices that pass the IP check raise s_idMax.
                    s_idMax = Math.Max(id, s_idMax);
                }                
            }

            return devices;
        }

        /// <summary>
        /// HomeSeer variable replacement runs before the text is URL-encoded. Volume is sent only
        /// when it is within 0 to 100, so -1 leaves the device default; e.g. "Hi" at 40 sends
        /// text=Hi&amp;vol=40.
        /// </summary>
        public void Speak(string tts, int volume=-1)
        {
            tts = ImperiHomeApp.GetInstance().HS.ReplaceVariables(tts);
            string path = "/api/rest/speech/tts";
            string query = string.Format("text={0}", HttpUtility.UrlEncode(tts));
            if (volume >= 0 && volume <= 100)
                query += string.Format("&vol={0}", volume);

            SendHttpRequest(path, query);
        }

        public void GotoDashboardPage(int pageIdx)
        {
            string path = "/api/rest/dashboard/gotopage";
            string query = string.Format("pageIdx={0}", pageIdx);
            SendHttpRequest(path, query);
        }

        public void WakeUp()
        {
            string path = "/api/rest/dashboard/wakeup";
            SendHttpRequest(path, "");
        }

        public void ViewCamera(string cameraId)
        {
            string path = "/api/rest/camera/view";
            string query = string.Format("devid={0}", cameraId);
            SendHttpRequest(path, query);
        }

        /// <summary>
        /// Replaces Name with the device field of the about reply when that field is present; on
        /// any failure the name stays as it was and the error is only logged.
        /// </summary>
        public void QueryDeviceName()
        {
            try
            {
                string path = "/api/rest/imperihome/about";
                string response = SendHttpRequest(path, "");
                if (!string.IsNullOrEmpty(response))
                {
                    MetaDataResponse metaData = JsonConvert.DeserializeObject<MetaDataResponse>(response);
                    if (!string.IsNullOrEmpty(metaData.device))
                    {
                        Name = metaData.device;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(exception.Message);
                Logger.LogDebug("Stack: " + exception.StackTrace);
            }
        }

        private class MetaDataResponse
        {
            public string device { get; set; }
            public int versionCode { get; set; }
            public string versionName { get; set; }
        }

        /// <summary>
        /// A camera entry as the device reports it, separate from the top-level Camera class; devid
        /// is the value that ViewCamera sends back.
        /// </summary>
        public class Camera
        {
            public string devid { get; set; }
            public string name { get; set; }
        }

        private class CameraList
        {
            public List<Camera> cameras { get; set; }
        }

        /// <summary>
        /// Returns null when the request fails or the reply is empty or cannot be parsed; a parsed
        /// reply without a cameras field also gives null.
        /// </summary>
        public List<Camera> GetCameraList()
        {
            CameraList cameraList = null;

            try
            {
                string path = "/api/rest/camera/list";
                string response = SendHttpRequest(path, "");
                if (!string.IsNullOrEmpty(response))
                {
                    cameraList = JsonConvert.DeserializeObject<CameraList>(response);
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(exception.Message);
                Logger.LogDebug("Stack: " + exception.StackTrace);
            }

            if (cameraList != null)
                return cameraList.cameras;

            return null;
        }

        private string SendHttpRequest(string path, string query = "")
        {
            string response = "";
            if (!string.IsNullOrEmpty(IP))
            {
                try
                {
                    // Log
                    Logger.LogDebug(Name + string.Format(": CMD SENT: http://{0}:{1}{2}?{3}", IP, Port, path, query));

                    // UriBuilder assembles the parts, so the query passed in must already be
                    // URL-encoded.
                    UriBuilder builder = new UriBuilder("http", IP);
                    builder.Port = Port;
                    builder.Path = path;
                    builder.Query = query;

                    WebRequest request = WebRequest.Create(builder.Uri);
                    request.Timeout = 3 * 1000;

                    // Get the response.
                    try
                    {
                        // Get the stream containing content returned by the server.
                        using (WebResponse webResponse = request.GetResponse())
                        using (Stream stream = webResponse.GetResponseStream())
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            response = reader.ReadToEnd();
                            if (response != null && response != "")
                            {
                                Logger.LogDebug(Name + ": " + response);
                            }
                        }
                    }
                    catch (WebException webException)
                    {
                        Logger.LogError(Name + string.Format(": WebException: {0} {1}", webException.Status, webException.Message));
                    }
                    finally
                    {
                        request = null;
                    }
                }
                catch (Exception exception)
                {
                    Logger.LogError(exception.Message);
                    Logger.LogDebug("Stack: " + exception.StackTrace);
                }
            }
            return response;
        }
    }
}
