/*
 * Represents a HomeSeer event as an ImperiHome scene and triggers it on request. FromEvent copies
 * the event's reference, name, group and last trigger time; DoAction only handles launchscene,
 * which fires the stored event reference.
 */
using System;

namespace HSPI_ImperiHome
{
    class ISSDeviceScene : ISSDeviceObject
    {
        [Newtonsoft.Json.JsonIgnore]
        public int EvRef { get; set; }

        public static ISSDeviceScene FromEvent(HomeSeerAPI.strEventData eventData)
        {
            ISSDeviceScene d = null;
            try
            {
                d = new ISSDeviceScene();
                // Ids get an "E" prefix and rooms a "G" prefix built from the group id.
                d.id = "E" + eventData.Event_Ref;
                d.name = eventData.Event_Name;
                d.room = "G" + eventData.GroupID;
                d.type = ISSDeviceType.DevScene;
                // LastRun uses a fixed 24-hour "yyyy-MM-dd HH:mm:ss" format.
                d.@params.Add(new ISSParamObject() { key = "LastRun", value = eventData.Last_Triggered.ToString("yyyy-MM-dd HH:mm:ss") });
                d.EvRef = eventData.Event_Ref;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
                d = null;
            }
            return d;
        }

        public override ISSActionResponseObject DoAction(string actionName, string actionParams)
        {
            ISSActionResponseObject ret = new ISSActionResponseObject();
            HomeSeerAPI.IHSApplication hs = ImperiHomeApp.GetInstance().HS;
            if (actionName.ToLower() == "launchscene")
            {
                // The success flag comes straight from TriggerEventByRef's boolean result.
                if (hs.TriggerEventByRef(EvRef))
                {
                    Logger.LogDebug("event {0} successfully triggered", EvRef);
                    ret.success = true;
                    ret.errormsg = "ok";
                }
                else
                {
                    ret.success = false;
                    ret.errormsg = String.Format("cannot trigger event {0}",EvRef);

                }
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
