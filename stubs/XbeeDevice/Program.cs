// Stand-in for the vehicle's XBee radio and board (not the real firmware).
// Usage: XbeeDevice <measures file> [<serial end, default: xbee>]
// Prints each command frame that arrives as "letter value"; from M until P it sends receive
// frames of 14 lidar measures taken in turn from the measures file ("angle distance" a line),
// one frame every 20 ms: slower than the ground station reads them, so that the serial link's
// buffers stay nearly empty and a command to stop gets through at once.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

class XbeeDevice
{
    const int MeasuresPerFrame = 14;

    static readonly List<(float angle, ushort distance)> measures = new List<(float, ushort)>();
    static int next;
    static volatile bool sending;

    static void Main(string[] args)
    {
        foreach (string line in File.ReadAllLines(args[0]))
        {
            string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 2)
                measures.Add((float.Parse(parts[0], CultureInfo.InvariantCulture), ushort.Parse(parts[1])));
        }
        string port = args.Length > 1 ? args[1] : "xbee";
        var input = new FileStream(port, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
        var output = new FileStream(port, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
        new Thread(() => SendFrames(output)) { IsBackground = true }.Start();

        while (true)
        {
            if (ReadByte(input) != 0x7E) continue;
            int length = ReadByte(input) << 8 | ReadByte(input);
            var data = new byte[length + 1];
            for (int i = 0; i < data.Length; i++) data[i] = (byte)ReadByte(input);
            if (data[0] != 0x10 || length != 17) continue;
            if (Checksum(data, 0, length) != data[length])
            {
                Console.WriteLine("bad checksum");
                continue;
            }
            char letter = (char)data[14];
            Console.WriteLine(letter + " " + (data[15] << 8 | data[16]));
            if (letter == 'M') sending = true;
            if (letter == 'P') sending = false;
        }
    }

    static int ReadByte(Stream input)
    {
        int b = input.ReadByte();
        if (b < 0) Environment.Exit(0);
        return b;
    }

    /// <summary>0xFF minus the low byte of the sum of the bytes after the length.</summary>
    static byte Checksum(byte[] bytes, int start, int end)
    {
        int sum = 0;
        for (int i = start; i < end; i++) sum += bytes[i];
        return (byte)(0xFF - (sum & 0xFF));
    }

    static void SendFrames(Stream output)
    {
        var frame = new byte[3 + 12 + MeasuresPerFrame * 6 + 1];
        frame[0] = 0x7E;
        frame[2] = (byte)(frame.Length - 4);
        frame[3] = 0x90;
        byte[] source = { 0x00, 0x13, 0xA2, 0x00, 0x41, 0xBB, 0xC1, 0xA9, 0xFF, 0xFE, 0x01 };
        source.CopyTo(frame, 4);
        while (true)
        {
            if (!sending)
            {
                Thread.Sleep(10);
                continue;
            }
            for (int m = 0; m < MeasuresPerFrame; m++)
            {
                var (angle, distance) = measures[next];
                next = (next + 1) % measures.Count;
                BitConverter.GetBytes(angle).CopyTo(frame, 15 + m * 6);
                BitConverter.GetBytes(distance).CopyTo(frame, 19 + m * 6);
            }
            frame[^1] = Checksum(frame, 3, frame.Length - 1);
            output.Write(frame, 0, frame.Length);
            Thread.Sleep(20);
        }
    }
}
