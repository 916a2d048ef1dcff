// A short ASCOM client for the QUANETIX driver: it does what an imaging program, the Chooser
// and COM registration do, calling the driver through ICameraV2.
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ASCOM.DeviceInterface;
using ASCOM.QUANETIX;

static class Program
{
    const string Usage = "usage: Example register | unregister | setup | expose SECONDS BIN [STARTX STARTY NUMX NUMY] | cool TARGET POLLS";

    static int Main(string[] args)
    {
        try
        {
            // With no arguments the empty string matches no case, so control drops through to the
            // usage message below.
            switch (args.Length > 0 ? args[0] : "")
            {
                case "register" when args.Length == 1:
                    Camera.RegisterASCOM(typeof(Camera));
                    Console.WriteLine("registered ASCOM.QUANETIX.Camera");
                    return 0;
                case "unregister" when args.Length == 1:
                    Camera.UnregisterASCOM(typeof(Camera));
                    Console.WriteLine("unregistered ASCOM.QUANETIX.Camera");
                    return 0;
                case "setup" when args.Length == 1:
                    new Camera().SetupDialog();
                    return 0;
                // Three arguments expose the whole sensor; seven add STARTX STARTY NUMX NUMY for a
                // subframe in binned pixels.
                case "expose" when args.Length == 3 || args.Length == 7:
                    // Skip(3) leaves either zero or four numbers; one that fails to parse throws
                    // FormatException, which the catch turns into the usage message.
                    Expose(new Camera(), double.Parse(args[1]), short.Parse(args[2]), args.Skip(3).Select(int.Parse).ToArray());
                    return 0;
                case "cool" when args.Length == 3:
                    Cool(new Camera(), double.Parse(args[1]), int.Parse(args[2]));
                    return 0;
            }
        }
        catch (FormatException)
        {
        }
        // Reached for an unknown command, a wrong argument count or an unparsable number; exit
        // code 2 marks bad usage.
        Console.Error.WriteLine(Usage);
        return 2;
    }

    static void Expose(ICameraV2 camera, double seconds, short bin, int[] frame)
    {
        camera.Connected = true;
        camera.BinX = bin;
        camera.BinY = bin;
        // An empty frame means the full sensor, starting at the origin.
        camera.StartX = frame.Length > 0 ? frame[0] : 0;
        camera.StartY = frame.Length > 0 ? frame[1] : 0;
        // Integer division gives the binned size: a 2048-pixel-wide sensor at bin 3 gives 682
        // columns.
        camera.NumX = frame.Length > 0 ? frame[2] : camera.CameraXSize / bin;
        camera.NumY = frame.Length > 0 ? frame[3] : camera.CameraYSize / bin;
        camera.StartExposure(seconds, true);
        // Pumps window messages on this thread every 20 ms until the image is ready; the loop has
        // no timeout.
        while (!camera.ImageReady)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        // Dimension 0 is X and dimension 1 is Y, so the width prints first.
        int[,] image = (int[,])camera.ImageArray;
        int[] pixels = image.Cast<int>().ToArray();
        Console.WriteLine("image {0} x {1}: min {2}, max {3}, mean {4:F1}", image.GetLength(0), image.GetLength(1), pixels.Min(), pixels.Max(), pixels.Average());
        camera.Connected = false;
    }

    static void Cool(ICameraV2 camera, double target, int polls)
    {
        camera.Connected = true;
        camera.CoolerOn = true;
        camera.SetCCDTemperature = target;
        // Prints one reading every 500 ms, so 10 polls take about 5 seconds.
        for (int i = 0; i < polls; i++)
        {
            Console.WriteLine("{0:F1} C, cooler {1:F0} %", camera.CCDTemperature, camera.CoolerPower);
            Application.DoEvents();
            Thread.Sleep(500);
        }
        camera.Connected = false;
    }
}
