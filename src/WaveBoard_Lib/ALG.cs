/*
 * Lists the serial port names present on this machine, sorted by name, for the user to pick from.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace WaveBoard_Lib
{
    public static class ALG
    {
        /// <summary>
        /// 获取本机可用的串口名（排序）
        /// </summary>
        public static List<string> Get_Available_PortNames()
        {
            return SerialPort.GetPortNames().OrderBy(name => name).ToList();
        }
    }
}
