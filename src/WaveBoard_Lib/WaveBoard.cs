/*
 * Talks Modbus RTU to the laser's waveform board at slave address 1, over a serial port or over
 * TCP carrying the same RTU frames, and mirrors its registers in baseInfo and waves. Init_COM or
 * Init_IP must first set the shared stream. Each Read_ and Write_ method then builds a 0x03 or
 * 0x10 request over a contiguous run of Register objects and hands it to Exchange, which locks,
 * appends the CRC, sends, and checks the reply. A successful read or acknowledged write stores the
 * words back into those Register objects, each exchange sets connected, and Close ends the link
 * under the same lock.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;

namespace WaveBoard_Lib
{
    /// <summary>
    /// 激光器波形板：Modbus RTU（从站地址 1），经串口或 TCP（串口转以太网）
    /// </summary>
    public class WaveBoard
    {
        #region< 寄存器表 >
        /// <summary>
        /// 本机参数
        /// </summary>
        public class BaseInfo
        {
            /// <summary>
            /// The third argument scales raw values: in the tests a raw 123 in register 0 reads
            /// back as 1.23.
            /// </summary>
            public Register Version = new Register(0, 1, 0.01);
            public Register Work_Mode = new Register(1);
            public Register Work_State = new Register(2);
            public Register Wave_Number = new Register(3);
            /// <summary>
            /// Two words, high word first per the tests: raw 0x0001, 0x86A1 is 100001, which reads
            /// as 10000.1.
            /// </summary>
            public Register Trigger_Time = new Register(4, 2, 0.1);
            public Register Trigger_Count = new Register(6, 2);
            public Register Manual_Time = new Register(8);
            public Register Full_Power = new Register(9);
            public Register Power_Hold = new Register(10);
            public Register Ctrl_Mode = new Register(11);
            public Register Real_Power = new Register(12);
        }

        /// <summary>
        /// 一个波形，位于 0x100 + 0x40 * n
        /// </summary>
        public class WaveInfo
        {
            public Register Start_Power;
            public Register Freq;
            public Register Releasing_Time;
            public Register Pulses_Count;
            public Register Front_Pulses_Count;
            public Register Back_Pulses_Count;
            public Register Welding_Mode;
            public Register[] PointsTime = new Register[10];
            public Register[] PointsPower = new Register[10];

            /// <summary>
            /// Lays out one wave from its base address, e.g. n = 3 gives 0x1C0: Start_Power at +0,
            /// Releasing_Time over +2 and +3, Welding_Mode at +7, ten two-word PointsTime over
            /// +8..+27 and ten one-word PointsPower at +28..+37.
            /// </summary>
            public WaveInfo(int n)
            {
                int address = 0x100 + 0x40 * n;
                this.Start_Power = new Register(address);
                this.Freq = new Register(address + 1);
                this.Releasing_Time = new Register(address + 2, 2, 0.1);
                this.Pulses_Count = new Register(address + 4);
                this.Front_Pulses_Count = new Register(address + 5);
                this.Back_Pulses_Count = new Register(address + 6);
                this.Welding_Mode = new Register(address + 7);
                for (int i = 0; i < 10; i++)
                {
                    this.PointsTime[i] = new Register(address + 8 + 2 * i, 2, 0.1);
                    this.PointsPower[i] = new Register(address + 28 + i);
                }
            }

            /// <summary>
            /// 基本参数 +0..+7
            /// </summary>
            internal Register[] Base
            {
                // Listed in address order, which Read and Write rely on when they take the first
                // and last entries as the ends of the span; callers of Write pass their values in
                // this same order.
                get { return new Register[] { this.Start_Power, this.Freq, this.Releasing_Time, this.Pulses_Count, this.Front_Pulses_Count, this.Back_Pulses_Count, this.Welding_Mode }; }
            }
        }

        public BaseInfo baseInfo = new BaseInfo();
        /// <summary>
        /// Indexes 0-31, each wave built over its own 0x40-word address block.
        /// </summary>
        public WaveInfo[] waves = Enumerable.Range(0, 32).Select(n => new WaveInfo(n)).ToArray();
        /// <summary>
        /// 最近一次问答是否成功
        /// </summary>
        public bool connected = false;
        #endregion< 寄存器表 >

        #region< 连接 >
        public const int Port = 502;
        /// <summary>
        /// Milliseconds for serial and TCP reads and writes; Init_IP waits four times this for the
        /// connection.
        /// </summary>
        private const int Timeout = 500;
        /// <summary>
        /// Serialises Exchange and Close, so requests from different threads never interleave on
        /// the link.
        /// </summary>
        private readonly object locker = new object();
        private SerialPort serialPort = null;
        private TcpClient tcpClient = null;
        /// <summary>
        /// The one stream Exchange reads and writes, either the serial port's base stream or the
        /// TCP network stream, set by the last successful Init call.
        /// </summary>
        private Stream stream = null;

        /// <summary>
        /// 打开串口（115200，8N1）；成功返回 null，否则返回原因
        /// </summary>
        public string Init_COM(string portName)
        {
            try
            {
                this.serialPort = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One);
                this.serialPort.ReadTimeout = Timeout;
                this.serialPort.WriteTimeout = Timeout;
                this.serialPort.Open();
                // Exchange goes through BaseStream rather than SerialPort's own methods, so one
                // code path serves both links.
                this.stream = this.serialPort.BaseStream;
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 连接激光器的 IP（端口 502）；成功返回 null，否则返回原因
        /// </summary>
        public string Init_IP(string ip)
        {
            try
            {
                this.tcpClient = new TcpClient();
                // Wait returns false after 2000 ms with no connection; a refused connection
                // instead throws from Wait as an AggregateException.
                if (!this.tcpClient.ConnectAsync(ip, Port).Wait(4 * Timeout))
                {
                    this.tcpClient.Close();
                    return "Connecting to " + ip + " timed out.";
                }
                this.stream = this.tcpClient.GetStream();
                this.stream.ReadTimeout = Timeout;
                this.stream.WriteTimeout = Timeout;
                return null;
            }
            catch (Exception ex)
            {
                // GetBaseException unwraps the AggregateException from Wait, so the caller sees
                // the socket error's own message.
                return ex.GetBaseException().Message;
            }
        }

        /// <summary>
        /// 电脑和激光器能否通信：读版本号
        /// </summary>
        public bool Test_Connect()
        {
            // Reading one register proves both directions work, and as a side effect it updates
            // connected and baseInfo.Version.
            return this.Read_Version();
        }

        public void Close()
        {
            lock (this.locker)
            {
                if (this.serialPort != null)
                {
                    this.serialPort.Close();
                    //再连 IP 时不再走已关的串口
                    this.serialPort = null;
                }
                if (this.tcpClient != null)
                {
                    this.tcpClient.Close();
                }
                // Set under the lock, after any running exchange has finished, so that exchange
                // cannot overwrite it afterwards.
                this.connected = false;
            }
        }
        #endregion< 连接 >

        #region< Modbus RTU >
        /// <summary>
        /// CRC-16/Modbus（多项式 0xA001，初值 0xFFFF）；带 CRC 的整帧算得 0
        /// </summary>
        public static ushort CRC16(byte[] frame, int length)
        {
            // Example from the tests: 01 03 00 00 00 01 gives 0x0A84, which is sent as 84 0A.
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= frame[i];
                for (int j = 0; j < 8; j++)
                {
                    // Shifts right once per bit, low bit first, folding in 0xA001 whenever a 1
                    // falls out.
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// 帧尾加上 CRC，低字节在前
        /// </summary>
        public static byte[] Add_CRC(byte[] frame)
        {
            ushort crc = CRC16(frame, frame.Length);
            // The CRC goes low byte first, unlike the register data in the frame, which goes high
            // byte first.
            return frame.Concat(new byte[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
        }

        /// <summary>
        /// 一次问答（同一时刻只有一次）：发出请求，收回 length 字节的应答；失败返回 null
        /// </summary>
        private byte[] Exchange(byte[] request, int length)
        {
            lock (this.locker)
            {
                // Sized for the whole expected reply, CRC included; each caller derives the length
                // from its request.
                byte[] reply = new byte[length];
                try
                {
                    request = Add_CRC(request);
                    //丢掉上次超时后迟到的字节
                    if (this.serialPort != null)
                    {
                        this.serialPort.DiscardInBuffer();
                    }
                    else
                    {
                        // Available counts bytes already received on the socket, so reading
                        // exactly that many empties the socket without blocking.
                        while (this.tcpClient.Available > 0)
                        {
                            this.stream.ReadByte();
                        }
                    }
                    this.stream.Write(request, 0, request.Length);
                    // ReadExactly throws on timeout or on a closed stream, and the catch turns
                    // that into null.
                    this.stream.ReadExactly(reply, 0, 2);
                    //异常应答或功能码不符
                    if (reply[0] != request[0] || reply[1] != request[1])
                    {
                        // An exception reply sets the high bit of the function code, e.g. 0x83 for
                        // a read; its remaining bytes stay unread until the next exchange flushes
                        // them.
                        reply = null;
                    }
                    else
                    {
                        this.stream.ReadExactly(reply, 2, length - 2);
                        // The reply length must match exactly: a shorter reply times out in
                        // ReadExactly, and the bytes of a longer one are left for the next flush.
                        if (CRC16(reply, length) != 0)
                        {
                            reply = null;
                        }
                    }
                }
                catch
                {
                    reply = null;
                }
                this.connected = reply != null;
                return reply;
            }
        }

        /// <summary>
        /// 读一组地址连续的寄存器（0x03）
        /// </summary>
        private bool Read(params Register[] registers)
        {
            // Registers must come in ascending address order; any gap between them is read too and
            // ignored.
            int start = registers[0].address;
            // The count runs from the first address to the end of the last register: for wave 0
            // that is 0x100 + 37 + 1 - 0x100 = 38 words.
            int count = registers[registers.Length - 1].address + registers[registers.Length - 1].size - start;
            // The expected reply is 5 + 2 * count bytes (slave, function, byte count, data words,
            // two-byte CRC), so 38 words give 81 bytes.
            byte[] reply = this.Exchange(new byte[] { 1, 0x03, (byte)(start >> 8), (byte)start, (byte)(count >> 8), (byte)count }, 5 + 2 * count);
            if (reply == null)
            {
                return false;
            }
            ushort[] words = new ushort[count];
            for (int i = 0; i < count; i++)
            {
                // Data words start after the three header bytes and arrive high byte first.
                words[i] = (ushort)(reply[3 + 2 * i] << 8 | reply[4 + 2 * i]);
            }
            foreach (Register register in registers)
            {
                // Each register takes its words at its offset from start, and registers outside
                // this list keep their old data.
                register.Set_Words(words, register.address - start);
            }
            return true;
        }

        /// <summary>
        /// 写一组地址连续的寄存器（0x10）；板子确认后 data 即写入的值
        /// </summary>
        private bool Write(Register[] registers, params double[] values)
        {
            int start = registers[0].address;
            int count = registers[registers.Length - 1].address + registers[registers.Length - 1].size - start;
            ushort[] words = new ushort[count];
            for (int i = 0; i < registers.Length; i++)
            {
                // values[i] belongs to registers[i], so values needs at least one entry per
                // register; any gap between registers stays 0 and is written as 0.
                registers[i].Get_Words(values[i], words, registers[i].address - start);
            }
            byte[] request = new byte[7 + 2 * count];
            request[0] = 1;
            request[1] = 0x10;
            request[2] = (byte)(start >> 8);
            request[3] = (byte)start;
            request[4] = (byte)(count >> 8);
            request[5] = (byte)count;
            // Byte count of the data that follows, two bytes per word.
            request[6] = (byte)(2 * count);
            for (int i = 0; i < count; i++)
            {
                request[7 + 2 * i] = (byte)(words[i] >> 8);
                request[8 + 2 * i] = (byte)words[i];
            }
            // The board acknowledges a write with an eight-byte echo of slave, function, start and
            // count, plus the CRC.
            if (this.Exchange(request, 8) == null)
            {
                return false;
            }
            foreach (Register register in registers)
            {
                // Data is refreshed from the encoded words rather than from values, so it shows
                // what was actually sent.
                register.Set_Words(words, register.address - start);
            }
            return true;
        }
        #endregion< Modbus RTU >

        #region< 本机参数 >
        public bool Read_Version() { return this.Read(this.baseInfo.Version); }
        public bool Read_Work_Mode() { return this.Read(this.baseInfo.Work_Mode); }
        public bool Read_Work_State() { return this.Read(this.baseInfo.Work_State); }
        public bool Read_Wave_Number() { return this.Read(this.baseInfo.Wave_Number); }
        public bool Read_Trigger_Time() { return this.Read(this.baseInfo.Trigger_Time); }
        public bool Read_Trigger_Count() { return this.Read(this.baseInfo.Trigger_Count); }
        public bool Read_Manual_Time() { return this.Read(this.baseInfo.Manual_Time); }
        public bool Read_Full_Power() { return this.Read(this.baseInfo.Full_Power); }
        public bool Read_Power_Hold() { return this.Read(this.baseInfo.Power_Hold); }
        public bool Read_Ctrl_Mode() { return this.Read(this.baseInfo.Ctrl_Mode); }

        /// <summary>
        /// Each of these sends a one-word 0x10 request, and on success the matching baseInfo field
        /// already holds the new value without a read back.
        /// </summary>
        public bool Write_Wave_Number(int value) { return this.Write(new Register[] { this.baseInfo.Wave_Number }, value); }
        public bool Write_Full_Power(int value) { return this.Write(new Register[] { this.baseInfo.Full_Power }, value); }
        public bool Write_Power_Hold(int value) { return this.Write(new Register[] { this.baseInfo.Power_Hold }, value); }
        public bool Write_Manual_Time(int value) { return this.Write(new Register[] { this.baseInfo.Manual_Time }, value); }
        /// <summary>
        /// Writes 0 to both words of the two-word counter.
        /// </summary>
        public bool Write_Trigger_Count_Clear() { return this.Write(new Register[] { this.baseInfo.Trigger_Count }, 0); }
        public bool Write_Ctrl_Mode_Outer() { return this.Write(new Register[] { this.baseInfo.Ctrl_Mode }, 0); }
        public bool Write_Ctrl_Mode_Inner() { return this.Write(new Register[] { this.baseInfo.Ctrl_Mode }, 1); }
        /// <summary>
        /// 手动出光一次
        /// </summary>
        public bool Write_Work_Mode_ManualTest() { return this.Write(new Register[] { this.baseInfo.Work_Mode }, 3); }
        /// <summary>
        /// 板子保存参数
        /// </summary>
        public bool Write_Work_Mode_ParamSaving() { return this.Write(new Register[] { this.baseInfo.Work_Mode }, 4); }
        #endregion< 本机参数 >

        #region< 波形参数 >
        /// <summary>
        /// 读一个波形（+0..+37 一次读完）；波形号不在 0-31 时不读
        /// </summary>
        public bool Read_WaveInfo(int index)
        {
            if (index < 0 || index >= this.waves.Length)
            {
                return false;
            }
            WaveInfo wave = this.waves[index];
            // Base, PointsTime and PointsPower in that order cover +0..+37 without a break, so one
            // 38-word request fills the whole wave.
            return this.Read(wave.Base.Concat(wave.PointsTime).Concat(wave.PointsPower).ToArray());
        }

        /// <summary>
        /// 读全部 32 个波形
        /// </summary>
        public bool Read_WaveInfo()
        {
            bool ok = true;
            for (int i = 0; i < this.waves.Length; i++)
            {
                // &= keeps going after a failure, so every wave is tried; the result is true only
                // when all 32 reads succeed.
                ok &= this.Read_WaveInfo(i);
            }
            return ok;
        }

        /// <summary>
        /// index must be 0-31: it is not checked here as it is in Read_WaveInfo, and a bad value
        /// throws from the array access before any request is sent.
        /// </summary>
        public bool Write_Wave_Base(int index, int start_Power, int freq, double releasing_Time, bool welding_Mode, int pulses_Count, int front_Pulses_Count, int back_Pulses_Count)
        {
            // Values are reordered to Base's address order, so welding_Mode, fifth among the
            // parameters, is sent last at +7 as 1 or 0.
            return this.Write(this.waves[index].Base, start_Power, freq, releasing_Time, pulses_Count, front_Pulses_Count, back_Pulses_Count, welding_Mode ? 1 : 0);
        }

        public bool Write_Wave_PointsTime(int index, double[] pointsTime)
        {
            // pointsTime needs at least 10 entries, one per two-word point; any extra entries are
            // ignored.
            return this.Write(this.waves[index].PointsTime, pointsTime);
        }

        public bool Write_Wave_PointsPower(int index, int[] pointsPower)
        {
            // Powers are widened to double only because Write takes double values.
            return this.Write(this.waves[index].PointsPower, pointsPower.Select(p => (double)p).ToArray());
        }
        #endregion< 波形参数 >
    }
}
