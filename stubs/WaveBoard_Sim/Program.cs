// WaveBoard_Sim: a plain stand-in for the laser's waveform board, which can't be had here.
// It is not the board: it holds the register table and answers Modbus RTU over TCP on 127.0.0.1.
// Usage: dotnet run --project stubs/WaveBoard_Sim [port]   (502 by default)
// For the COM path: socat pty,raw,echo=0,link=ttyWB0 tcp:127.0.0.1:502
using System;
using System.Threading;
using WaveBoard_Lib;

namespace WaveBoard_Sim
{
    class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : WaveBoard.Port;
            Board_Sim board = new Board_Sim();
            board.Start(port);
            Console.WriteLine("WaveBoard_Sim (stand-in for the laser's waveform board) on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
