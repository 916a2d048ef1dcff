/*
 * Drives the camera driver through ICameraV2 as xUnit tests: registration, the setup dialog,
 * connecting, exposures, cooling, quick settings, the filter-wheel shared memory, readout modes
 * and tracing. The constructor wipes the driver's profile key before each test, and Connect writes
 * the wanted profile values before a Camera is made and connected, so settings reach the driver
 * only through the profile. Exposures are started and then polled through WaitFor, which pumps
 * window messages so the quick-settings window and its timer keep running on the test thread.
 * Expected pixel values are rebuilt by Binned and compared with ImageArray.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ASCOM.DeviceInterface;
using ASCOM.QUANETIX;
using ASCOM.Utilities;
using Xunit;

// The driver's jobs, run as a client runs them: a Camera created, set up and connected
// through ICameraV2, on the stand-ins. They share one device, one profile and Common.
public class CameraTests : IDisposable
{
    /// <summary>
    /// The profile key for this driver; registering writes the driver's description as the key's
    /// default value.
    /// </summary>
    const string Id = "ASCOM.QUANETIX.Camera";
    /// <summary>
    /// With DeviceType Camera the key path is Software\ASCOM\Camera Drivers\ followed by Id.
    /// </summary>
    readonly Profile profile = new Profile { DeviceType = "Camera" };
    ICameraV2 camera;

    /// <summary>
    /// Reads the wheel position straight from the camera library, so the filter test can check the
    /// move apart from the driver.
    /// </summary>
    [DllImport("QHYCAM.dll")]
    static extern int filterWheelPosition();

    public CameraTests()
    {
        // Each test starts from an empty profile, so the driver falls back to its defaults: gain
        // 0, offset 125 and normal speed, as the setup test checks.
        profile.Unregister(Id);
        // Common is static and outlives each test, so the flag left by one test is cleared for the
        // next.
        Common.FastSettingChanged = false;
    }

    public void Dispose()
    {
        // Disconnects whatever a test left connected, since every test works on the same device.
        if (camera != null && camera.Connected)
            camera.Connected = false;
    }

    void Connect(params string[] settings)
    {
        // Settings come as name and value pairs: Connect("EffectiveAreaOnly", "false") writes one
        // value.
        for (int i = 0; i < settings.Length; i += 2)
            profile.WriteValue(Id, settings[i], settings[i + 1]);
        camera = new Camera();
        camera.Connected = true;
    }

    static FastSetting QuickSettings()
    {
        // Windows from earlier tests can stay open but hidden once their camera disconnects, so
        // the last visible one is this test's; Last throws if none is visible.
        return Application.OpenForms.OfType<FastSetting>().Last(f => f.Visible);
    }

    HashSet<CameraStates> Expose(double seconds, short bin, int startX = 0, int startY = 0, int numX = 0, int numY = 0)
    {
        camera.BinX = camera.BinY = bin;
        camera.StartX = startX;
        camera.StartY = startY;
        // A zero size means the whole binned sensor, e.g. 2048 columns at bin 4 give 512.
        camera.NumX = numX > 0 ? numX : camera.CameraXSize / bin;
        camera.NumY = numY > 0 ? numY : camera.CameraYSize / bin;
        var states = new HashSet<CameraStates>();
        camera.StartExposure(seconds, true);
        // Records every state seen while polling; the timeout is the exposure plus 20 s, so a 0.1
        // s exposure waits at most 20.1 s.
        WaitFor(() => { states.Add(camera.CameraState); return camera.ImageReady; }, seconds + 20);
        return states;
    }

    static void WaitFor(Func<bool> done, double seconds)
    {
        // Checks done first, then pumps messages and sleeps 5 ms; it returns on timeout without
        // failing, so callers assert afterwards.
        for (DateTime until = DateTime.Now.AddSeconds(seconds); !done() && DateTime.Now < until; Thread.Sleep(5))
            Application.DoEvents();
    }

    // What the stand-in's sensor gives for the bin x bin block at binned (x, y): the sum of
    // its pixels, each Offset + Gain + (x + y) % 256 + Exptime / 10, Exptime being the
    // exposure less the 30 ms that Exposure takes off.
    static int Binned(int bin, int x, int y, int gain = 0, int offset = 125, int ms = 100)
    {
        int sum = 0;
        for (int dy = 0; dy < bin; dy++)
            for (int dx = 0; dx < bin; dx++)
                sum += offset + gain + (x * bin + dx + y * bin + dy) % 256 + (ms - 30) / 10;
        // At bin 2, (0, 0) sums the pixel terms 0, 1, 1 and 2, each added to 125 + 7, giving 532.
        return sum;
    }

    [Fact]
    public void RegistrationEntersAndRemovesTheDriverInTheProfile()
    {
        Camera.RegisterASCOM(typeof(Camera));
        // Registering writes the description as the key's default value; after unregistering, the
        // key is gone and GetValue gives its empty default.
        Assert.Equal("QUANETIX-ValtaNor", profile.GetValue(Id, "", ""));
        Camera.UnregisterASCOM(typeof(Camera));
        Assert.Equal("", profile.GetValue(Id, "", ""));
    }

    [Fact]
    public void SetupDialogOpensWithTheProfileAndSavesItsControls()
    {
        bool seeded = false;
        string gainShown = null;
        // SetupDialog shows a modal form and blocks, so a timer on this thread finds the form
        // while it is open and works its controls.
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (sender, e) =>
        {
            SetupDialogForm form = Application.OpenForms.OfType<SetupDialogForm>().FirstOrDefault(f => f.Visible);
            if (form == null)
                return;
            timer.Stop();
            // True only if the empty profile seeded the controls with gain 0, offset 125 and
            // normal speed.
            seeded = form.trackBarGain.Value == 0 && form.trackBarOffset.Value == 125 && form.radioButtonNormalSpeed.Checked;
            form.trackBarGain.Value = 40;
            form.trackBarOffset.Value = 90;
            form.checkBoxTEC.Checked = true;
            form.radioButtonSlowSpeed.Checked = true;
            // Read after the track bar moves, this shows that its ValueChanged handler updated the
            // label.
            gainShown = form.labelGainNum.Text;
            // The OK button carries DialogResult.OK, which closes the modal form and lets
            // SetupDialog return and save.
            form.cmdOK.PerformClick();
        };
        timer.Start();
        new Camera().SetupDialog();

        Assert.True(seeded);
        Assert.Equal("40", gainShown);
        // Slow speed is saved as "2" and the TEC box as "true".
        Assert.Equal(new[] { "40", "90", "true", "2" }, new[] { "Gain", "Offset", "TECProtect", "ReadoutSpeed" }.Select(name => profile.GetValue(Id, name, "")));
        Assert.Equal(new byte[] { 40, 90, 2 }, new[] { Common.C_Gain, Common.C_Offset, Common.C_ReadoutSpeed });
    }

    [Theory]
    [InlineData("false", "false", 62, 2048, 1500)]
    [InlineData("true", "true", 88, 1940, 1460)]
    public void ConnectShowsQuickSettingsAndSetsTheSensorSize(string showBar, string effectiveArea, int height, int width, int rows)
    {
        Connect("ShowProgressBar", showBar, "EffectiveAreaOnly", effectiveArea);
        FastSetting window = QuickSettings();
        // With the progress bars the window is 88 pixels high, without them 62; effective area
        // only shrinks the sensor from 2048 x 1500 to 1940 x 1460.
        Assert.Equal(height, window.Height);
        Assert.Equal(new[] { width, rows }, new[] { camera.CameraXSize, camera.CameraYSize });
        // Connecting writes the default offset 125 back into the emptied profile.
        Assert.Equal("125", profile.GetValue(Id, "Offset", ""));

        camera.Connected = false;
        Assert.False(window.Visible);
        Assert.False(camera.Connected);
    }

    [Fact]
    public void ConnectWithNoCameraThrowsAndStaysDisconnected()
    {
        Environment.SetEnvironmentVariable("QHYCAM_ABSENT", "1");
        try
        {
            camera = new Camera();
            // With QUANETIX_ABSENT-style variable QHYCAM_ABSENT set, connecting must throw and
            // leave Connected false; the finally clears it so later tests see a camera.
            Assert.ThrowsAny<Exception>(() => camera.Connected = true);
            Assert.False(camera.Connected);
        }
        finally
        {
            Environment.SetEnvironmentVariable("QHYCAM_ABSENT", null);
        }
    }

    [Theory]
    [InlineData(1, false)]
    [InlineData(2, false)]
    [InlineData(3, false)]
    [InlineData(4, false)]
    [InlineData(1, true)]
    [InlineData(3, true)]
    [InlineData(4, true)]
    public void ExposureGivesTheSensorsBinnedPixels(short bin, bool effectiveArea)
    {
        Connect("EffectiveAreaOnly", effectiveArea ? "true" : "false");
        HashSet<CameraStates> states = Expose(0.1, bin);
        // Effective-area margins per bin: at bin 2 the image's (0, 0) is the binned block at (30,
        // 10).
        int marginX = effectiveArea ? new[] { 50, 30, 17, 14 }[bin - 1] : 0;
        int marginY = effectiveArea ? new[] { 18, 10, 7, 6 }[bin - 1] : 0;

        var image = (int[,])camera.ImageArray;
        Assert.Equal(new[] { camera.NumX, camera.NumY }, new[] { image.GetLength(0), image.GetLength(1) });
        // Checks the first pixel, one inside and the last, each shifted by the margins.
        foreach (int[] p in new[] { new[] { 0, 0 }, new[] { camera.NumX / 2, camera.NumY / 3 }, new[] { camera.NumX - 1, camera.NumY - 1 } })
            Assert.Equal(Binned(bin, p[0] + marginX, p[1] + marginY), image[p[0], p[1]]);
        // ImageArrayVariant must hold the same values in the same order.
        Assert.True(image.Cast<int>().SequenceEqual(((int[,])camera.ImageArrayVariant).Cast<int>()));

        Assert.Contains(CameraStates.cameraExposing, states);
        Assert.Equal(CameraStates.cameraIdle, camera.CameraState);
        Assert.Equal(0.1, camera.LastExposureDuration);
        // The start time must parse to a moment within the last minute of UTC now.
        Assert.InRange(DateTime.Parse(camera.LastExposureStartTime), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
    }

    [Fact]
    public void SubframeHasItsWindowWithTheBorderZeroed()
    {
        Connect("EffectiveAreaOnly", "false");
        Expose(0.1, 2, 100, 50, 300, 200);

        var image = (int[,])camera.ImageArray;
        // Pixel indices are offset by the start: image[5, 5] is binned block (105, 55) for StartX
        // 100 and StartY 50.
        Assert.Equal(Binned(2, 105, 55), image[5, 5]);
        Assert.Equal(Binned(2, 398, 247), image[298, 197]);
        // The zeroed border is one column at each side and two rows at top and bottom.
        Assert.All(new[] { image[0, 5], image[299, 5], image[5, 0], image[5, 1], image[5, 198], image[5, 199] }, v => Assert.Equal(0, v));
    }

    [Fact]
    public void StopEndsALongExposureWithAnImageAndAbortLeavesNone()
    {
        Connect("EffectiveAreaOnly", "false");
        camera.NumX = 2048;
        camera.NumY = 1500;
        camera.StartExposure(30, true);
        WaitFor(() => camera.CameraState == CameraStates.cameraExposing, 5);
        camera.StopExposure();
        WaitFor(() => camera.ImageReady, 5);
        Assert.True(camera.ImageReady);
        // After a stop the first pixel still matches the full 30 s: 125 + (30000 - 30) / 10 =
        // 3122.
        Assert.Equal(Binned(1, 0, 0, ms: 30000), ((int[,])camera.ImageArray)[0, 0]);

        camera.StartExposure(30, true);
        WaitFor(() => camera.CameraState == CameraStates.cameraExposing, 5);
        camera.AbortExposure();
        Assert.Equal(CameraStates.cameraIdle, camera.CameraState);
        Thread.Sleep(200);
        Assert.False(camera.ImageReady);
        // Read on a task so that a read which blocks fails after 2 s instead of hanging; Wait
        // wraps the thrown exception in AggregateException.
        Task<object> read = Task.Run(() => camera.ImageArray);
        Assert.IsType<ASCOM.InvalidOperationException>(Assert.Throws<AggregateException>(() => read.Wait(2000)).InnerException);

        // An abort must leave the camera able to expose again.
        Expose(0.1, 1);
        Assert.True(camera.ImageReady);
    }

    [Theory]
    [InlineData("false", 100.0)]
    [InlineData("true", 200 / 255.0 * 100)]
    public void CoolerRegulatesTowardsTheTargetWithinItsPowerCap(string tecProtect, double maxPower)
    {
        // The cap is 100 % without TEC protection and 200 / 255 of it, about 78.43 %, with it.
        Connect("TECProtect", tecProtect);
        var temperatures = new List<double>();
        // With the cooler off the temperature only rises, reaching above 24.5 within 5 s, and the
        // power stays 0.
        WaitFor(() => { temperatures.Add(camera.CCDTemperature); return temperatures.Last() > 24.5; }, 5);
        Assert.Equal(temperatures.OrderBy(t => t), temperatures);
        Assert.Equal(0, camera.CoolerPower);

        camera.CoolerOn = true;
        camera.SetCCDTemperature = -10;
        var powers = new List<double>();
        // Twenty reads in a row, with no waits, must touch the power cap and bring the temperature
        // below 15.
        for (int i = 0; i < 20; i++)
        {
            temperatures.Add(camera.CCDTemperature);
            powers.Add(camera.CoolerPower);
        }
        Assert.Equal(maxPower, powers.Max(), 6);
        Assert.All(powers, p => Assert.InRange(p, 0, maxPower));
        Assert.True(temperatures.Last() < 15, "cooled to " + temperatures.Last());
    }

    [Fact]
    public void QuickSettingsReachTheNextExposureAndAreSaved()
    {
        // Makes WinForms throw when a control is used from a thread other than its own, so the
        // driver's progress-bar updates must come through this thread.
        Control.CheckForIllegalCrossThreadCalls = true;
        Connect("ShowProgressBar", "true", "EffectiveAreaOnly", "false");
        FastSetting window = QuickSettings();
        // Setting the value fires ValueChanged, which writes Common.C_Gain and raises
        // FastSettingChanged.
        window.numericGain.Value = 50;
        Assert.Equal(50, Common.C_Gain);

        camera.BinX = camera.BinY = 1;
        camera.StartExposure(1, true);
        WaitFor(() => window.progressBarExpTime.Value > 300, 5);
        Assert.InRange(window.progressBarExpTime.Value, 301, window.progressBarExpTime.Maximum - 1);
        WaitFor(() => camera.ImageReady, 10);
        Application.DoEvents();
        // Gain 50 at 1 s gives 125 + 50 + 0 + 97 = 272 for the first pixel.
        Assert.Equal(Binned(1, 0, 0, gain: 50, ms: 1000), ((int[,])camera.ImageArray)[0, 0]);
        // 970 is the 1000 ms exposure less the 30 ms that Binned also takes off.
        Assert.Equal(970, window.progressBarExpTime.Value);
        Assert.Equal(126, window.progressBarDownload.Value);

        Assert.True(Common.FastSettingChanged);
        // Reading CCDTemperature saves the changed quick settings into the profile and clears the
        // flag.
        _ = camera.CCDTemperature;
        Assert.Equal("50", profile.GetValue(Id, "Gain", ""));
        Assert.False(Common.FastSettingChanged);

        // The button only toggles between 1 and 0, relabelling itself each time.
        window.buttonSpeed.PerformClick();
        Assert.Equal(1, Common.C_ReadoutSpeed);
        Assert.Equal("High Speed", window.buttonSpeed.Text);
        window.buttonSpeed.PerformClick();
        Assert.Equal(0, Common.C_ReadoutSpeed);
        Assert.Equal("Normal Speed", window.buttonSpeed.Text);
    }

    [Fact]
    public void FilterWheelRequestInSharedMemoryReachesTheCamera()
    {
        Connect();
        // Picks a position other than the current one: 3 gives 4 and 5 gives 1.
        int position = filterWheelPosition() % 5 + 1;
        // Sixteen bytes hold the four ints FilterShareMem maps.
        using (var map = MemoryMappedFile.CreateOrOpen(FilterShareMem.MapName, 16))
        using (var view = map.CreateViewAccessor())
        {
            view.Write(4, position);
            // The position goes in first and the request flag last, so the driver never sees a
            // flag without its position; the driver clears the flag once it acts.
            view.Write(0, 1);
            WaitFor(() => view.ReadInt32(0) == 0 && filterWheelPosition() == position, 2);
            Assert.Equal(0, view.ReadInt32(0));
        }
        Assert.Equal(position, filterWheelPosition());
    }

    [Fact]
    public void ReadoutModeKeepsFastOrNormalOnlyWhileConnected()
    {
        camera = new Camera();
        // ReadoutMode throws until the camera is connected.
        Assert.Throws<ASCOM.NotConnectedException>(() => camera.ReadoutMode);
        camera.Connected = true;
        Assert.Equal(new[] { "Fast", "Normal" }, camera.ReadoutModes.Cast<string>());
        camera.ReadoutMode = 1;
        Assert.Equal(1, camera.ReadoutMode);
        // Only modes 0 and 1 exist, so 2 is refused and the mode stays 1.
        Assert.Throws<ASCOM.InvalidValueException>(() => camera.ReadoutMode = 2);
        Assert.Equal(1, camera.ReadoutMode);
    }

    [Fact]
    public void InformationAndCapabilities()
    {
        camera = new Camera();
        Assert.EndsWith("QUANETIX", camera.Description);
        Assert.Equal("1.0", camera.DriverVersion);
        Assert.Equal(2, camera.InterfaceVersion);
        Assert.Equal(4, camera.MaxBinX);
        Assert.Equal(65535, camera.MaxADU);
        Assert.Equal(4.54, camera.PixelSizeX);
        Assert.True(camera.CanSetCCDTemperature && camera.CanStopExposure && !camera.CanPulseGuide);
        Assert.Throws<ASCOM.PropertyNotImplementedException>(() => camera.Gain);
        Assert.Throws<ASCOM.MethodNotImplementedException>(() => camera.PulseGuide(default(GuideDirections), 10));
        // Commands throw NotConnectedException while the camera is not connected.
        Assert.Throws<ASCOM.NotConnectedException>(() => camera.CommandString("x", true));
    }

    [Fact]
    public void TraceLevelTrueWritesTheCallsToTheTraceLog()
    {
        string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "ASCOM.QUANETIX.txt");
        Func<long> length = () => File.Exists(log) ? new FileInfo(log).Length : 0;
        long before = length();
        _ = new Camera().Connected;
        // With tracing off, creating a camera and reading Connected must add nothing to the log.
        Assert.Equal(before, length());

        profile.WriteValue(Id, "Trace Level", "true");
        _ = new Camera().Connected;
        // Only the text written since the earlier length is searched.
        string written = File.ReadAllText(log).Substring((int)before);
        Assert.Contains("Camera Starting initialisation", written);
        Assert.Contains("Connected Get False", written);
    }
}
