/*
 * Holds the configuration of one RGB light entry and stores it in the RGB_LIGHTS section of the
 * plugin's ini file, with one key per field named "<id>###<field>". CreateRGBLightsFromIni
 * rebuilds every light from that section and raises the shared id counter, so lights created
 * afterwards with the parameterless constructor get ids above all loaded ones. Setting OnOffDvRef
 * looks up the HomeSeer device and fills Name and Room from it unless the matching override flag
 * is set, which is why loading sets names and flags before the device reference. SaveToIni writes
 * the same keys that DeleteFromIni blanks.
 */
using HomeSeerAPI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace HSPI_ImperiHome
{
    public class RGBLight
    {
        /// <summary>
        /// Used as the constructor's value for CtrlOn, CtrlOff and CtrlDim, and as the fallback
        /// when their ini keys are missing, so an unconfigured control value is always this
        /// constant.
        /// </summary>
        public const double UNKNOWN_CTRL = -9999.999;

        /// <summary>
        /// Highest id handed out or loaded so far, shared by all RGBLight instances; the
        /// constructor increments it for new lights and CreateRGBLightsFromIni raises it to the
        /// largest stored id.
        /// </summary>
        private static int s_idMax;

        public int Id { get; set; }
        public ISSDeviceType Type { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// When true, Name is kept as given instead of being replaced by the device name, and
        /// SaveToIni writes the name key only in that case; RoomOverride works the same way for
        /// Room.
        /// </summary>
        public bool NameOverride { get; set; }
        public string Room { get; set; }
        public bool RoomOverride { get; set; }
        private int m_dvRef;
        /// <summary>
        /// Device reference the light is tied to; assigning a new value also refreshes Name and
        /// Room from that device.
        /// </summary>
        public int OnOffDvRef {
            get
            {
                return m_dvRef;
            }
            set
            {
                // Only a changed value triggers the lookup, so assigning the current reference
                // (including 0 on a fresh object) leaves Name and Room untouched.
                if (value != m_dvRef)
                {
                    m_dvRef = value;
                    // The device is fetched only if at least one of Name or Room still follows the
                    // device.
                    if ((!NameOverride) || (!RoomOverride))
                    {
                        ImperiHomeApp imperiHomeApp = ImperiHomeApp.GetInstance();
                        Scheduler.Classes.DeviceClass dvc = (Scheduler.Classes.DeviceClass)imperiHomeApp.HS.GetDeviceByRef(m_dvRef);
                        // An unknown reference yields no device, and Name and Room then keep their
                        // previous values.
                        if (dvc != null)
                        {
                            if (!NameOverride)
                            {
                                Name = dvc.get_Name(null);
                            }
                            if (!RoomOverride)
                            {
                                Room = imperiHomeApp.GetDeviceGroup(dvc);
                            }
                        }
                    }
                }
            }
        }
            
        public int DimDvRef { get; set; }
        public bool Dimmable { get; set; }
        /// <summary>
        /// On, off and dim control values; each stays UNKNOWN_CTRL until configured or loaded.
        /// </summary>
        public double CtrlOn { get; set; }
        public double CtrlOff { get; set; }
        public double CtrlDim { get; set; }
        /// <summary>
        /// Selects which channel labels apply to DvRefColorX, DvRefColorY and DvRefColorZ, as
        /// returned by the GetColorSystemName methods.
        /// </summary>
        public ColorSystem ColorSystem { get; set; }
        public int DvRefColorX { get; set; }
        public int DvRefColorY { get; set; }
        public int DvRefColorZ { get; set; }


        // Create RGBLight from id if not null, otherwise generate new id
        public RGBLight(int id = 0)
        {
            // An id of 0 means a new light: the shared counter is incremented first, so with
            // s_idMax at 4 the light gets id 5. Any other id is taken as is and does not move the
            // counter.
            if (id == 0)
            {
                ++s_idMax;
                Id = s_idMax;
            }
            else
            {
                Id = id;
            }
            Type = ISSDeviceType.DevRGBLight;
            // All three control values start as UNKNOWN_CTRL and the colour system as RGB,
            // matching the fallbacks used when loading.
            CtrlOn = UNKNOWN_CTRL;
            CtrlOff = UNKNOWN_CTRL;
            CtrlDim = UNKNOWN_CTRL;
            ColorSystem = ColorSystem.RGB;
        }

        // Remove a RGBLight from ini file
        public void DeleteFromIni()
        {
            ImperiHomeApp imperiHomeApp = ImperiHomeApp.GetInstance();
            // Each field is blanked by writing an empty value to its key; the keys mirror those
            // SaveToIni writes.
            imperiHomeApp.HS.SaveINISetting("RGB_LIGHTS", Id + "###" + "name", "", imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("RGB_LIGHTS", Id + "###" + "room", "", imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("RGB_LIGHTS", Id + "###" + "dvref", "", imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("RGB_LIGHTS", Id + "###" + "dvrefdim", "", imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("RGB_LIGHTS", Id + "###" + "dimmable", "", imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("RGB_LIGHTS", Id + "###" + "ctrlon", "", imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("RGB_LIGHTS", Id + "###" + "ctrloff", "", imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("RGB_LIGHTS", Id + "###" + "ctrldim", "", imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("RGB_LIGHTS", Id + "###" + "colorsystem", "", imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("RGB_LIGHTS", Id + "###" + "dvrefcolorx", "", imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("RGB_LIGHTS", Id + "###" + "dvrefcolory", "", imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("RGB_LIGHTS", Id + "###" + "dvrefcolorz", "", imperiHomeApp.IniFile);
        }

        // Save a RGBLight to ini file
        public void SaveToIni()
        {
            ImperiHomeApp imperiHomeApp = ImperiHomeApp.GetInstance();
            // Name and room are written only when overridden; otherwise they are derived again
            // from the device when loading.
            if (NameOverride)
            {
                imperiHomeApp.HS.SaveINISetting("RGB_LIGHTS", Id + "###" + "name", Name, imperiHomeApp.IniFile);
            }
            if (RoomOverride)
            {
                imperiHomeApp.HS.SaveINISetting("RGB_LIGHTS", Id + "###" + "room", Room, imperiHomeApp.IniFile);
            }
            imperiHomeApp.HS.SaveINISetting("RGB_LIGHTS", Id + "###" + "dvref", OnOffDvRef.ToString(), imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("RGB_LIGHTS", Id + "###" + "dimmable", Dimmable.ToString(), imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("RGB_LIGHTS", Id + "###" + "dvrefdim", DimDvRef.ToString(), imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("RGB_LIGHTS", Id + "###" + "ctrlon", CtrlOn.ToString(), imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("RGB_LIGHTS", Id + "###" + "ctrloff", CtrlOff.ToString(), imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("RGB_LIGHTS", Id + "###" + "ctrldim", CtrlDim.ToString(), imperiHomeApp.IniFile);
            // The enum name is stored, e.g. "HSV", so CreateRGBLightsFromIni can read it back with
            // Enum.Parse.
            imperiHomeApp.HS.SaveINISetting("RGB_LIGHTS", Id + "###" + "colorsystem", ColorSystem.ToString(), imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("RGB_LIGHTS", Id + "###" + "dvrefcolorx", DvRefColorX.ToString(), imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("RGB_LIGHTS", Id + "###" + "dvrefcolory", DvRefColorY.ToString(), imperiHomeApp.IniFile);
            imperiHomeApp.HS.SaveINISetting("RGB_LIGHTS", Id + "###" + "dvrefcolorz", DvRefColorZ.ToString(), imperiHomeApp.IniFile);
        }

        // Create all RGBlights known from the ini file
        public static List<RGBLight> CreateRGBLightsFromIni()
        {
            List<RGBLight> rgbLights = new List<RGBLight>();
            ImperiHomeApp imperiHomeApp = ImperiHomeApp.GetInstance();
            // The section text is split on null characters into entries that start with "<id>###";
            // empty pieces from the split are skipped by the length check below.
            string[] keys = imperiHomeApp.HS.GetINISection("RGB_LIGHTS", imperiHomeApp.IniFile).Split('\0');
            List<int> ids = new List<int>();
            foreach (string key in keys)
            {
                if (key.Length > 0)
                {
                    // The id is the text before the first "###", so "3###dvref" gives 3; each
                    // light has several keys, so ids are deduplicated while keeping first-seen
                    // order.
                    int id = Convert.ToInt32(key.Substring(0, key.IndexOf("###")));
                    if (!ids.Contains(id))
                    {
                        ids.Add(id);
                    }
                }
            }
            foreach (int id in ids)
            {
                // Passing the stored id keeps it and leaves the counter alone; the counter is
                // raised at the end of the loop instead.
                RGBLight rgbLight = new RGBLight(id);
                rgbLight.Name = imperiHomeApp.HS.GetINISetting("RGB_LIGHTS", id + "###" + "name", string.Empty, imperiHomeApp.IniFile);
                rgbLight.Room = imperiHomeApp.HS.GetINISetting("RGB_LIGHTS", id + "###" + "room", string.Empty, imperiHomeApp.IniFile);
                // A non-empty stored name or room marks an override; these flags must be set
                // before OnOffDvRef so its setter knows which values to take from the device.
                rgbLight.NameOverride = !string.IsNullOrEmpty(rgbLight.Name);
                rgbLight.RoomOverride = !string.IsNullOrEmpty(rgbLight.Room);
                // Assigning the reference here triggers the device lookup that fills any name or
                // room not loaded from the file.
                rgbLight.OnOffDvRef = Convert.ToInt32(imperiHomeApp.HS.GetINISetting("RGB_LIGHTS", id + "###" + "dvref", "0", imperiHomeApp.IniFile));
                // Convert.ToBoolean accepts the "True"/"False" text that SaveToIni produces with
                // bool.ToString.
                rgbLight.Dimmable = Convert.ToBoolean(imperiHomeApp.HS.GetINISetting("RGB_LIGHTS", id + "###" + "dimmable", "False", imperiHomeApp.IniFile));
                rgbLight.DimDvRef = Convert.ToInt32(imperiHomeApp.HS.GetINISetting("RGB_LIGHTS", id + "###" + "dvrefdim", "0", imperiHomeApp.IniFile));
                rgbLight.CtrlOn = Convert.ToDouble(imperiHomeApp.HS.GetINISetting("RGB_LIGHTS", id + "###" + "ctrlon", UNKNOWN_CTRL.ToString(), imperiHomeApp.IniFile));
                rgbLight.CtrlOff = Convert.ToDouble(imperiHomeApp.HS.GetINISetting("RGB_LIGHTS", id + "###" + "ctrloff", UNKNOWN_CTRL.ToString(), imperiHomeApp.IniFile));
                rgbLight.CtrlDim = Convert.ToDouble(imperiHomeApp.HS.GetINISetting("RGB_LIGHTS", id + "###" + "ctrldim", UNKNOWN_CTRL.ToString(), imperiHomeApp.IniFile));
                rgbLight.ColorSystem = (ColorSystem) Enum.Parse(typeof(ColorSystem), imperiHomeApp.HS.GetINISetting("RGB_LIGHTS", id + "###" + "colorsystem", "RGB", imperiHomeApp.IniFile));
                rgbLight.DvRefColorX = Convert.ToInt32(imperiHomeApp.HS.GetINISetting("RGB_LIGHTS", id + "###" + "dvrefcolorx", "0", imperiHomeApp.IniFile));
                rgbLight.DvRefColorY = Convert.ToInt32(imperiHomeApp.HS.GetINISetting("RGB_LIGHTS", id + "###" + "dvrefcolory", "0", imperiHomeApp.IniFile));
                rgbLight.DvRefColorZ = Convert.ToInt32(imperiHomeApp.HS.GetINISetting("RGB_LIGHTS", id + "###" + "dvrefcolorz", "0", imperiHomeApp.IniFile));
                rgbLights.Add(rgbLight);
                // After loading, the counter is at least the largest stored id, so later new
                // RGBLight() calls do not reuse an id.
                s_idMax = Math.Max(id, s_idMax);
            }
            return rgbLights;
        }

        /// <summary>
        /// Label for the first colour channel (DvRefColorX) under the given colour system;
        /// ColorPicker has a label only here, and an unlisted system gives an empty string.
        /// </summary>
        public static string GetColorSystemNameX(ColorSystem colorSystem)
        {
            switch (colorSystem)
            {
                case ColorSystem.RGB: return "Red";
                case ColorSystem.HSV: return "Hue";
                case ColorSystem.HSL: return "Hue";
                case ColorSystem.ColorPicker: return "Color Picker";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Label for the second channel (DvRefColorY); HSV and HSL share "Saturation" and
        /// ColorPicker gets an empty string.
        /// </summary>
        public static string GetColorSystemNameY(ColorSystem colorSystem)
        {
            switch (colorSystem)
            {
                case ColorSystem.RGB: return "Green";
                case ColorSystem.HSV: return "Saturation";
                case ColorSystem.HSL: return "Saturation";
                case ColorSystem.ColorPicker: return string.Empty;
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Label for the third channel (DvRefColorZ), the only one where HSV and HSL differ:
        /// "Value" versus "Lightness".
        /// </summary>
        public static string GetColorSystemNameZ(ColorSystem colorSystem)
        {
            switch (colorSystem)
            {
                case ColorSystem.RGB: return "Blue";
                case ColorSystem.HSV: return "Value";
                case ColorSystem.HSL: return "Lightness";
                case ColorSystem.ColorPicker: return string.Empty;
                default: return string.Empty;
            }
        }
    }
}
