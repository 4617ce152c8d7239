// The host's part, standing in for the engine and the scene: it builds the scene's objects, joins
// them to Main and MovCamara, runs their frames about 60 times a second, and turns typed lines into
// what the scene's buttons, input fields and mouse would do. Engine output (Debug) goes to stderr.
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using UnityEngine;

class Example
{
    /// <summary>
    /// Lets Call find Start, Update and LateUpdate whether the scripts declare them public or
    /// private, as the engine calls them either way.
    /// </summary>
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    static void Main()
    {
        var car = new GameObject();
        var servo = new GameObject();
        var pivot = new GameObject();
        var camera = new GameObject();
        // The camera is the pivot's child, so its world position follows the pivot's position and
        // rotation.
        camera.transform.parent = pivot.transform;

        // global:: is needed because, inside Example, the bare name Main means the static method
        // Main, not the script class.
        var main = new GameObject().AddComponent<global::Main>();
        main.car = car;
        main.servo = servo;
        main.pointsSystem = new GameObject().AddComponent<ParticleSystem>();
        main.carLine = new GameObject().AddComponent<LineRenderer>();
        main.maxNumberPoints = 90000;
        var orbit = camera.AddComponent<MovCamara>();

        bool quit = false;
        Application.quitting += () => quit = true;
        Call(main, "Start");
        Call(orbit, "Start");

        var lines = new BlockingCollection<string>();
        // ReadLine blocks, so a background thread moves typed lines into the queue and the frame
        // loop only polls it. CompleteAdding at the end of input lets the loop stop once the queue
        // is drained. IsBackground keeps a pending ReadLine from holding the process open.
        new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();

        int framesToStatus = 0;
        while (!quit)
        {
            // About 16 ms a frame gives roughly the 60 frames a second that Time.deltaTime
            // assumes.
            Thread.Sleep(16);
            // A line is taken only when no status line is pending, so each command gets 30 frames
            // (about half a second) to act before the next one is read.
            if (framesToStatus == 0 && lines.TryTake(out string line))
            {
                Handle(main, line);
                framesToStatus = 30;
            }
            else if (framesToStatus == 0 && lines.IsCompleted) break;

            Call(main, "Update");
            Call(main, "LateUpdate");
            Call(orbit, "LateUpdate");
            // Clearing after all three scripts have run makes input set by Handle last exactly one
            // frame.
            Input.ResetFrame();

            if (framesToStatus > 0 && --framesToStatus == 0 && !quit)
            {
                // Pitch is printed from the pivot's z angle, and the camera's distance as its
                // negated local x.
                Vector3 pivotAngles = pivot.transform.rotation.eulerAngles;
                Console.WriteLine($"car {car.transform.position} yaw {car.transform.rotation.eulerAngles.y:F1} | " +
                                  $"servo yaw {servo.transform.rotation.eulerAngles.y:F1} | points {main.pointsSystem.particleCount} | " +
                                  $"path {main.carLine.positionCount} | pivot yaw {pivotAngles.y:F1} pitch {pivotAngles.z:F1} | " +
                                  $"camera {-camera.transform.localPosition.x:F1}");
            }
        }
    }

    static void Call(object component, string method) => component.GetType().GetMethod(method, Any).Invoke(component, null);

    /// <summary>
    /// The first word picks the command. Drive commands get the rest of the line unparsed, while
    /// orbit, pan and zoom read space-separated numbers from it; for example, "pan 1 2" holds
    /// button 2 with Mouse X 1 and Mouse Y 2 for one frame.
    /// </summary>
    static void Handle(global::Main main, string line)
    {
        int space = line.IndexOf(' ');
        string word = space < 0 ? line : line.Substring(0, space);
        string rest = space < 0 ? "" : line.Substring(space + 1);
        string[] values = rest.Split(' ');
        switch (word)
        {
            case "forward": main.movingForward(rest); break;
            case "backward": main.movingBackward(rest); break;
            case "left": main.rotateLeft(rest); break;
            case "right": main.rotateRight(rest); break;
            case "start": main.startMapping(); break;
            case "stop": main.stopMapping(); break;
            case "finish": main.finishMapping(); break;
            case "delete": main.deletePoints(); break;
            case "quit": main.finishApp(); break;
            case "orbit":
            case "pan":
                Input.SetMouseButton(word == "orbit" ? 1 : 2);
                Input.SetAxis("Mouse X", Value(values, 0));
                Input.SetAxis("Mouse Y", Value(values, 1));
                break;
            case "zoom": Input.SetAxis("Mouse ScrollWheel", Value(values, 0)); break;
            case "shift": Input.SetKeyDown(KeyCode.LeftShift); break;
            default: Console.WriteLine("commands: forward N, backward N, left N, right N, start, stop, finish, delete, quit, orbit DX DY, pan DX DY, zoom D, shift"); break;
        }
    }

    /// <summary>
    /// A missing or unparsable value counts as 0, so "orbit 5" moves only Mouse X. The invariant
    /// culture makes "0.5" parse under any system locale.
    /// </summary>
    static float Value(string[] values, int index) =>
        index < values.Length && float.TryParse(values[index], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float v) ? v : 0;
}
