/*
 * Lists the serial ports of this computer. Names come from SerialPort.GetPortNames; device name,
 * id and maker are added from the Plug and Play entries whose caption ends in "(COMn)" where the
 * management service answers, and stay empty elsewhere.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;

namespace CalroNia.Wpf.Tools
{
    public static class SerialPortHelper
    {
        public static List<SerialPortInfo> GetAvailablePorts()
        {
            var ports = SerialPort.GetPortNames().Distinct().Select(x => new SerialPortInfo { PortName = x }).ToList();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT Caption, DeviceID, Manufacturer FROM Win32_PnPEntity WHERE Caption LIKE '%(COM%'"))
                {
                    foreach (ManagementBaseObject device in searcher.Get())
                    {
                        var caption = device["Caption"]?.ToString() ?? "";
                        var open = caption.LastIndexOf("(COM", StringComparison.Ordinal);
                        var port = ports.FirstOrDefault(x => caption.Substring(open + 1).TrimEnd(')') == x.PortName);
                        if (port == null)
                            continue;
                        port.DeviceName = caption.Substring(0, open).Trim();
                        port.DeviceID = device["DeviceID"]?.ToString();
                        port.Manufacturer = device["Manufacturer"]?.ToString();
                    }
                }
            }
            catch (Exception)
            {
                // Without the management service only the port names are known.
            }
            return ports;
        }
    }
}
