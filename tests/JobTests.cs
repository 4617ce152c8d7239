/*
 * Integration tests that drive Main and the radio classes through a real pseudo-terminal pair,
 * standing at the vehicle's end of the link. The constructor builds a fresh socat pair and a
 * started Main for each test, and Dispose tears them down. Tests call Main's button methods, read
 * the 21-byte command frames these send with Received, and write 100-byte receive frames of 14
 * lidar measures with RxFrame and SendFrame. Engine frames are run by hand through reflection.
 * Results are checked in the car and servo transforms, the particle and line components, and the
 * saved pointCloud file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

// The scripts keep static state (the port, the mapping state, the file): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets a new socat pair in the tests' folder: the scripts open "COM5" as written, and
/// the test stands at the vehicle's end, "xbee". Main is joined as the engine joins it.
/// </summary>
public class JobTests : IDisposable
{
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    /// <summary>
    /// The 17 bytes every command frame is expected to start with, before its letter, two value
    /// bytes and checksum.
    /// </summary>
    static readonly byte[] TxHeader = { 0x7e, 0x0, 0x11, 0x10, 0x01, 0x00, 0x13, 0xa2, 0x00, 0x41, 0xbb, 0xc1, 0xa9, 0xff, 0xfe, 0x00, 0x00 };

    readonly Process socat;
    readonly SerialPort vehicle;
    readonly GameObject car = new GameObject(), servo = new GameObject();
    readonly Main main;

    public JobTests()
    {
        // socat is killed at the end of each test and leaves its links behind.
        foreach (string file in Directory.GetFiles(".", "pointCloud_*.txt").Append("COM5").Append("xbee")) File.Delete(file);
        // Polling until both links exist keeps the port from being opened before socat has made
        // them.
        socat = Process.Start("socat", "pty,raw,echo=0,link=COM5 pty,raw,echo=0,link=xbee");
        while (!File.Exists("COM5") || !File.Exists("xbee")) Thread.Sleep(10);
        // The 5 s read timeout makes a missing frame fail the test with a timeout instead of
        // hanging it.
        vehicle = new SerialPort("xbee", 115200) { ReadTimeout = 5000 };
        vehicle.Open();

        main = new GameObject().AddComponent<Main>();
        main.car = car;
        main.servo = servo;
        main.pointsSystem = new GameObject().AddComponent<ParticleSystem>();
        main.carLine = new GameObject().AddComponent<LineRenderer>();
        main.maxNumberPoints = 90000;
        Call(main, "Start");
    }

    public void Dispose()
    {
        // Mapping is turned off and the port disposed before the receive thread is joined. The ?.
        // covers tests in which serialThread was never set.
        Mapping.off();
        XbeeCommunication.dispose();
        MappingThread()?.Join();
        vehicle.Dispose();
        socat.Kill();
        socat.WaitForExit();
    }

    /// <summary>
    /// serialThread is private to Main, so it is read by reflection.
    /// </summary>
    Thread MappingThread() => (Thread)typeof(Main).GetField("serialThread", Any).GetValue(main);

    static void Call(object component, string method) => component.GetType().GetMethod(method, Any).Invoke(component, null);

    /// <summary>Reads one command frame at the vehicle's end, checks its header and checksum, and returns "letter value".</summary>
    string Received()
    {
        var frame = new byte[21];
        // Read can return fewer bytes than asked, so the loop keeps reading until all 21 are in.
        for (int n = 0; n < frame.Length; n += vehicle.Read(frame, n, frame.Length - n)) { }
        Assert.Equal(TxHeader, frame.Take(17));
        // The checksum covers bytes 3 through 19, the 17 between the length field and the checksum
        // itself.
        Assert.Equal(Checksum(frame.Skip(3).Take(17)), frame[20]);
        return (char)frame[17] + " " + (frame[18] << 8 | frame[19]);
    }

    /// <summary>0xFF minus the low byte of the sum of the bytes after the length.</summary>
    static int Checksum(System.Collections.Generic.IEnumerable<byte> bytes) => 0xFF - (bytes.Sum(b => b) & 0xFF);

    void AssertReceived(params string[] commands)
    {
        // Commands are compared in order, one frame each, so an extra or missing frame shows up as
        // a mismatch.
        foreach (string command in commands) Assert.Equal(command, Received());
    }

    /// <summary>A receive frame of 14 measures, the given ones taken in turn.</summary>
    internal static byte[] RxFrame(params (float angle, ushort distance)[] measures)
    {
        // The 100 bytes are laid out as follows: the start byte and two length bytes; header bytes
        // 3 to 14; 14 measures of 6 bytes (84) from index 15; and the checksum at 99.
        var frame = new byte[100];
        frame[0] = 0x7E;
        // 0x60 is 96, the count of bytes between the length field and the checksum. Bytes 4 to 14
        // stay zero.
        frame[2] = 0x60;
        frame[3] = 0x90;
        for (int m = 0; m < 14; m++)
        {
            // Each measure is a 4-byte float angle followed by a 2-byte distance. With two
            // measures given they alternate, filling slots 0, 2, 4… and 1, 3, 5….
            BitConverter.GetBytes(measures[m % measures.Length].angle).CopyTo(frame, 15 + m * 6);
            BitConverter.GetBytes(measures[m % measures.Length].distance).CopyTo(frame, 19 + m * 6);
        }
        frame[99] = (byte)Checksum(frame.Skip(3).Take(96));
        return frame;
    }

    /// <summary>13 good measures, the first straight up, and one with its angle out of range.</summary>
    void SendFrame(ushort distance = 1000) =>
        vehicle.Write(RxFrame(Enumerable.Range(0, 14).Select(i => (i == 0 ? 90f : i == 2 ? 250f : 10f * i, distance)).ToArray()), 0, 100);

    /// <summary>Runs frames of Main until the particle view shows count points.</summary>
    void WaitForPoints(int count)
    {
        // Up to 500 frames, 10 ms apart, give the receive thread about five seconds. The count
        // must then match exactly, so too many points also fail.
        for (int i = 0; i < 500 && main.pointsSystem.particleCount != count; i++)
        {
            Call(main, "Update");
            Thread.Sleep(10);
        }
        Assert.Equal(count, main.pointsSystem.particleCount);
    }

    static string[] PointCloudLines() => File.ReadAllLines(Directory.GetFiles(".", "pointCloud_*.txt").Single());

    static void AssertNear(Vector3 expected, Vector3 actual)
    {
        Assert.Equal(expected.x, actual.x, 3);
        Assert.Equal(expected.y, actual.y, 3);
        Assert.Equal(expected.z, actual.z, 3);
    }

    [Fact]
    public void DrivesForwardAndBackward()
    {
        main.movingForward("5");
        main.movingBackward("2");
        AssertReceived("F 5", "B 2");
        // Five steps forward and two back, at 10 units a step, leave the car at z 30, and the
        // servo is expected there too.
        AssertNear(new Vector3(0, 0, 30), car.transform.position);
        AssertNear(new Vector3(0, 0, 30), servo.transform.position);
        Assert.Equal(4, main.carLine.positionCount);
        // The third path vertex is z 50, where the forward move ended before the backward one.
        AssertNear(new Vector3(0, 0, 50), main.carLine.GetPosition(2));

        // An empty, non-numeric or negative amount must send nothing and not move the car. The
        // next frame expected is F 1, which takes the car from z 30 to 40.
        main.movingForward("");
        main.movingForward("abc");
        main.movingBackward("-3");
        main.movingForward("1");
        AssertReceived("F 1");
        AssertNear(new Vector3(0, 0, 40), car.transform.position);
        Assert.Equal(5, main.carLine.positionCount);
    }

    [Fact]
    public void TurnsLeftAndRight()
    {
        main.rotateRight("90");
        main.rotateLeft("30");
        AssertReceived("R 90", "L 30");
        // Right 90 then left 30 leaves a yaw of 60. The servo's 150 is only checked after
        // LateUpdate has run.
        Assert.Equal(60, car.transform.rotation.eulerAngles.y, 3);
        Assert.Equal(4, main.carLine.positionCount);
        Call(main, "LateUpdate");
        Assert.Equal(150, servo.transform.rotation.eulerAngles.y, 3);

        main.movingForward("1");
        // At yaw 60 the forward vector is (sin 60°, 0, cos 60°), so one step of 10 lands at about
        // (8.66, 0, 5).
        AssertNear(new Vector3(10 * MathF.Sin(MathF.PI / 3), 0, 10 * MathF.Cos(MathF.PI / 3)), car.transform.position);
    }

    [Fact]
    public void MapsUntilTheSweepEnds()
    {
        // The sweep's last degree: its next 500 saved points end mapping.
        typeof(Main).GetField("servoAngle", Any).SetValue(main, (ushort)179);
        // Each frame gives 13 good points. After 38 frames (494 points) the count is still below
        // 500, and the 39th frame (507) passes it. The test then expects S 180, P 0 and S 0 next.
        main.startMapping();
        AssertReceived("M 0", "S 0");
        for (int i = 0; i < 39; i++) SendFrame();

        AssertReceived("S 180", "P 0", "S 0");
        Assert.True(MappingThread().Join(2000));
        Assert.Equal("off", Mapping.getState());
        string[] lines = PointCloudLines();
        Assert.Equal("#/Date/calculated-X/calculated-Y/calculated-Z", lines[0]);
        // All 507 points follow the header, so the frame that passes 500 is saved whole.
        Assert.Equal(39 * 13, lines.Length - 1);
        Assert.Equal(5, lines[507].Split('/').Length);
        Assert.StartsWith("507/", lines[507]);
        WaitForPoints(507);
        // ParticleSystem.Pause throws off the thread that created the component, so this pause
        // came from a frame of Main run on the test thread.
        Assert.True(main.pointsSystem.isPaused);
        Call(main, "LateUpdate");
        Assert.Equal(90, servo.transform.rotation.eulerAngles.y, 3);
    }

    [Fact]
    public void PausesAndGoesOn()
    {
        main.startMapping();
        AssertReceived("M 0", "S 0");
        SendFrame();
        WaitForPoints(13);

        main.stopMapping();
        AssertReceived("P 0");
        Assert.Equal("stopped", Mapping.getState());
        // Once its read times out, the receive thread spins while mapping is stopped: running, not waiting.
        int running = 0;
        // The thread must be seen outside WaitSleepJoin on 20 polls in a row, 5 ms apart, within
        // at most 1000 polls; any wait resets the count.
        for (int i = 0; i < 1000 && running < 20; i++, Thread.Sleep(5))
            running = MappingThread().ThreadState.HasFlag(System.Threading.ThreadState.WaitSleepJoin) ? 0 : running + 1;
        Assert.Equal(20, running);
        // A frame sent while stopped must not reach the view: after 300 ms and a frame of Main,
        // the count is still 13.
        SendFrame();
        Thread.Sleep(300);
        Call(main, "Update");
        Assert.Equal(13, main.pointsSystem.particleCount);

        main.startMapping();
        AssertReceived("M 0");
        // No new frame is sent here: the 13 extra points are the ones sent while stopped, read
        // once mapping goes on. Going on sends M 0 without a new S 0.
        WaitForPoints(26);
        main.finishMapping();
        AssertReceived("P 0", "P 0", "S 0");
        Assert.Equal(1 + 26, PointCloudLines().Length);
    }

    [Fact]
    public void FinishesMapping()
    {
        main.startMapping();
        AssertReceived("M 0", "S 0");
        SendFrame();
        SendFrame();
        WaitForPoints(26);

        main.finishMapping();
        AssertReceived("P 0", "P 0", "S 0");
        Assert.Equal("off", Mapping.getState());
        // Reading shares the file, which only works once the writer has let it go.
        Assert.Equal(1 + 26, PointCloudLines().Length);
    }

    [Fact]
    public void DeletesPoints()
    {
        main.startMapping();
        AssertReceived("M 0", "S 0");
        SendFrame(2000);
        WaitForPoints(13);

        main.deletePoints();
        // The frame after delete must show only its own points. Its first point is at 90° and 1000
        // long, so y is 1000 + 200 = 1200, as in RuleTests; a leftover point from the 2000-long
        // frame would be at 2200.
        WaitForPoints(0);
        SendFrame(1000);
        WaitForPoints(13);
        var shown = new ParticleSystem.Particle[13];
        main.pointsSystem.GetParticles(shown);
        Assert.Equal(1200, shown[0].position.y, 3);
    }

    [Fact]
    public void FinishesTheApp()
    {
        bool quitting = false;
        Action quit = () => quitting = true;
        Application.quitting += quit;
        main.startMapping();
        AssertReceived("M 0", "S 0");
        SendFrame();
        WaitForPoints(13);

        main.finishApp();
        // Application.quitting is static, so the handler is removed right after finishApp to keep
        // it from reaching later tests.
        Application.quitting -= quit;
        AssertReceived("P 0", "P 0", "S 0");
        Assert.False(XbeeCommunication.isOpen());
        Assert.True(quitting);
        Assert.Equal(1 + 13, PointCloudLines().Length);
        Assert.True(MappingThread().Join(2000));
    }

    [Fact]
    public void OrbitsPansAndZoomsTheCamera()
    {
        var pivot = new GameObject();
        var view = new GameObject();
        view.transform.parent = pivot.transform;
        pivot.transform.position = new Vector3(0, 5, 0);
        var camera = view.AddComponent<MovCamara>();
        Call(camera, "Start");
        void Frames(int count, Action input = null)
        {
            // Input is set once and ResetFrame clears it after each frame, so only the first of
            // count frames sees it and the rest run with no input.
            input?.Invoke();
            for (int i = 0; i < count; i++)
            {
                Call(camera, "LateUpdate");
                Input.ResetFrame();
            }
        }

        Frames(300, () => { Input.SetMouseButton(1); Input.SetAxis("Mouse X", 10); Input.SetAxis("Mouse Y", -30); });
        Assert.Equal(40, pivot.transform.rotation.eulerAngles.y, 2);
        // Mouse X 10 and Mouse Y −30 while orbiting are expected to give yaw 40 and a z angle of
        // 90.
        Assert.Equal(90, pivot.transform.rotation.eulerAngles.z, 2);

        Frames(1, () => { Input.SetMouseButton(2); Input.SetAxis("Mouse X", 1); Input.SetAxis("Mouse Y", 2); });
        // A pan of (1, 2) is expected to move the pivot from (0, 5, 0) to (400, 0, 800).
        AssertNear(new Vector3(400, 0, 800), pivot.transform.position);

        Frames(300, () => Input.SetAxis("Mouse ScrollWheel", 1));
        Assert.Equal(-1600, view.transform.localPosition.x, 1);
        Frames(300, () => Input.SetAxis("Mouse ScrollWheel", -10));
        // Zooming in by 1 puts the view at local x −1600; zooming out by 10 brings it to −1.5.
        Assert.Equal(-1.5f, view.transform.localPosition.x, 1);

        Frames(1, () => Input.SetKeyDown(KeyCode.LeftShift));
        Frames(300, () => { Input.SetMouseButton(1); Input.SetAxis("Mouse X", 10); });
        // After one shift press the same orbit leaves yaw at 40. After a second press it turns yaw
        // to 80, so each press toggles orbiting.
        Assert.Equal(40, pivot.transform.rotation.eulerAngles.y, 2);
        Frames(1, () => Input.SetKeyDown(KeyCode.LeftShift));
        Frames(300, () => { Input.SetMouseButton(1); Input.SetAxis("Mouse X", 10); });
        Assert.Equal(80, pivot.transform.rotation.eulerAngles.y, 2);
    }

    [Fact]
    public void LinksOverTheRadio()
    {
        XbeeFrame command = XbeeCommunication.createFrame('S', 300);
        Assert.Equal(21, command.FRAME_TOTAL_BYTES);
        Assert.True(XbeeCommunication.sendData(command));
        AssertReceived("S 300");

        byte[] frame = RxFrame((90, 1000), (12.5f, 300));
        // Six other bytes come ahead of the receive frame, 106 in all. receiveFrame is expected to
        // pass over them and return the frame's 84 measure bytes, 15 through 98.
        vehicle.Write(new byte[] { 0x13, 0x7E, 0x00, 0x02, 0x8A, 0x55 }.Concat(frame).ToArray(), 0, 106);
        Assert.Equal(frame.Skip(15).Take(84), XbeeCommunication.receiveFrame().getFramePayload());
        // With nothing left to read, receiveFrame returns null.
        Assert.Null(XbeeCommunication.receiveFrame());
        // A frame that comes in pieces, as a serial line may hand it on.
        var pieces = System.Threading.Tasks.Task.Run(() =>
        {
            // The frame arrives as 2, 48 and 50 bytes, 100 ms apart, and must still be read as one
            // frame.
            foreach (var (start, count) in new[] { (0, 2), (2, 48), (50, 50) }) { vehicle.Write(frame, start, count); Thread.Sleep(100); }
        });
        Assert.Equal(frame.Skip(15).Take(84), XbeeCommunication.receiveFrame().getFramePayload());
        pieces.Wait();

        XbeeCommunication.close();
        Assert.False(XbeeCommunication.isOpen());
        Assert.True(XbeeCommunication.open());
        XbeeCommunication.dispose();
        Assert.False(XbeeCommunication.isOpen());
    }

    [Fact]
    public void SendsNoServoAngleOver180()
    {
        // 181 is refused and nothing is sent, so the next frame read is S 180.
        Assert.False(MoveServo.toAngle(181));
        Assert.True(MoveServo.toAngle(180));
        AssertReceived("S 180");
    }
}
