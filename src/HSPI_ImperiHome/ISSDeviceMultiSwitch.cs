/*
 * Turns a configured MultiSwitch into an ImperiHome multi-choice device and carries out its
 * setchoice action. FromMultiSwitch reads the linked HomeSeer device's controls and status to fill
 * the Value and Choices parameters. DoAction dispatches by name to SetChoice, which finds the
 * control whose label matches the requested choice and runs it through HomeSeer.
 */
using System;
using HomeSeerAPI;
using Scheduler.Classes;

namespace HSPI_ImperiHome
{
    class ISSDeviceMultiSwitch : ISSDeviceObject
    {
        /// <summary>
        /// Returns null when no HomeSeer device exists for DvRef or when any call throws. Choices
        /// joins the labels of non-hidden controls with commas: controls Off, Low and High with Low
        /// hidden give "Off,High". Value is HomeSeer's current status text.
        /// </summary>
        public static ISSDeviceMultiSwitch FromMultiSwitch(MultiSwitch mul)
        {
            ISSDeviceMultiSwitch newDevice = null;

            try
            {
                var hs = ImperiHomeApp.GetInstance().HS;
                var dev = (DeviceClass)hs.GetDeviceByRef(mul.DvRef);
                if (dev != null)
                {
                    newDevice = new ISSDeviceMultiSwitch();
                    newDevice.id = "M" + mul.Id;
                    newDevice.name = mul.Name;
                    // Uses the same "L" plus room form as the room ids ISSCache builds, which
                    // links the device to its room.
                    newDevice.room = "L" + mul.Room;
                    newDevice.Device = dev;
                    newDevice.type = mul.Type;


                    // build choices list here
                    var controls = hs.CAPIGetControlEx(mul.DvRef, false);

                    var choices = String.Empty;
                    foreach (var cc in controls)
                    {
                        if (mul.IsControlHidden(cc.ControlValue))
                            continue;
                        if (!String.IsNullOrEmpty(choices))
                            choices += ",";
                        choices += cc.Label;
                    }
                    newDevice.@params.Add(new ISSParamObject() { key = "Value", value = hs.CAPIGetStatus(mul.DvRef).Status });
                    newDevice.@params.Add(new ISSParamObject() { key = "Choices", value = choices });
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
                newDevice = null;
            }

            return newDevice;
        }

        #region Action functions
        private ISSActionResponseObject SetChoice(String choice)
        {
            if (Device == null)
                return new ISSActionResponseObject { success = false, errormsg = "no HS Device attached to this ISS device" };

            var hs = ImperiHomeApp.GetInstance().HS;
            var deviceRef = Device.get_Ref(null);

            // Finds the control by its label text. A label that is not found, or a handler result
            // other than All_Success, is returned as a failure response.
            var cc = hs.CAPIGetSingleControl(deviceRef, false, choice, false, false);
            if (cc != null)
            {
                if (hs.CAPIControlHandler(cc) != CAPI.CAPIControlResponse.All_Success)
                    return new ISSActionResponseObject { success = false, errormsg = String.Format("problem while trying to set device {0} value to {1}", deviceRef, cc.ControlValue) };
            }
            else
            {
                return new ISSActionResponseObject { success = false, errormsg = String.Format("can't find {0} control for device {1}", choice, deviceRef) };
            }

            return new ISSActionResponseObject { success = true, errormsg = "ok" };
        }

        #endregion


        #region override

        public override ISSActionResponseObject DoAction(String actionName, String actionParams)
        {
            var response = new ISSActionResponseObject();

            // Action names match regardless of case, and the parameter string is passed through as
            // the choice label.
            switch (actionName.ToLower())
            {
                case "setchoice":
                    response = SetChoice(actionParams);
                    break;
                default:
                    response.success = false;
                    response.errormsg = string.Format("action {0} non implemented", actionName);
                    break;
            }

            return response;
        }

        #endregion

    }
}
