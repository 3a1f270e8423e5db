/*
 * Routes ImperiHome API request paths to JSON responses built from a shared ISSCache. Concrete
 * servers implement Start and Stop and pass each request path to HandleRequest. It matches the
 * lowercased path against the system, rooms and devices routes; under devices it tries the action
 * pattern, then the history pattern, else returns the full device list. Actions and history calls
 * look the device up in the cache and delegate to that device object, turning errors into a
 * failure response or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using System.Net.Sockets;
using System.Text.RegularExpressions;

using HomeSeerAPI;

namespace HSPI_ImperiHome
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Attaches a continuation that runs only when the task faults and logs every inner
        /// exception after flattening nested aggregates; the caller does not wait on it.
        /// </summary>
        public static void LogExceptions(this Task task)
        {
            task.ContinueWith(t =>
            {
                foreach (var e in t.Exception.Flatten().InnerExceptions)
                    Logger.LogError(e.ToString());

            }, TaskContinuationOptions.OnlyOnFaulted);
        }
    }

    /// <summary>
    /// Property names are lowercase because they become the JSON keys sent to the client.
    /// </summary>
    public class ISSActionResponseObject
    {
        public bool success { get; set; }
        public string errormsg { get; set; }
    }

    public class ISSHistoDataObject
    {
        public double value { get; set; }
        public long date { get; set; }
    }

    /// <summary>
    /// Holds the application, HomeSeer handle and cache taken at construction; subclasses decide
    /// how requests arrive and pass the path to HandleRequest.
    /// </summary>
    abstract class ISSServer
    {
        protected ImperiHomeApp m_app;
        protected IHSApplication m_hs;

        private ISSCache m_cache;

        public abstract void Start();
        public abstract void Stop();

        public ISSServer(ISSCache cache)
        {
            this.m_app = ImperiHomeApp.GetInstance();
            this.m_hs = m_app.HS;
            this.m_cache = cache;
        }


        /// <summary>
        /// Returns the JSON text for a request path; an unknown path returns an empty string, and
        /// after an exception the response keeps whatever was assigned before the failure.
        /// </summary>
        protected string HandleRequest(string absolutePath)
        {          
            String response = "";

            try
            {
                Logger.LogTrace("ISSServer Request: {0}", absolutePath);

                // Routes are matched by prefix on the lowercased path, so "/ISSAPI/System" and
                // "/issapi/system/anything" both return the system object.
                if (absolutePath.ToLower().StartsWith("/issapi/system"))
                {
                    response = Newtonsoft.Json.JsonConvert.SerializeObject(this.m_cache.SystemObject);

                }
                else if (absolutePath.ToLower().StartsWith("/issapi/rooms"))
                {
                    response = "{\"rooms\":" + Newtonsoft.Json.JsonConvert.SerializeObject(this.m_cache.ISSRooms) + "}";
                }
                else if (absolutePath.ToLower().StartsWith("/issapi/devices"))
                {
                    //try and match two cases: ACTION, HISTO

                    Match mACTION = System.Text.RegularExpressions.Regex.Match(absolutePath.ToLower(), @"/issapi/devices/(\w+)/action/(\w+)/?(.*)");
                    // Both patterns run on the lowercased path, so every captured value is
                    // lowercase; the action pattern is tested first.
                    Match mHISTO = System.Text.RegularExpressions.Regex.Match(absolutePath.ToLower(), @"/issapi/devices/(\w+)/(\w+)/histo/(\d+)/(\d+)");

                    if (mACTION.Success)
                    {
                        string devId = mACTION.Groups[1].Value;
                        string actionName = mACTION.Groups[2].Value;
                        // Example: "/issapi/devices/h4/action/setlevel/50" gives device "h4",
                        // action "setlevel" and params "50"; the params are URL-decoded after
                        // capture, so "%20" becomes a space.
                        string actionParams = System.Web.HttpUtility.UrlDecode(mACTION.Groups[3].Value);

                        response = Newtonsoft.Json.JsonConvert.SerializeObject(this.DoAction(devId, actionName, actionParams));
                    }
                    else if (mHISTO.Success)
                    {
                        string devId = mHISTO.Groups[1].Value;
                        string paramKey = mHISTO.Groups[2].Value;
                        string startDate = mHISTO.Groups[3].Value;
                        // The history pattern only captures digit runs for the dates, e.g.
                        // "/issapi/devices/s12/value/histo/1000/2000".
                        string endDate = mHISTO.Groups[4].Value;

                        List<ISSHistoDataObject> histoData = GetHistoData(devId, paramKey, startDate, endDate);

                        response = "{\"values\":" + Newtonsoft.Json.JsonConvert.SerializeObject(histoData) + "}";
                    }
                    else //all devices
                    {

                        // Any other devices path, including a malformed action or history path,
                        // returns the full device list.
                        response = "{\"devices\":" + Newtonsoft.Json.JsonConvert.SerializeObject(this.m_cache.ISSDevices) + "}";
                    }
                }
                else
                    Logger.LogDebug("Unknown request: {0}", absolutePath);

                Logger.LogTrace("ISSServer Response: {0}", response);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }

            return response;
        }

        /// <summary>
        /// Looks the device up in the cache and delegates to its DoAction; every failure, whether
        /// reported or thrown, is logged and comes back with success false.
        /// </summary>
        private ISSActionResponseObject DoAction(string deviceId, string actionName, string actionParams)
        {
            //action
            ISSActionResponseObject resp = new ISSActionResponseObject();
            try
            {
                ISSDeviceObject myDev = this.m_cache.FindDevice(deviceId);
                if (myDev != null)
                {
                    resp = myDev.DoAction(actionName, actionParams);
                }
                else
                {
                    resp.success = false;
                    resp.errormsg = string.Format("cannot find ISS device id: {0}", deviceId);
                }

                if (!resp.success)
                {
                    Logger.LogError(resp.errormsg);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
                resp.success = false;
                resp.errormsg = ex.Message;
            }

            return resp;
        }

        /// <summary>
        /// Returns an empty list for an unknown device or an error; a date string too long for
        /// Int64 throws in Convert.ToInt64, is caught, logged, and also yields the empty list.
        /// </summary>
        private List<ISSHistoDataObject> GetHistoData(string deviceId, string paramKey, string startDate, string endDate)
        {
            List<ISSHistoDataObject> resp = new List<ISSHistoDataObject>();
            try
            {
                ISSDeviceObject myDev = this.m_cache.FindDevice(deviceId);
                if (myDev != null)
                {
                    long sDate = System.Convert.ToInt64(startDate);
                    long eDate = System.Convert.ToInt64(endDate);

                    resp = myDev.GetHistoData(paramKey, sDate, eDate);
                }
                else
                {
                    Logger.LogError("cannot find ISS device id: {0}", deviceId);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }

            return resp;
        }


        
    }
}
