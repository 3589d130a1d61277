// Stand-in for the laser's waveform board (not the device): the register table and its Modbus RTU listener.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using WaveBoard_Lib;

namespace WaveBoard_Sim
{
    /// <summary>
    /// 波形板替身：寄存器表，经 TCP 应答 0x03 / 0x10，每个客户端一个线程
    /// </summary>
    public class Board_Sim
    {
        /// <summary>
        /// 寄存器表：本机参数 0-12，波形 n 位于 0x100 + 0x40 * n
        /// </summary>
        public ushort[] registers = new ushort[0x100 + 0x40 * 32];
        private TcpListener listener;
        private List<TcpClient> clients = new List<TcpClient>();

        public Board_Sim()
        {
            this.registers[0] = 123;     //Version 1.23
            this.registers[9] = 500;     //Full_Power 500 W
            //波形 0：起始功率 20 %，10 Hz，释放 50.0 ms，两个点
            this.registers[0x100] = 20;
            this.registers[0x101] = 10;
            this.registers[0x103] = 500;
            this.registers[0x109] = 100;
            this.registers[0x10B] = 300;
            this.registers[0x11C] = 80;
            this.registers[0x11D] = 50;
        }

        public void Start(int port)
        {
            this.listener = new TcpListener(IPAddress.Loopback, port);
            this.listener.Start();
            new Thread(this.Accept) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 停止应答：关掉监听和所有客户端
        /// </summary>
        public void Stop()
        {
            this.listener.Stop();
            lock (this.clients)
            {
                foreach (TcpClient client in this.clients)
                {
                    client.Close();
                }
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = this.listener.AcceptTcpClient();
                    lock (this.clients)
                    {
                        this.clients.Add(client);
                    }
                    new Thread(() => this.Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                //已停止
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                byte[] frame = new byte[256];
                int length;
                while ((length = stream.Read(frame, 0, frame.Length)) > 0)
                {
                    //RTU 以静默分帧：稍等，收齐这一帧
                    Thread.Sleep(5);
                    while (client.Available > 0)
                    {
                        length += stream.Read(frame, length, frame.Length - length);
                    }
                    //CRC 错误：不应答
                    if (length >= 4 && WaveBoard.CRC16(frame, length) == 0)
                    {
                        byte[] reply = this.Answer(frame);
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (Exception)
            {
                //客户端已断开
            }
            client.Close();
        }

        private byte[] Answer(byte[] frame)
        {
            int address = frame[2] << 8 | frame[3];
            int count = frame[4] << 8 | frame[5];
            byte[] reply;
            if (frame[1] != 0x03 && frame[1] != 0x10)
            {
                reply = new byte[] { frame[0], (byte)(frame[1] | 0x80), 0x01 };
            }
            else if (address + count > this.registers.Length)
            {
                reply = new byte[] { frame[0], (byte)(frame[1] | 0x80), 0x02 };
            }
            else if (frame[1] == 0x03)
            {
                reply = new byte[3 + 2 * count];
                reply[0] = frame[0];
                reply[1] = 0x03;
                reply[2] = (byte)(2 * count);
                lock (this.registers)
                {
                    for (int i = 0; i < count; i++)
                    {
                        reply[3 + 2 * i] = (byte)(this.registers[address + i] >> 8);
                        reply[4 + 2 * i] = (byte)this.registers[address + i];
                    }
                }
            }
            else
            {
                ushort[] values = new ushort[count];
                for (int i = 0; i < count; i++)
                {
                    values[i] = (ushort)(frame[7 + 2 * i] << 8 | frame[8 + 2 * i]);
                }
                lock (this.registers)
                {
                    values.CopyTo(this.registers, address);
                }
                Console.WriteLine("write 0x" + address.ToString("X4") + ": " + string.Join(" ", values));
                reply = frame.Take(6).ToArray();
            }
            return WaveBoard.Add_CRC(reply);
        }
    }
}
