/*
 * Finds USB-to-UART serial ports through WMI. Among ports with Status OK, it keeps those whose
 * caption contains "(COM" and whose Plug and Play ID contains the given VID/PID string, and stores
 * each port name in USB_UART at index items.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Management;
namespace SOLNOMEX
{
    class USB_UART_Bridge
    {
        public void UART_Bridge(ref string [] USB_UART, ref bool status, ref int items)
        {

            try
            {
                System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_SerialPort WHERE Status='OK'");

                foreach (System.Management.ManagementObject queryObj in searcher.Get())
                {
                    if (queryObj["Caption"].ToString().Contains("(COM"))
                    {
                        string deviceId = queryObj.GetPropertyValue("PnPDeviceID").ToString();
                        string PortId = queryObj.GetPropertyValue("DeviceID").ToString();
                       if (deviceId.Contains(@"USB\VID_10C4&PID_EA60\"))
                        {
                            // The caller must size the array for every match and pass the starting
                            // index in items. An extra match throws IndexOutOfRangeException,
                            // which the ManagementException handler does not catch.
                            USB_UART[items] = PortId;
                            status = true;
                            items = items + 1;
                        }
                    }
                }
            }
            catch (ManagementException err)
            {
                MessageBox.Show(err.Message);
            }
        }

    }
}
