/*
 * Runs WaveBoard against Board_Sim over loopback TCP on port 502, with a fresh Board_Sim started
 * in the constructor and stopped in Dispose around every test. Tests seed or inspect sim.registers
 * directly and connect one or two WaveBoard instances. A write by one board is then proved by a
 * read from the other, not by the writer's own cached data. The COM test bridges a pseudo-terminal
 * to the same TCP port with socat.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using WaveBoard_Lib;
using WaveBoard_Sim;
using Xunit;

namespace WaveBoard_Lib.Tests
{
    /// <summary>
    /// WaveBoard against the board's stand-in, started in-process on 127.0.0.1:502
    /// </summary>
    public class WaveBoardTests : IDisposable
    {
        private Board_Sim sim = new Board_Sim();

        public WaveBoardTests()
        {
            this.sim.Start(WaveBoard.Port);
        }

        public void Dispose()
        {
            this.sim.Stop();
        }

        /// <summary>
        /// Fails the test at once if Init_IP returns a reason.
        /// </summary>
        private static WaveBoard Connect()
        {
            WaveBoard board = new WaveBoard();
            Assert.Null(board.Init_IP("127.0.0.1"));
            return board;
        }

        [Fact]
        public void Connect_Over_IP()
        {
            WaveBoard board = Connect();
            Assert.True(board.Test_Connect());
            Assert.True(board.connected);
            // Board_Sim holds a raw 123 in register 0, which Version scales by 0.01.
            Assert.Equal(1.23, board.baseInfo.Version.data);
        }

        [Fact]
        public void Connect_Over_COM()
        {
            // A unique link name per run keeps separate runs from sharing a pty.
            string link = Path.Combine(Path.GetTempPath(), "ttyWB0_" + Guid.NewGuid().ToString("N"));
            using (Process socat = Process.Start("socat", "pty,raw,echo=0,link=" + link + " tcp:127.0.0.1:" + WaveBoard.Port))
            {
                try
                {
                    // Waits up to 50 x 100 ms = 5 s for socat to create the link before opening
                    // it.
                    for (int i = 0; i < 50 && !File.Exists(link); i++)
                    {
                        Thread.Sleep(100);
                    }
                    WaveBoard board = new WaveBoard();
                    Assert.Null(board.Init_COM(link));
                    Assert.True(board.Test_Connect());
                    Assert.Equal(1.23, board.baseInfo.Version.data);
                    // Close drops the serial port, so the next exchange on this object takes the
                    // TCP branch.
                    board.Close();
                    //the same board then connects over IP
                    Assert.Null(board.Init_IP("127.0.0.1"));
                    Assert.True(board.Test_Connect());
                }
                finally
                {
                    socat.Kill();
                }
            }
        }

        [Fact]
        public void Init_Fails_With_A_Reason()
        {
            //nothing listens on 127.0.0.2
            Assert.NotNull(new WaveBoard().Init_IP("127.0.0.2"));
            // A path that is not a serial device makes Open throw, and Init_COM returns that
            // message.
            Assert.NotNull(new WaveBoard().Init_COM(Path.Combine(Path.GetTempPath(), "no_such_port")));
        }

        [Fact]
        public void Poll_Reads_The_Homepage_State()
        {
            //Work_Mode .. Ctrl_Mode; Trigger_Time 0x000186A1 x0.1
            new ushort[] { 2, 7, 3, 0x0001, 0x86A1, 0x0001, 0x0002, 150, 500, 1, 1 }.CopyTo(this.sim.registers, 1);
            WaveBoard board = Connect();
            Assert.True(board.Read_Work_Mode() && board.Read_Work_State() && board.Read_Wave_Number() && board.Read_Trigger_Time() && board.Read_Trigger_Count()
                && board.Read_Manual_Time() && board.Read_Full_Power() && board.Read_Power_Hold() && board.Read_Ctrl_Mode() && board.Read_WaveInfo());
            WaveBoard.BaseInfo info = board.baseInfo;
            // Trigger_Count reads 0x0001, 0x0002 high word first as 0x00010002 = 65538.
            Assert.Equal(new object[] { 2, 7, 3, 10000.1, 65538, 150, 500, 1, 1 }, new object[] { info.Work_Mode.data, info.Work_State.data, info.Wave_Number.data,
                info.Trigger_Time.data, info.Trigger_Count.data, info.Manual_Time.data, info.Full_Power.data, info.Power_Hold.data, info.Ctrl_Mode.data });
            //Read_WaveInfo() reads all 32 waves
            Assert.Equal(20, board.waves[0].Start_Power.data);
            // Wave 31's last register, 0x100 + 0x40 * 31 + 37 = 0x8E5, lies inside Board_Sim's
            // 0x900 registers, so the 38-word read of the last wave is answered.
            Assert.Equal(0, board.waves[31].PointsPower[9].data);
        }

        [Fact]
        public void Homepage_Writes_Are_Read_Back_By_Another_Board()
        {
            // Seeds the low word of the two-word Trigger_Count, so clearing it must zero that
            // word.
            this.sim.registers[7] = 42;
            WaveBoard ui = Connect();
            WaveBoard other = Connect();

            Assert.True(ui.Write_Wave_Number(5));
            Assert.True(ui.Write_Full_Power(300));
            Assert.True(ui.Write_Power_Hold(1));
            Assert.True(ui.Write_Ctrl_Mode_Inner());
            Assert.True(ui.Write_Manual_Time(250));
            Assert.True(ui.Write_Trigger_Count_Clear());
            Assert.True(ui.Write_Work_Mode_ManualTest());
            // Checked before ParamSaving overwrites the same register with 4.
            Assert.Equal(3, this.sim.registers[1]);
            Assert.True(ui.Write_Work_Mode_ParamSaving());
            // ui's own copy comes from the acknowledged write, without any read.
            Assert.Equal(4, ui.baseInfo.Work_Mode.data);

            Assert.True(other.Read_Wave_Number() && other.Read_Full_Power() && other.Read_Power_Hold() && other.Read_Ctrl_Mode()
                && other.Read_Manual_Time() && other.Read_Trigger_Count() && other.Read_Work_Mode());
            Assert.Equal(5, other.baseInfo.Wave_Number.data);
            Assert.Equal(300, other.baseInfo.Full_Power.data);
            Assert.Equal(1, other.baseInfo.Power_Hold.data);
            Assert.Equal(1, other.baseInfo.Ctrl_Mode.data);
            Assert.Equal(250, other.baseInfo.Manual_Time.data);
            Assert.Equal(0, other.baseInfo.Trigger_Count.data);
            Assert.Equal(4, other.baseInfo.Work_Mode.data);

            Assert.True(ui.Write_Ctrl_Mode_Outer());
            Assert.True(other.Read_Ctrl_Mode());
            Assert.Equal(0, other.baseInfo.Ctrl_Mode.data);
        }

        [Fact]
        public void Wave_Written_Is_Read_Back_By_Another_Board()
        {
            WaveBoard ui = Connect();
            WaveBoard other = Connect();
            // 6553.7 scales to 65537 = 0x00010001, which needs both words, so the high word is
            // exercised too.
            double[] times = { 1.5, 6553.7, 0, 0, 0, 0, 0, 0, 0, 0 };
            int[] powers = { 90, 40, 0, 0, 0, 0, 0, 0, 0, 0 };
            // Releasing_Time 6553.8 likewise becomes 65538 spread over two words; welding true is
            // sent as 1.
            Assert.True(ui.Write_Wave_Base(3, 30, 20, 6553.8, true, 100, 10, 20));
            Assert.True(ui.Write_Wave_PointsTime(3, times));
            Assert.True(ui.Write_Wave_PointsPower(3, powers));
            //the board holds time x0.1, high word first
            Assert.Equal(15, this.sim.registers[0x100 + 0x40 * 3 + 9]);

            // An out-of-range index is refused before any request is sent.
            Assert.False(other.Read_WaveInfo(-1));
            Assert.True(other.Read_WaveInfo(3));
            WaveBoard.WaveInfo wave = other.waves[3];
            Assert.Equal(new object[] { 30, 20, 6553.8, 100, 10, 20, 1 }, new object[] { wave.Start_Power.data, wave.Freq.data, wave.Releasing_Time.data,
                wave.Pulses_Count.data, wave.Front_Pulses_Count.data, wave.Back_Pulses_Count.data, wave.Welding_Mode.data });
            for (int i = 0; i < 10; i++)
            {
                Assert.Equal(times[i], wave.PointsTime[i].data);
                Assert.Equal(powers[i], wave.PointsPower[i].data);
            }
            // other never read wave 4, so its data is still null.
            Assert.Null(other.waves[4].Start_Power.data);
        }

        [Fact]
        public void Connected_Turns_False_When_The_Board_Stops_Answering()
        {
            WaveBoard board = Connect();
            Assert.True(board.Test_Connect());
            // Stop also closes the open connections, so the next exchange fails.
            this.sim.Stop();
            Assert.False(board.Read_Version());
            Assert.False(board.connected);
        }

        [Fact]
        public void Frames_Carry_The_Modbus_CRC()
        {
            // 01 03 00 00 00 01 reads one register at address 0 from slave 1, and its CRC 0x0A84
            // is appended low byte first.
            Assert.Equal(new byte[] { 1, 3, 0, 0, 0, 1, 0x84, 0x0A }, WaveBoard.Add_CRC(new byte[] { 1, 3, 0, 0, 0, 1 }));
        }
    }
}
