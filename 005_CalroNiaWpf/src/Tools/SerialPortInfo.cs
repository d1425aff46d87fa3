/*
 * Holds one serial port's name and device details plus a display text; only this assembly can
 * create instances or set the properties.
 */
using CalroNia.Wpf.Extensions;
using System.Management;

namespace CalroNia.Wpf.Tools
{
    public class SerialPortInfo
    {
        internal SerialPortInfo()
        {
        }

        public string PortName { get; internal set; }
        public string DeviceName { get; internal set; }
        /// <summary>
        /// Falls back to the bare port name when the device name is blank; otherwise "USB Serial"
        /// on COM3 gives "USB Serial (COM3)".
        /// </summary>
        public string Description
        {
            get
            {
                if (string.IsNullOrWhiteSpace(DeviceName))
                    return PortName;
                else
                    return $"{DeviceName} ({PortName})";
            }
        }
        public string DeviceID { get; internal set; }
        public string Manufacturer { get; internal set; }

        public override string ToString()
        {
            return Description;
        }
    }

}
