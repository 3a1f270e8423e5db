/*
 * Declares three enumerations and no behaviour: an assembly-internal set of device kinds, a public
 * set of colour models, and a public, explicitly numbered list of device types. Each device type
 * carries a readable label in a Description attribute.
 */
namespace HSPI_ImperiHome
{
    /// <summary>
    /// Members take implicit values 0 to 3 in declaration order, so inserting or reordering members
    /// changes the number behind any stored or cast value.
    /// </summary>
    internal enum AutoGenDeviceType
    {
        OnOffDevice,
        Dimmer,
        DoorLock,
        Thermostat
    }

    /// <summary>
    /// Values are also implicit, from RGB as 0 to ColorPicker as 3, so the same ordering rule
    /// applies.
    /// </summary>
    public enum ColorSystem
    {
        RGB,
        HSV,
        HSL,
        ColorPicker
    }

    /// <summary>
    /// Every member has an explicit number from 0 to 25, so reordering members keeps their
    /// integers. The labels can be read at run time by reflecting on
    /// System.ComponentModel.DescriptionAttribute.
    /// </summary>
    public enum ISSDeviceType
    {
        [System.ComponentModel.Description("MJPEG IP Camera")]
        DevCamera = 0,
        [System.ComponentModel.Description("CO2 sensor")]
        DevCO2 = 1,
        [System.ComponentModel.Description("CO2 Alert sensor")]
        DevCO2Alert = 2,
        [System.ComponentModel.Description("Dimmable light")]
        DevDimmer = 3,
        [System.ComponentModel.Description("Door / Window sensor")]
        DevDoor = 4,
        [System.ComponentModel.Description("Electricity consumption sensor")]
        DevElectricity = 5,
        [System.ComponentModel.Description("Flood sensor")]
        DevFlood = 6,
        [System.ComponentModel.Description("Generic sensor (any value)")]
        DevGenericSensor = 7,
        [System.ComponentModel.Description("Hygrometry sensor")]
        DevHygrometry = 8,
        [System.ComponentModel.Description("Door lock")]
        DevLock = 9,
        [System.ComponentModel.Description("Luminance sensor")]
        DevLuminosity = 10,
        [System.ComponentModel.Description("Motion sensor")]
        DevMotion = 11,
        [System.ComponentModel.Description("Multiple choice actuator")]
        DevMultiSwitch = 12,
        [System.ComponentModel.Description("Noise sensor")]
        DevNoise = 13,
        [System.ComponentModel.Description("Pressure sensor")]
        DevPressure = 14,
        [System.ComponentModel.Description("Rain sensor")]
        DevRain = 15,
        [System.ComponentModel.Description("RGB(W) Light (dimmable)")]
        DevRGBLight = 16,
        [System.ComponentModel.Description("Scene (launchable)")]
        DevScene = 17,
        [System.ComponentModel.Description("Shutter actuator")]
        DevShutter = 18,
        [System.ComponentModel.Description("Smoke sensor")]
        DevSmoke = 19,
        [System.ComponentModel.Description("Standard on/off switch")]
        DevSwitch = 20,
        [System.ComponentModel.Description("Temperature sensor")]
        DevTemperature = 21,
        [System.ComponentModel.Description("Temperature and Hygrometry combined sensor")]
        DevTempHygro = 22,
        [System.ComponentModel.Description("Thermostat")]
        DevThermostat = 23,
        [System.ComponentModel.Description("UV sensor")]
        DevUV = 24,
        /// <summary>
        /// The trailing comma after the last member is legal C# and adds no member.
        /// </summary>
        [System.ComponentModel.Description("Wind sensor")]
        DevWind = 25,
    }

}
