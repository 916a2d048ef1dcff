//tabs=4
// --------------------------------------------------------------------------------
//
// ASCOM Camera driver for QUANETIX
//
// Description:	This is an ASCOM driver for the QUANETIX camera with CFW9.
//              The CFW9 support provided is minimal.
//
// Implements:	ASCOM Camera interface version: 2
//
// --------------------------------------------------------------------------------
//

using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Threading;
using ASCOM;
using ASCOM.DeviceInterface;
using ASCOM.Utilities;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace ASCOM.QUANETIX
{
    //
    // Your driver's DeviceID is ASCOM.QUANETIX.Camera
    //
    // The Guid attribute sets the CLSID for ASCOM.QUANETIX.Camera
    // The ClassInterface/None attribute prevents an empty interface called
    // _QUANETIX from being created and used as the [default] interface
    //

    /// <summary>
    /// ASCOM Camera Driver for QUANETIX.
    /// </summary>
    [Guid("ad6d74e3-7b90-4c29-bd62-6e5687624b5a")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Camera : ICameraV2
    {

        #region QHYDLL

        /// <summary>
        /// Declares entry points into QHYCAM.dll, all with StdCall and ANSI strings, plus managed
        /// wrappers for the pointer-taking calls. The driver passes DevName, or reg.devname, which
        /// Exposure sets to DevName, to the device calls; closeCamera is the exception and gets an
        /// empty string. Of the byte return codes, only openCamera's is checked, and a value of 1
        /// counts as success.
        /// </summary>
        public class Dll
        {
            [DllImport("QHYCAM.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern byte checkCamera(string devname);

            [DllImport("QHYCAM.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern byte closeCamera(string devname);

            [DllImport("QHYCAM.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern byte openCamera(string devname);

            /// <summary>
            /// The driver calls this only through C_readUSB2B, which pins ImgData and Posi for the
            /// length of the read.
            /// </summary>
            [DllImport("QHYCAM.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern unsafe byte readUSB2B(string devname, uint P_size, uint Total_P, byte* ImgData, uint* Posi);

            [DllImport("QHYCAM.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern unsafe byte readUSB2(string devname, uint P_size, uint Total_P, ushort* ImgData);

            [DllImport("QHYCAM.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern unsafe void getCameraCode(string devname, byte* buffer);

            /// <summary>
            /// The register block goes by value, and the two counters come back through pointers;
            /// the driver later passes Total_P[0] to readUSB2B and uses it as the maximum of the
            /// download progress bar.
            /// </summary>
            [DllImport("QHYCAM.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern unsafe void sendRegisterQHYCCDOld(CCDREG reg, uint P_Size, uint* Total_P, uint* PatchNumber);

            [DllImport("QHYCAM.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern void beginVideo(string devname);

            [DllImport("QHYCAM.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern unsafe byte vendTXD(string devname, byte req, byte length, byte* data);

            [DllImport("QHYCAM.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern void sendForceStop(string devname);

            [DllImport("QHYCAM.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern void sendAbortCapture(string devname);

            /// <summary>
            /// Byte status read for the named device.
            /// </summary>
            [DllImport("QHYCAM.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern byte getCameraStatu(string devname);

            [DllImport("QHYCAM.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern void setColorWheel(string devname, byte Pos);

            [DllImport("QHYCAM.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern void setDC201FromInterrupt(string devname, byte PWM, byte FAN);

            /// <summary>
            /// The raw reading is scaled by 1.024 in CCDTemperature and then handed to mVToDegree.
            /// </summary>
            [DllImport("QHYCAM.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern short getDC201FromInterrupt(string devname);

            [DllImport("QHYCAM.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern double mVToDegree(double V);

            /// <summary>
            /// Writes the current temperature and PWM through the two pointers; callers go through
            /// C_TempControl with one-element arrays.
            /// </summary>
            [DllImport("QHYCAM.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
            public static extern unsafe void TempControl(string devname, double targetTemp, byte maxPWM, double* currentTemp, byte* currentPWM);

            /// <summary>
            /// Each C_ wrapper pins its arrays with fixed only for the native call, so the DLL gets
            /// stable addresses and the caller sees any writes in element 0 afterwards. The
            /// pointers are valid only during the call, and a null or empty array is passed as a
            /// null pointer.
            /// </summary>
            public static unsafe void C_TempControl(string devname, double targetTemp, byte maxPWM, double[] currentTemp, byte[] currentPWM)
            {
                fixed (double* currentTempPtr = currentTemp)
                fixed (byte* currentPWMPtr = currentPWM)
                {
                    TempControl(devname, targetTemp, maxPWM, currentTempPtr, currentPWMPtr);
                }
            }

            /// <summary>
            /// length is passed as given and not checked against data.Length, so the caller keeps
            /// the two in step; the timer handler sends one byte with length 1.
            /// </summary>
            public static unsafe void C_vendTXD(string devname, byte req, byte length, byte[] data)
            {
                fixed (byte* dataPtr = data)
                {
                    vendTXD(devname, req, length, dataPtr);
                }
            }

            /// <summary>
            /// The buffer must be large enough for what the DLL writes; Connected passes 10 bytes
            /// and reads elements 0 and 2.
            /// </summary>
            public static unsafe void C_getCameraCode(string devname, byte[] buffer)
            {
                fixed (byte* bufferPtr = buffer)
                {
                    getCameraCode(devname, bufferPtr);
                }
            }

            /// <summary>
            /// Total_P and PatchNumber are one-element arrays, so the DLL's writes land in element
            /// 0 and can be read after the call.
            /// </summary>
            public static unsafe void C_sendRegisterQHYCCDOld(CCDREG reg, uint P_Size, uint[] Total_P, uint[] PatchNumber)
            {
                fixed (uint* Total_P_Ptr = Total_P)
                fixed (uint* PatchNumber_Ptr = PatchNumber)
                {
                    sendRegisterQHYCCDOld(reg, P_Size, Total_P_Ptr, PatchNumber_Ptr);
                }
            }

            /// <summary>
            /// ImgData is the whole 15,000,000-byte frame buffer, pinned for the full read; Posi is
            /// pinned along with it for the same span.
            /// </summary>
            public static unsafe void C_readUSB2B(string devname, uint P_size, uint Total_P, byte[] ImgData, uint[] Posi)
            {
                fixed (byte* ImgDataPtr = ImgData)
                fixed (uint* PosiPtr = Posi)
                {
                    readUSB2B(devname, P_size, Total_P, ImgDataPtr, PosiPtr);
                }
            }
        }

        /// <summary>
        /// Register block that Exposure fills and sends before each frame. It is marshaled by value
        /// in declaration order, so the order and width of every field must match what QHYCAM.dll
        /// expects; retyping or moving one field shifts all later ones. Exposure writes every field
        /// on each call, but only a recognised bin mode sets the size fields.
        /// </summary>
        public struct CCDREG
        {
            public string devname;
            public byte Gain;
            public byte Offset;
            public uint Exptime;
            public byte HBIN;
            public byte VBIN;
            public ushort LineSize;
            public ushort VerticalSize;
            public ushort SKIP_TOP;
            public ushort SKIP_BOTTOM;
            public ushort LiveVideo_BeginLine;
            public ushort AnitInterlace;
            public byte MultiFieldBIN;
            public byte AMPVOLTAGE;
            public byte DownloadSpeed;
            public byte TgateMode;
            public byte ShortExposure;
            public byte VSUB;
            public byte CLAMP;
            public byte TransferBIT;
            public byte TopSkipNull;
            public ushort TopSkipPix;
            public byte MechanicalShutterMode;
            public byte DownloadCloseTEC;
            public byte SDRAM_MAXSIZE;
            public ushort ClockADJ;
            public byte Trig;
            public byte MotorHeating;
            public byte WindowHeater;
            public byte ADCSEL;
        }

        #endregion

        /// <summary>
        /// ASCOM DeviceID (COM ProgID) for this driver.
        /// The DeviceID is used by ASCOM applications to load the driver at runtime.
        /// </summary>
        private static string s_csDriverID = "ASCOM.QUANETIX.Camera";
        /// <summary>
        /// Driver description that displays in the ASCOM Chooser.
        /// </summary>
        private static string s_csDriverDescription = "QUANETIX-ValtaNor";

        internal static string comPortProfileName = "COM Port"; // Constants used for Profile persistence
        internal static string comPortDefault = "COM1";
        internal static string traceStateProfileName = "Trace Level";
        internal static string traceStateDefault = "false";
        /// <summary>
        /// Filled in on each successful connect from the camera code bytes; it stays "unknown"
        /// until then.
        /// </summary>
        internal static string FirmwareVersion = "unknown";
        internal static string ASCOMDriverVersion = "Version";

        /// <summary>
        /// comPort is only read from and written to the Profile and shown in log lines; the camera
        /// itself is opened by DevName.
        /// </summary>
        internal static string comPort; // Variables to hold the currrent device configuration
        internal static bool traceState;

        private Util utilities;
        private TraceLogger tl;
        private const bool C_CanAsymmetricBin = false;
        private const bool C_CanPulseGuide = false;
        private const bool C_CanSetCCDTemperature = true;
        private const bool C_CanGetCoolerPower = true;
        private const bool C_CanStopExposure = true;
        private const bool C_CanAbortExposure = true;
        private const double C_ElectronsPerADU = 0.25;
        private const double C_FullWellCapacity = 15000;
        private const bool C_HasShutter = false;
        private const int C_MaxADU = 65535;
        private const short C_MaxBinX = 4;
        private const short C_MaxBinY = 4;
        private const double C_PixelSizeX = 4.54;
        private const double C_PixelSizeY = 4.54;
        /// <summary>
        /// Device name given to the DLL calls; Exposure copies it into reg.devname, which Download
        /// then uses.
        /// </summary>
        private const string DevName = "QUANETIX-0";

        private bool fastReadout;
        private short readoutMode;
        internal System.Collections.ArrayList readoutModes; // Array list of modes (Binning etc) supported by the camera
        private DateTime exposureStart = DateTime.MinValue;

        /// <summary>
        /// Becomes true only after openCamera returns 1, and is cleared first on disconnect.
        /// </summary>
        private bool C_Connected;
        /// <summary>
        /// Starts at the enum's zero value, cameraIdle, which StartExposure waits for before it
        /// begins a frame.
        /// </summary>
        private ASCOM.DeviceInterface.CameraStates C_CameraState;
        /// <summary>
        /// The defaults match a full 1x1 frame; ImageArray allocates [C_NumX, C_NumY] from these as
        /// they stand.
        /// </summary>
        private int C_NumX = 2048;
        private int C_NumY = 1500;
        /// <summary>
        /// Cleared by StartExposure and set at the end of Exposure; ImageArray,
        /// LastExposureDuration and LastExposureStartTime all depend on it.
        /// </summary>
        private bool C_ImageReady;
        /// <summary>
        /// Counts CCDTemperature calls; whether the count is odd or even picks which hardware path
        /// that call takes.
        /// </summary>
        private int temperatureReads;
        /// <summary>
        /// Set by Exposure for the current bin mode and read by ImageArray to choose the row origin
        /// and whether to blank the borders.
        /// </summary>
        private bool isSubFrame;
        /// <summary>
        /// Cleared by Download and set by the first ImageArray call after it, so the bin-3 and
        /// bin-4 in-place packing runs once per frame and never on bytes that are already packed.
        /// </summary>
        private bool isBinPacked;
        private int C_StartX;
        private int C_StartY;
        /// <summary>
        /// C_StartX and C_StartY after ChangeStartValue adds any effective-area offset; this is the
        /// origin that readout and ImageArray use.
        /// </summary>
        private int C_StandardStartX;
        private int C_StandardStartY;
        /// <summary>
        /// Filled by Filter.get_filter_color; the timer handler reads element 0 as a flag and
        /// element 1 as a position.
        /// </summary>
        private int[] colorFilter = new int[4];
        private int cfwFlag;
        private int cfwPos;
        private FilterShareMem Filter = new FilterShareMem();
        /// <summary>
        /// Set at connect to 2048x1500, or to 1940x1460 when EffectiveAreaOnly is on; the
        /// full-frame tests in Exposure compare NumX and NumY against these.
        /// </summary>
        private int C_CameraXSize = 2048;
        private int C_CameraYSize = 1500;

        private bool C_ShowEffArea = false;
        private bool C_CoolerOn;
        /// <summary>
        /// A percentage from 0 to 100, derived from the PWM that TempControl reports.
        /// </summary>
        private double C_CoolerPower = 0;
        private double C_TargetTemp = -10;
        private double C_HeatSinkTemperature = 40;
        private double C_CCDTEMP = 25;
        private double C_LastExposureDuration;
        private bool C_Clamp = false;
        private short C_BinX = 1;
        private short C_BinY = 1;
        private string C_LastExposureStartTime = "";
        private string C_Description = "QHYCCD QUANETIX";
        /// <summary>
        /// Passed to TempControl as its maxPWM: 255 when TECProtect is "false", and 200 for any
        /// other stored value.
        /// </summary>
        private byte C_MaxPWM = 255;
        /// <summary>
        /// Set per bin mode by Exposure and passed both to the register call and to readUSB2B.
        /// </summary>
        private uint P_Size = 0;
        /// <summary>
        /// One-element arrays, so the wrappers can pin them and the DLL's writes show up in element
        /// 0.
        /// </summary>
        private uint[] Total_P = new uint[1];
        private uint[] PatchNumber = new uint[1];
        /// <summary>
        /// Frame buffer filled by Download and unpacked in place by ImageArray. A full 1x1 frame is
        /// read from byte 2,160 through 2048 * 1500 * 2 = 6,144,000 bytes more, which fits well
        /// within its size.
        /// </summary>
        private byte[] ImgData = new byte[15000000];
        private uint[] Posi = new uint[1];
        /// <summary>
        /// The exposure thread made by StartExposure; AbortExposure aborts it, and ImageArray polls
        /// IsAlive to stop waiting.
        /// </summary>
        private Thread thread;
        private Thread threadDownload;
        /// <summary>
        /// Set by StopExposure to end Exposure's timing loop early, and cleared by Exposure once
        /// that loop ends.
        /// </summary>
        private bool onForceStop;
        /// <summary>
        /// Fixed at connect from ShowProgressBar; it picks which of Exposure's two timing paths
        /// runs.
        /// </summary>
        private bool isShowProgressBar = false;
        /// <summary>
        /// One-element output arrays for C_TempControl: the temperature and PWM it reports land in
        /// element 0.
        /// </summary>
        private double[] currentTemp = new double[1];
        private byte[] currentPWM = new byte[1];
        /// <summary>
        /// Filled by Exposure; ImageArray later reads TopSkipPix and VerticalSize from it, so it
        /// must still hold the settings of the frame being decoded.
        /// </summary>
        private CCDREG reg;
        /// <summary>
        /// One-byte payload for the vendTXD calls in the timer handler.
        /// </summary>
        byte[] pos = new byte[1];
        /// <summary>
        /// Quick-settings window, shown while connected; this class sets its speed button, height
        /// and progress bars.
        /// </summary>
        FastSetting FS = new FastSetting();
        /// <summary>
        /// A new timer is created on each connect and stopped on disconnect or on a failed connect.
        /// </summary>
        private System.Timers.Timer aTimer;

        /// <summary>
        /// Initializes a new instance of the <see cref="QUANETIX"/> class.
        /// Must be public for COM registration.
        /// </summary>
        public Camera()
        {
            // Must run before the TraceLogger is enabled, since traceState comes from the Profile.
            ReadProfile(); // Read device configuration from the ASCOM Profile store

            tl = new TraceLogger("", "QUANETIX");
            tl.Enabled = traceState;
            tl.LogMessage("Camera", "Starting initialisation");

            C_Connected = false; // Initialise connected to false
            utilities = new Util(); //Initialise util object

            // Two entries, so the ReadoutMode setter accepts only 0 and 1.
            readoutModes = new ArrayList();
            readoutModes.Add("Fast");
            readoutModes.Add("Normal");

            tl.LogMessage("Camera", "Completed initialisation");
        }

		
        #region ASCOM Registration

        // Register or unregister driver for ASCOM. This is harmless if already
        // registered or unregistered. 
        //
        /// <summary>
        /// Register or unregister the driver with the ASCOM Platform.
        /// This is harmless if the driver is already registered/unregistered.
        /// </summary>
        /// <param name="bRegister">If <c>true</c>, registers the driver, otherwise unregisters it.</param>
        private static void RegUnregASCOM(bool bRegister)
        {
            // The using block disposes the Profile even if Register or Unregister throws.
            using (var P = new ASCOM.Utilities.Profile())
            {
                P.DeviceType = "Camera";
                if (bRegister)
                {
                    P.Register(s_csDriverID, s_csDriverDescription);
                }
                else
                {
                    P.Unregister(s_csDriverID);
                }
            }
        }

        /// <summary>
        /// This function registers the driver with the ASCOM Chooser and
        /// is called automatically whenever this class is registered for COM Interop.
        /// </summary>
        /// <param name="t">Type of the class being registered, not used.</param>
        /// <remarks>
        /// This method typically runs in two distinct situations:
        /// <list type="numbered">
        /// <item>
        /// In Visual Studio, when the project is successfully built.
        /// For this to work correctly, the option <c>Register for COM Interop</c>
        /// must be enabled in the project settings.
        /// </item>
        /// <item>During setup, when the installer registers the assembly for COM Interop.</item>
        /// </list>
        /// This technique should mean that it is never necessary to manually register a driver with ASCOM.
        /// </remarks>
        [ComRegisterFunction]
        public static void RegisterASCOM(Type t)
        {

            RegUnregASCOM(true);
        }

        /// <summary>
        /// This function unregisters the driver from the ASCOM Chooser and
        /// is called automatically whenever this class is unregistered from COM Interop.
        /// </summary>
        /// <param name="t">Type of the class being registered, not used.</param>
        /// <remarks>
        /// This method typically runs in two distinct situations:
        /// <list type="numbered">
        /// <item>
        /// In Visual Studio, when the project is cleaned or prior to rebuilding.
        /// For this to work correctly, the option <c>Register for COM Interop</c>
        /// must be enabled in the project settings.
        /// </item>
        /// <item>During uninstall, when the installer unregisters the assembly from COM Interop.</item>
        /// </list>
        /// This technique should mean that it is never necessary to manually unregister a driver from ASCOM.
        /// </remarks>
        [ComUnregisterFunction]
        public static void UnregisterASCOM(Type t)
        {

            RegUnregASCOM(false);
        }

        #endregion

        // PROPERTIES AND METHODS DESCIBED IN THE ASCOM ICAMERA SPECIFICATION
        // http://ascom-standards.org/Help/Developer/html/T_ASCOM_DeviceInterface_ICameraV2.htm

        #region ASCOM Common Interface Members

        /// <summary>
        /// Displays the Setup Dialog form.
        /// </summary>
        public void SetupDialog()
        {
            // The message is only informational: the dialog still opens, with two options disabled
            // while connected.
            if (IsConnected)
                System.Windows.Forms.MessageBox.Show("Already connected, just press OK");

            using (SetupDialogForm F = new SetupDialogForm())
            {
                Profile P = new Profile();
                P.DeviceType = "Camera";

                // Each key that reads back empty is seeded with a default first, so the
                // conversions and string comparisons below see a written value.
                if (P.GetValue(s_csDriverID, "Gain", string.Empty) == "")
                {
                    P.WriteValue(s_csDriverID, "Gain", "0", "");
                }
                if (P.GetValue(s_csDriverID, "Offset", string.Empty) == "")
                {
                    P.WriteValue(s_csDriverID, "Offset", "125", "");
                }
                if (P.GetValue(s_csDriverID, "TECProtect", string.Empty) == "")
                {
                    P.WriteValue(s_csDriverID, "TECProtect", "false", "");
                }
                if (P.GetValue(s_csDriverID, "CLAMP", string.Empty) == "")
                {
                    P.WriteValue(s_csDriverID, "CLAMP", "false", "");
                }
                if (P.GetValue(s_csDriverID, "ReadoutSpeed", string.Empty) == "")
                {
                    P.WriteValue(s_csDriverID, "ReadoutSpeed", "0", "");
                }
                if (P.GetValue(s_csDriverID, "FocusMode", string.Empty) == "")
                {
                    P.WriteValue(s_csDriverID, "FocusMode", "false", "");
                }
                if (P.GetValue(s_csDriverID, "EffectiveAreaOnly", string.Empty) == "")
                {
                    P.WriteValue(s_csDriverID, "EffectiveAreaOnly", "false", "");
                }
                if (P.GetValue(s_csDriverID, "ShowProgressBar", string.Empty) == "")
                {
                    P.WriteValue(s_csDriverID, "ShowProgressBar", "false", "");
                }

                // Convert.ToByte throws FormatException for non-numeric text and OverflowException
                // for values outside 0 to 255 in the Profile.
                F.trackBarGain.Value = Convert.ToByte(P.GetValue(s_csDriverID, "Gain", string.Empty));
                F.trackBarOffset.Value = Convert.ToByte(P.GetValue(s_csDriverID, "Offset", string.Empty));

                if (P.GetValue(s_csDriverID, "TECProtect", string.Empty) == "false")
                {
                    F.checkBoxTEC.Checked = false;
                }
                else
                {
                    F.checkBoxTEC.Checked = true;
                }

                if (P.GetValue(s_csDriverID, "CLAMP", string.Empty) == "false")
                {
                    F.checkBoxClamp.Checked = false;
                }
                else
                {
                    F.checkBoxClamp.Checked = true;
                }

                // "1" selects high speed, "0" normal and "2" slow; any other stored value leaves
                // the radio buttons as the form set them.
                if (P.GetValue(s_csDriverID, "ReadoutSpeed", string.Empty) == "1")
                {
                    F.radioButtonHighSpeed.Checked = true;
                }
                if (P.GetValue(s_csDriverID, "ReadoutSpeed", string.Empty) == "0")
                {
                    F.radioButtonNormalSpeed.Checked = true;
                }
                if (P.GetValue(s_csDriverID, "ReadoutSpeed", string.Empty) == "2")
                {
                    F.radioButtonSlowSpeed.Checked = true;
                }

                if (P.GetValue(s_csDriverID, "FocusMode", string.Empty) == "false")
                {
                    F.checkFocus.Checked = false;
                }
                else
                {
                    F.checkFocus.Checked = true;
                }

                if (P.GetValue(s_csDriverID, "EffectiveAreaOnly", string.Empty) == "false")
                {
                    F.checkBoxEffectiveAreaOnly.Checked = false;
                }
                else
                {
                    F.checkBoxEffectiveAreaOnly.Checked = true;
                }

                if (P.GetValue(s_csDriverID, "ShowProgressBar", string.Empty) == "false")
                {
                    F.checkShowBar.Checked = false;
                }
                else
                {
                    F.checkShowBar.Checked = true;
                }

                F.labelGainNum.Text = P.GetValue(s_csDriverID, "Gain", string.Empty);
                F.labelOffsetNum.Text = P.GetValue(s_csDriverID, "Offset", string.Empty);

                // EffectiveAreaOnly and ShowProgressBar are read only inside the Connected setter,
                // so a change made while connected would do nothing until the next connect; the
                // check boxes are disabled while connected.
                if (!C_Connected)
                {
                    F.checkBoxEffectiveAreaOnly.Enabled = true;
                }
                else
                {
                    F.checkBoxEffectiveAreaOnly.Enabled = false;
                }

                if (!C_Connected)
                {
                    F.checkShowBar.Enabled = true;
                }
                else
                {
                    F.checkShowBar.Enabled = false;
                }

                // The result of ShowDialog is not checked, so every value below is written back
                // however the form was closed.
                F.ShowDialog();

                P.WriteValue(s_csDriverID, "Gain", F.trackBarGain.Value.ToString(), "");
                P.WriteValue(s_csDriverID, "Offset", F.trackBarOffset.Value.ToString(), "");

                if (F.checkBoxTEC.Checked == false)
                {
                    P.WriteValue(s_csDriverID, "TECProtect", "false", "");
                }
                else
                {
                    P.WriteValue(s_csDriverID, "TECProtect", "true", "");
                }

                if (F.checkBoxClamp.Checked == false)
                {
                    P.WriteValue(s_csDriverID, "CLAMP", "false", "");
                }
                else
                {
                    P.WriteValue(s_csDriverID, "CLAMP", "true", "");
                }

                if (F.checkFocus.Checked == false)
                {
                    P.WriteValue(s_csDriverID, "FocusMode", "false", "");
                }
                else
                {
                    P.WriteValue(s_csDriverID, "FocusMode", "true", "");
                }

                if (F.checkBoxEffectiveAreaOnly.Checked == false)
                {
                    P.WriteValue(s_csDriverID, "EffectiveAreaOnly", "false", "");
                }
                else
                {
                    P.WriteValue(s_csDriverID, "EffectiveAreaOnly", "true", "");
                }

                if (F.checkShowBar.Checked == false)
                {
                    P.WriteValue(s_csDriverID, "ShowProgressBar", "false", "");
                }
                else
                {
                    P.WriteValue(s_csDriverID, "ShowProgressBar", "true", "");
                }

                if (F.radioButtonHighSpeed.Checked)
                {
                    P.WriteValue(s_csDriverID, "ReadoutSpeed", "1", "");
                }
                if (F.radioButtonNormalSpeed.Checked)
                {
                    P.WriteValue(s_csDriverID, "ReadoutSpeed", "0", "");
                }
                if (F.radioButtonSlowSpeed.Checked)
                {
                    P.WriteValue(s_csDriverID, "ReadoutSpeed", "2", "");
                }

                // Gain, offset and speed go into Common at once and are used by the next Exposure;
                // TECProtect and CLAMP update C_MaxPWM and C_Clamp right away as well.
                Common.C_Gain = Convert.ToByte(P.GetValue(s_csDriverID, "Gain", string.Empty));
                Common.C_Offset = Convert.ToByte(P.GetValue(s_csDriverID, "Offset", string.Empty));
                Common.C_ReadoutSpeed = Convert.ToByte(P.GetValue(s_csDriverID, "ReadoutSpeed", string.Empty));

                if (P.GetValue(s_csDriverID, "TECProtect", string.Empty) == "false")
                {
                    C_MaxPWM = 255;
                }
                else
                {
                    C_MaxPWM = 200;
                }

                if (P.GetValue(s_csDriverID, "CLAMP", string.Empty) == "false")
                {
                    C_Clamp = false;
                }
                else
                {
                    C_Clamp = true;
                }
                P.Dispose();

                // Any speed other than 0, including the slow speed 2, shows the high-speed label
                // and colour.
                if (Common.C_ReadoutSpeed == 0)
                {
                    FS.buttonSpeed.BackColor = Color.FromArgb(128, 255, 128);
                    FS.buttonSpeed.Text = "Normal Speed";
                }
                else
                {
                    FS.buttonSpeed.BackColor = Color.FromArgb(255, 128, 128);
                    FS.buttonSpeed.Text = "High Speed";
                }
            }
        }

        /// <summary>
        /// Always a new empty list, since Action supports no names.
        /// </summary>
        public ArrayList SupportedActions
        {
            get
            {
                tl.LogMessage("SupportedActions Get", "Returning empty arraylist");
                return new ArrayList();
            }
        }

        public string Action(string actionName, string actionParameters)
        {
            throw new ASCOM.ActionNotImplementedException("Action " + actionName + " is not implemented by this driver");
        }

        /// <summary>
        /// The connection check runs first, so a disconnected caller gets NotConnectedException;
        /// when connected, CommandString throws MethodNotImplementedException before the throw
        /// below is reached.
        /// </summary>
        public void CommandBlind(string command, bool raw)
        {
            CheckConnected("CommandBlind");

            CommandString(command, raw);

            throw new ASCOM.MethodNotImplementedException("CommandBlind");
        }

        /// <summary>
        /// Same order as CommandBlind: the connection check, then CommandString's exception.
        /// </summary>
        public bool CommandBool(string command, bool raw)
        {
            CheckConnected("CommandBool");

            CommandString(command, raw);

            throw new ASCOM.MethodNotImplementedException("CommandBool");
        }

        public string CommandString(string command, bool raw)
        {
            CheckConnected("CommandString");

            throw new ASCOM.MethodNotImplementedException("CommandString");
        }

        /// <summary>
        /// Sets Connected to false first, so the camera is closed, the timer stopped and the filter
        /// closed while tl still exists for the setter's log calls. After this, tl and utilities
        /// are null, and any member that logs throws NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            // Disconnect, then clean up the tracelogger and util objects
            Connected = false;
            tl.Enabled = false;
            tl.Dispose();
            tl = null;
            utilities.Dispose();
            utilities = null;
        }

        /// <summary>
        /// Runs on a thread-pool thread every 500 ms. When element 0 of the filter data is 1, it
        /// calls set_filter_flag and then sends the position byte with request 193 twice, one
        /// second apart. Because the timer auto-resets, a new tick can begin while an earlier
        /// handler is still sleeping.
        /// </summary>
        public void aTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Filter.get_filter_color(ref colorFilter);
            cfwFlag = colorFilter[0];
            cfwPos = colorFilter[1];
            if (cfwFlag == 1)
            {
                Filter.set_filter_flag();
                pos[0] = (byte)(cfwPos);
                Dll.C_vendTXD(DevName, 193, 1, pos);
                Thread.Sleep(1000);
                Dll.C_vendTXD(DevName, 193, 1, pos);
            }
        }

        /// <summary>
        /// With AutoReset and Enabled both true, the timer is already running when this returns;
        /// start_aTimer's Start call has the same effect.
        /// </summary>
        public void create_aTimer()
        {
            aTimer = new System.Timers.Timer();
            aTimer.Elapsed += new System.Timers.ElapsedEventHandler(aTimer_Elapsed);
            aTimer.Interval = 500;
            aTimer.AutoReset = true;
            aTimer.Enabled = true;
        }

        public void start_aTimer()
        {
            aTimer.Start();
        }

        /// <summary>
        /// The null check lets a failed first connect, made before any timer exists, pass through
        /// without throwing.
        /// </summary>
        public void stop_aTimer()
        {
            if (aTimer != null)
                aTimer.Stop();
        }

        public bool Connected
        {
            get
            {
                tl.LogMessage("Connected Get", IsConnected.ToString());
                return IsConnected;
            }
            set
            {
                tl.LogMessage("Connected Set", value.ToString());
                // Setting the current value again returns at once, so a repeated connect does not
                // reopen the camera.
                if (value == IsConnected)
                    return;

                if (value)
                {
                    tl.LogMessage("Connected Set", "Connecting to port " + comPort);

                    // closeCamera is called with an empty string before openCamera(DevName); only
                    // a return of 1 counts as connected.
                    Dll.closeCamera("");
                    byte ret = Dll.openCamera(DevName);
                    if (ret == 1)
                    {
                        Filter.init_filter();

                        C_Connected = true;

                        FS.Visible = true;

                        Profile P = new Profile();
                        P.DeviceType = "Camera";

                        byte[] temp = new byte[10];
                        Dll.C_getCameraCode(DevName, temp);
                        // The first byte is split into its high and low nibbles and joined with
                        // the third byte; for example, temp[0] = 0x35 and temp[2] = 7 give
                        // "3-5-7".
                        FirmwareVersion = ((temp[0] >> 4).ToString() + "-" + ((temp[0] & 0x0f)).ToString() + "-" + (temp[2]).ToString());

                        // The same defaults as SetupDialog, except that ShowProgressBar is not
                        // seeded here.
                        if (P.GetValue(s_csDriverID, "Gain", string.Empty) == "")
                        {
                            P.WriteValue(s_csDriverID, "Gain", "0", "");
                        }
                        if (P.GetValue(s_csDriverID, "Offset", string.Empty) == "")
                        {
                            P.WriteValue(s_csDriverID, "Offset", "125", "");
                        }

                        if (P.GetValue(s_csDriverID, "TECProtect", string.Empty) == "")
                        {
                            P.WriteValue(s_csDriverID, "TECProtect", "false", "");
                        }

                        if (P.GetValue(s_csDriverID, "CLAMP", string.Empty) == "")
                        {
                            P.WriteValue(s_csDriverID, "CLAMP", "false", "");
                        }

                        if (P.GetValue(s_csDriverID, "ReadoutSpeed", string.Empty) == "")
                        {
                            P.WriteValue(s_csDriverID, "ReadoutSpeed", "0", "");
                        }

                        if (P.GetValue(s_csDriverID, "FocusMode", string.Empty) == "")
                        {
                            P.WriteValue(s_csDriverID, "FocusMode", "false", "");
                        }

                        if (P.GetValue(s_csDriverID, "EffectiveAreaOnly", string.Empty) == "")
                        {
                            P.WriteValue(s_csDriverID, "EffectiveAreaOnly", "false", "");
                        }

                        Common.C_Gain = Convert.ToByte(P.GetValue(s_csDriverID, "Gain", string.Empty));
                        Common.C_Offset = Convert.ToByte(P.GetValue(s_csDriverID, "Offset", string.Empty));
                        Common.C_ReadoutSpeed = Convert.ToByte(P.GetValue(s_csDriverID, "ReadoutSpeed", string.Empty));


                        if (Common.C_ReadoutSpeed == 0)
                        {
                            FS.buttonSpeed.BackColor = Color.FromArgb(128, 255, 128);
                            FS.buttonSpeed.Text = "Normal Speed";
                        }
                        else
                        {
                            FS.buttonSpeed.BackColor = Color.FromArgb(255, 128, 128);
                            FS.buttonSpeed.Text = "High Speed";
                        }

                        if (P.GetValue(s_csDriverID, "TECProtect", string.Empty) == "false")
                        {
                            C_MaxPWM = 255;

                        }
                        else
                        {
                            C_MaxPWM = 200;
                        }

                        if (P.GetValue(s_csDriverID, "CLAMP", string.Empty) == "false")
                        {
                            C_Clamp = false;
                        }
                        else
                        {
                            C_Clamp = true;
                        }

                        // EffectiveAreaOnly fixes the reported sensor size for the whole session;
                        // ChangeStartValue also reads C_ShowEffArea to add per-bin offsets to the
                        // start position.
                        if (P.GetValue(s_csDriverID, "EffectiveAreaOnly", string.Empty) == "false")
                        {
                            C_ShowEffArea = false;
                            C_CameraXSize = 2048;
                            C_CameraYSize = 1500;
                        }
                        else
                        {
                            C_ShowEffArea = true;
                            C_CameraXSize = 1940;
                            C_CameraYSize = 1460;
                        }

                        // Any stored value other than "false" selects the taller window with
                        // progress bars and Exposure's progress-bar path.
                        if (P.GetValue(s_csDriverID, "ShowProgressBar", string.Empty) == "false")
                        {
                            isShowProgressBar = false;
                            FS.Height = 62;

                        }
                        else
                        {
                            isShowProgressBar = true;
                            FS.Height = 88;
                        }
                        P.Dispose();

                        // The filter timer is started only after openCamera succeeds and the
                        // filter is initialised.
                        create_aTimer();
                        start_aTimer();
                    }
                    else
                    {
                        // On failure the timer is stopped and the camera closed before the
                        // exception, so C_Connected stays false and a later connect can retry.
                        stop_aTimer();

                        Dll.closeCamera("");
                        C_Connected = false;
                        throw new System.Exception("The method or operation is not implemented.");
                    }

                }
                else
                {
                    // C_Connected is cleared first, so members that check the connection already
                    // see disconnected while the camera is closing.
                    C_Connected = false;
                    tl.LogMessage("Connected Set", "Disconnecting from port " + comPort);

                    stop_aTimer();


                    Dll.closeCamera("");
                    FS.Visible = false;

                    Filter.close_filter();

                }
            }
        }

        public string Description
        {
            get
            {
                tl.LogMessage("Description Get", s_csDriverDescription);
                // Returns C_Description; the log line records the Chooser description instead.
                return C_Description;
            }
        }

        public string DriverInfo
        {
            get
            {
                Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                string driverInfo = "Information about the driver itself. Version: " + String.Format(CultureInfo.InvariantCulture, "{0}.{1}", version.Major, version.Minor);
                tl.LogMessage("DriverInfo Get", driverInfo);
                return driverInfo;
            }
        }

        public string DriverVersion
        {
            get
            {
                Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                string driverVersion = String.Format(CultureInfo.InvariantCulture, "{0}.{1}", version.Major, version.Minor);
                tl.LogMessage("DriverVersion Get", driverVersion);
                return driverVersion;
            }
        }

        /// <summary>
        /// Fixed at 2, for ICameraV2.
        /// </summary>
        public short InterfaceVersion
        {
            // set by the driver wizard
            get
            {
                tl.LogMessage("InterfaceVersion Get", "2");
                return Convert.ToInt16("2");
            }
        }

        public string Name
        {
            get
            {
                string name = "Short driver name - please customise";
                tl.LogMessage("Name Get", name);
                return name;
            }
        }

        #endregion

        #region ICamera Implementation

        /// <summary>
        /// Only the exposing and reading states have an effect; in any other state the call does
        /// nothing.
        /// </summary>
        public void AbortExposure()
        {
            tl.LogMessage("AbortExposure", "Abort Exposure");

            // While exposing, the capture is cancelled in the DLL and the exposure thread is
            // aborted. Because C_ImageReady stays false, an ImageArray call then throws.
            if (C_CameraState == CameraStates.cameraExposing)
            {
                Dll.sendAbortCapture(DevName);
                thread.Abort();

                C_CameraState = CameraStates.cameraIdle;
            }
            else if (C_CameraState == CameraStates.cameraReading)
            {
                // In the reading state only the reported state changes; the exposure thread
                // carries on and later sets idle and ImageReady itself.
                C_CameraState = CameraStates.cameraWaiting;
            }
        }

        public short BayerOffsetX
        {
            get
            {
                tl.LogMessage("BayerOffsetX Get Get", "Not implemented");
                throw new ASCOM.PropertyNotImplementedException("BayerOffsetX", false);
            }
        }

        public short BayerOffsetY
        {
            get
            {
                tl.LogMessage("BayerOffsetY Get Get", "Not implemented");
                throw new ASCOM.PropertyNotImplementedException("BayerOffsetX", true);
            }
        }

        /// <summary>
        /// Any value is accepted. Exposure handles 1x1, 2x2, 3x3 and BinX 4, and ImageArray picks
        /// its row width from BinY, so the two should be set equal.
        /// </summary>
        public short BinX
        {
            get
            {
                tl.LogMessage("BinX Get", C_BinX.ToString());
                return C_BinX;
            }
            set
            {
                C_BinX = value;
                tl.LogMessage("BinX Set", value.ToString());
            }
        }

        public short BinY
        {
            get
            {
                tl.LogMessage("BinY Get", C_BinY.ToString());
                return C_BinY;
            }
            set
            {
                C_BinY = value;
                tl.LogMessage("BinY Set", value.ToString());
            }
        }

        public double CCDTemperature
        {
            get
            {
                if (!C_Connected)
                    throw new System.Exception("The method or operation is not implemented.");

                // Changes made in the quick-settings window are saved to the Profile on the next
                // temperature read. Only speeds 0 and 1 are written, so any other speed leaves the
                // stored value as it was.
                if (Common.FastSettingChanged)
                {
                    Profile P = new Profile();
                    P.DeviceType = "Camera";
                    P.WriteValue(s_csDriverID, "Gain", Common.C_Gain.ToString(), "");
                    P.WriteValue(s_csDriverID, "Offset", Common.C_Offset.ToString(), "");
                    if (Common.C_ReadoutSpeed == 0)
                    {
                        P.WriteValue(s_csDriverID, "ReadoutSpeed", "0", "");
                    }
                    if (Common.C_ReadoutSpeed == 1)
                    {
                        P.WriteValue(s_csDriverID, "ReadoutSpeed", "1", "");
                    }

                    Common.FastSettingChanged = false;
                    P.Dispose();
                }

                // Reads alternate. Even counts run cooler control, or send the fan command when
                // the cooler is off; odd counts read the sensor directly, but only with the cooler
                // off. With the cooler on, odd reads return the cached value, so temperature and
                // power refresh on every second call. No path touches the hardware while reading
                // or downloading.
                temperatureReads++;
                if (temperatureReads % 2 == 0)
                {
                    if (C_CameraState != CameraStates.cameraDownload && C_CameraState != CameraStates.cameraReading)
                    {
                        if (C_CoolerOn == true)
                        {
                            // Example: a reported PWM of 128 gives 128 / 255 * 100, about 50.2
                            // percent cooler power.
                            Dll.C_TempControl(DevName, C_TargetTemp, C_MaxPWM, currentTemp, currentPWM);
                            // PWM 0-255 maps to 0-100 percent.
                            C_CoolerPower = (currentPWM[0] / 255.0) * 100.0;
                            C_CCDTEMP = currentTemp[0];
                        }
                        else
                        {
                            // With the cooler off, even reads send PWM 0 and FAN 255;
                            // C_CoolerPower is zeroed on the next odd read.
                            Dll.setDC201FromInterrupt(DevName, 0, 255);
                        }
                    }
                }
                else
                {
                    if (C_CameraState != CameraStates.cameraDownload && C_CameraState != CameraStates.cameraReading)   //读取时，关闭索引采集
                    {
                        if (C_CoolerOn == false)
                        {
                            // The raw reading is scaled by 1.024 and truncated to a short before
                            // conversion; for example, a raw 1000 becomes 1024.
                            short I2CTemp = (short)(1.024 * Dll.getDC201FromInterrupt(DevName));
                            C_CCDTEMP = Dll.mVToDegree(I2CTemp);
                            C_CoolerPower = 0;
                        }
                    }
                }
                tl.LogMessage("CCDTemperature Get Get", "Not implemented");
                return C_CCDTEMP;

            }
        }

        public ASCOM.DeviceInterface.CameraStates CameraState
        {
            get
            {
                tl.LogMessage("CameraState Get", C_CameraState.ToString());
                return C_CameraState;
            }
        }

        public int CameraXSize
        {
            get
            {

                tl.LogMessage("CameraXSize Get", C_CameraXSize.ToString());
                return C_CameraXSize;
            }
        }

        public int CameraYSize
        {
            get
            {

                tl.LogMessage("CameraYSize Get", C_CameraYSize.ToString());
                return C_CameraYSize;
            }
        }

        public bool CanAbortExposure
        {
            get
            {
                tl.LogMessage("CanAbortExposure Get", C_CanAbortExposure.ToString());
                return C_CanAbortExposure;
            }
        }

        public bool CanAsymmetricBin
        {
            get
            {
                tl.LogMessage("CanAsymmetricBin Get", C_CanAsymmetricBin.ToString());
                return C_CanAsymmetricBin;
            }
        }

        /// <summary>
        /// Always false, which also makes the ReadoutMode setter take its index-checking branch.
        /// </summary>
        public bool CanFastReadout
        {
            get
            {
                tl.LogMessage("CanFastReadout Get", false.ToString());
                return false;
            }
        }

        public bool CanGetCoolerPower 
        {
            get
            {
                tl.LogMessage("CanGetCoolerPower Get", C_CanGetCoolerPower.ToString());
                return C_CanGetCoolerPower;
            }
        }

        public bool CanPulseGuide
        {
            get
            {
                tl.LogMessage("CanPulseGuide Get", C_CanPulseGuide.ToString());
                return C_CanPulseGuide;
            }
        }

        public bool CanSetCCDTemperature
        {
            get
            {
                tl.LogMessage("CanSetCCDTemperature Get", C_CanSetCCDTemperature.ToString());
                return C_CanSetCCDTemperature;
            }
        }

        public bool CanStopExposure
        {
            get
            {
                tl.LogMessage("CanStopExposure Get", C_CanStopExposure.ToString());
                return C_CanStopExposure;
            }
        }

        public bool CoolerOn
        {
            get
            {
                tl.LogMessage("CoolerOn Get Get", C_CoolerOn.ToString());
                return C_CoolerOn;

            }
            set
            {
                C_CoolerOn = value;
                tl.LogMessage("CoolerOn Set Get", value.ToString());
            }
        }

        public double CoolerPower
        {
            get
            {
                tl.LogMessage("CoolerPower Get Get", C_CoolerPower.ToString());
                return C_CoolerPower;
            }
        }

        public double ElectronsPerADU
        {
            get
            {
                tl.LogMessage("ElectronsPerADU Get Get", "Not implemented");
                throw new ASCOM.PropertyNotImplementedException("ElectronsPerADU", false);
            }
        }

        /// <summary>
        /// Exposure turns Duration into whole milliseconds as an int.
        /// </summary>
        public double ExposureMax
        {
            get
            {
                return 31536000.0;
            }
        }

        public double ExposureMin
        {
            get
            {
                // A zero duration is accepted; Exposure sends anything up to 30 ms with
                // ShortExposure set.
                return 0.0;
            }
        }

        public double ExposureResolution
        {
            get
            {
                tl.LogMessage("ExposureResolution Get", "Not implemented");
                throw new ASCOM.PropertyNotImplementedException("ExposureResolution", false);
            }
        }

        public bool FastReadout
        {
            get
            {
                tl.LogMessage("FastReadout Get", "Not implemented");
                throw new ASCOM.PropertyNotImplementedException("FastReadout", false);
            }
            set
            {
                tl.LogMessage("FastReadout Set", "Not implemented");
                throw new ASCOM.PropertyNotImplementedException("FastReadout", true);
            }
        }

        public double FullWellCapacity
        {
            get
            {

                tl.LogMessage("FullWellCapacity Get", C_FullWellCapacity.ToString());
                return C_FullWellCapacity;
            }
        }

        public short Gain
        {
            get
            {
                tl.LogMessage("Gain Get", "Not implemented");
                throw new ASCOM.PropertyNotImplementedException("Gain", false);
            }
            set
            {
                tl.LogMessage("Gain Set", "Not implemented");
                throw new ASCOM.PropertyNotImplementedException("Gain", true);
            }
        }

        public short GainMax
        {
            get
            {
                tl.LogMessage("GainMax Get", "Not implemented");
                throw new ASCOM.PropertyNotImplementedException("GainMax", false);
            }
        }

        public short GainMin
        {
            get
            {
                tl.LogMessage("GainMin Get", "Not implemented");
                throw new ASCOM.PropertyNotImplementedException("GainMin", true);
            }
        }

        public ArrayList Gains
        {
            get
            {
                tl.LogMessage("Gains Get", "Not implemented");
                throw new ASCOM.PropertyNotImplementedException("Gains", true);
            }
        }

        public bool HasShutter
        {
            get
            {
                tl.LogMessage("HasShutter Get", C_HasShutter.ToString());
                return C_HasShutter;
            }
        }

        public double HeatSinkTemperature
        {
            get
            {
                tl.LogMessage("HeatSinkTemperature Get", C_HeatSinkTemperature.ToString());
                return C_HeatSinkTemperature;
            }
        }

        public object ImageArray
        {
            get
            {
                if (!C_Connected)
                {
                    throw new System.Exception("The method or operation is not implemented.");
                }

                // This blocks the caller until the exposure thread sets C_ImageReady. When no
                // exposure thread is running and no image is ready, because none was started or
                // it was aborted, no image will come. C_ImageReady is read again after IsAlive,
                // because the thread sets it just before it ends.
                while (!C_ImageReady)
                {
                    if ((thread == null || !thread.IsAlive) && !C_ImageReady)
                        throw new ASCOM.InvalidOperationException("Call to ImageArray when no image is ready!");
                    Thread.Sleep(20);
                }

                // Indexed [x, y], column first, to match NumX by NumY.
                int[,] C_ImageArray = new int[C_NumX, C_NumY];
                int LineSize = 0;
                // LineSize is the row width in pixels after horizontal binning, chosen by BinY:
                // 2048, 1024, 682 or 512. Any other BinY leaves it at 0.
                int Binning = C_BinY;
                int StartColumn = C_StandardStartX;
                if (Binning == 1)
                {
                    LineSize = 2048;
                }
                else if (Binning == 2)
                {
                    LineSize = 1024;
                }
                else if (Binning == 3)
                {
                    LineSize = 682;
                }
                else if (Binning == 4)
                {
                    LineSize = 512;
                }

                ulong ii = 0;
                ulong j = 0;

                // ii is the read cursor and j the write cursor, both starting after TopSkipPix * 2
                // leading bytes: 2,160 at 1x1 and 0 at the other bins.
                ii = (ulong)reg.TopSkipPix * 2;
                j = (ulong)reg.TopSkipPix * 2;

                long temp;
                // Bin 3 is read out with HBIN = 1 and VBIN = 3, so three horizontally adjacent
                // 16-bit samples arrive as 6 bytes and are summed here into one pixel. The sum is
                // written back into the same buffer at two bytes per pixel; because j never gets
                // ahead of ii, no source byte is overwritten before it is read. The packing is
                // done once per frame, so that a second read decodes the same image.
                if (Binning == 3 && !isBinPacked)
                {
                    // The loop bound is in source bytes: every row the camera delivered
                    // (reg.VerticalSize) * LineSize pixels * 6 bytes. For example, 500 rows * 682
                    // * 6 = 2,046,000 bytes, which is well inside the 15,000,000-byte ImgData
                    // buffer.
                    for (; ii < (ulong)reg.VerticalSize * (ulong)LineSize * 6; )
                    {
                        temp = ImgData[ii + 1] + ImgData[ii] * 256 + ImgData[ii + 3] + ImgData[ii + 2] * 256 + ImgData[ii + 5] + ImgData[ii + 4] * 256;
                        if (temp > C_MaxADU)
                        {
                            temp = C_MaxADU;
                        }
                        ImgData[j] = (byte)(temp / 256);
                        ImgData[j + 1] = (byte)(temp & 0xFF);
                        ii = ii + 6;
                        j = j + 2;
                    }

                }
                // With HBIN 2, each row arrives as 1024 samples, and pairs are summed into 512
                // pixels with the same clamp at C_MaxADU. The bound allows 4 source bytes per
                // output pixel: 375 * 512 * 4 = 768,000, the same as P_Size for a full bin-4
                // frame.
                if (Binning == 4 && !isBinPacked)
                {
                    for (; ii < (ulong)reg.VerticalSize * (ulong)LineSize * 4; )
                    {
                        temp = ImgData[ii + 1] + ImgData[ii] * 256 + ImgData[ii + 3] + ImgData[ii + 2] * 256;
                        if (temp > C_MaxADU)
                        {
                            temp = C_MaxADU;
                        }
                        ImgData[j] = (byte)(temp / 256);
                        ImgData[j + 1] = (byte)(temp & 0xFF);
                        ii = ii + 4;
                        j = j + 2;
                    }
                }
                // Set for every bin, so the flag also marks 1x1 and 2x2 frames as handled until
                // the next Download.
                isBinPacked = true;

                // Sub-frames start at row 0 because SKIP_TOP already dropped the rows above; full
                // frames skip C_StandardStartY rows here, for example 18 rows at 1x1 with
                // EffectiveAreaOnly.
                int StartRow;
                if (isSubFrame)
                {
                    StartRow = 0;
                }
                else
                {
                    StartRow = C_StandardStartY;
                }


                // The cursor goes back to just after the leading skip, and each skipped row is
                // LineSize * 2 bytes; packed bin-3 and bin-4 data uses the same two-byte stride.
                ii = (ulong)reg.TopSkipPix * 2;
                for (int i = 0; i < StartRow; i++)
                {
                    ii += (ulong)(LineSize * 2);
                }

                for (int i = 0; i < C_NumY; i++)
                {
                    // Each row is read as StartColumn pixels of left offset, then C_NumX pixels of
                    // image, then the rest of the stride, which is (LineSize - StartColumn - C_NumX)
                    // pixels. For example, at 1x1 with StartX 0 and NumX 2048, the skip after each
                    // row is 0.
                    ii += (ulong)(StartColumn * 2);
                    for (int k = 0; k < C_NumX; k++)
                    {
                        // Samples are read with the high byte first (ImgData[ii] * 256 +
                        // ImgData[ii + 1]).
                        C_ImageArray[k, i] = ImgData[ii + 1] + ImgData[ii] * 256;
                        ii += 2;

                    }
                    // This stays in step with the stride only while StartColumn + C_NumX <=
                    // LineSize. If StartX + NumX is larger than the row width, the skip is
                    // negative; the cast to ulong then wraps it, and the cursor moves far past the
                    // end of the buffer.
                    ii = ii + (ulong)((LineSize - StartColumn - C_NumX) * 2);
                }

                // Sub-frames have their first two and last two rows and their first and last
                // columns set to 0. This needs NumY of at least 2 and NumX of at least 1, or the
                // indexing throws.
                if(isSubFrame)
                {
                    for (int i = 0; i < C_NumX; i++)
                    {
                        C_ImageArray[i, 0] = 0;
                        C_ImageArray[i, 1] = 0;

                        C_ImageArray[i, C_NumY - 1] = 0;
                        C_ImageArray[i, C_NumY - 2] = 0;
                    }
                    for (int j1 = 0; j1 < C_NumY; j1++)
                    {
                        C_ImageArray[0, j1] = 0;
                        C_ImageArray[C_NumX - 1, j1] = 0;
                    }

                }

                return C_ImageArray;
            }
        }

        public object ImageArrayVariant
        {
            get
            {
                // The same frame as ImageArray gives.
                return ImageArray;
            }
        }

        /// <summary>
        /// Stays false from StartExposure until Exposure has finished downloading the frame.
        /// </summary>
        public bool ImageReady
        {
            get
            {
                tl.LogMessage("ImageReady Get", C_ImageReady.ToString());
                return C_ImageReady;
            }
        }

        public bool IsPulseGuiding
        {
            get
            {
                tl.LogMessage("IsPulseGuiding Get", false.ToString());
                return false;
            }
        }

        /// <summary>
        /// Reports the actual exposure duration in seconds (i.e. shutter open time).
        /// </summary>
        public double LastExposureDuration
        {
            get 
            {
                // Checks C_ImageReady, so a read between StartExposure and the end of the frame
                // throws even when an earlier frame exists.
                if (!C_ImageReady)
                {
                    tl.LogMessage("LastExposureDuration Get", "Throwing InvalidOperationException because of a call to LastExposureDuration before the first image has been taken!");
                    throw new ASCOM.InvalidOperationException("Call to LastExposureDuration before the first image has been taken!");
                }

                tl.LogMessage("LastExposureDuration Get", C_LastExposureDuration.ToString());
                // This is the requested Duration that StartExposure stored, not a measured time.
                return C_LastExposureDuration;
            
            }
        }

        public string LastExposureStartTime
        {
            get
            {
                if (!C_ImageReady)
                {
                    tl.LogMessage("LastExposureStartTime Get", "Throwing InvalidOperationException because of a call to LastExposureStartTime before the first image has been taken!");
                    throw new ASCOM.InvalidOperationException("Call to LastExposureStartTime before the first image has been taken!");
                }

                // exposureStart is the UTC time set in StartExposure, formatted here with no
                // time-zone suffix.
                C_LastExposureStartTime = exposureStart.ToString("yyyy-MM-ddTHH:mm:ss");
                tl.LogMessage("LastExposureStartTime Get", C_LastExposureStartTime);
                return C_LastExposureStartTime;
            }
        }

        public int MaxADU
        {
            get
            {
                tl.LogMessage("MaxADU Get", C_MaxADU.ToString());
                return C_MaxADU;
            }
        }

        public short MaxBinX
        {
            get
            {
                tl.LogMessage("MaxBinX Get", C_MaxBinX.ToString());
                return C_MaxBinX;
            }
        }

        public short MaxBinY
        {
            get
            {
                tl.LogMessage("MaxBinY Get", C_MaxBinY.ToString());
                return C_MaxBinY;
            }
        }

        /// <summary>
        /// No validation: ImageArray and Exposure use the value directly, and the sub-frame size
        /// arithmetic depends on it.
        /// </summary>
        public int NumX
        {
            get
            {
                tl.LogMessage("NumX Get", C_NumX.ToString());
                return C_NumX;
            }
            set
            {
                C_NumX = value;
                tl.LogMessage("NumX set", value.ToString());
            }
        }

        /// <summary>
        /// No validation; the sub-frame case of Exposure casts it to ushort for VerticalSize.
        /// </summary>
        public int NumY
        {
            get
            {
                tl.LogMessage("NumY Get", C_NumY.ToString());
                return C_NumY;
            }
            set
            {
                C_NumY = value;
                tl.LogMessage("NumY set", value.ToString());
            }
        }

        public short PercentCompleted
        {
            get
            {
                tl.LogMessage("PercentCompleted Get", "Not implemented");
                throw new ASCOM.PropertyNotImplementedException("PercentCompleted", false);
            }
        }

        public double PixelSizeX
        {
            get
            {
                tl.LogMessage("PixelSizeX Get", C_PixelSizeX.ToString());
                return C_PixelSizeX;
            }
        }

        public double PixelSizeY
        {
            get
            {
                tl.LogMessage("PixelSizeY Get", C_PixelSizeY.ToString());
                return C_PixelSizeY;
            }
        }

        public void PulseGuide(GuideDirections Direction, int Duration)
        {
            tl.LogMessage("PulseGuide", "Not implemented");
            throw new ASCOM.MethodNotImplementedException("PulseGuide");
        }

        public short ReadoutMode
        {
            get
            {
                // readoutMode is only stored and returned; Exposure takes its speed from
                // Common.C_ReadoutSpeed instead.
                if (IsConnected)
                {
                    if (readoutModes == null || readoutModes.Count < 1)
                    {
                        throw new ASCOM.PropertyNotImplementedException("ReadoutMode", false);
                    }
                    else
                    {

                        return readoutMode;
                    }
                }
                else
                {
                    throw new ASCOM.NotConnectedException("no camera connected");
                }


            }
            set
            {
                if (IsConnected)
                {
                    if (readoutModes == null || readoutModes.Count < 1)
                    {
                        throw new ASCOM.PropertyNotImplementedException("ReadoutMode", true);

                    }
                    else if (CanFastReadout) // can't set readout mode since single ready-only value
                    {
                        throw new ASCOM.PropertyNotImplementedException("ReadoutMode", true);
                    }
                    else
                    {
                        // With two modes, the valid range is 0 to 1.
                        if (value < 0 || value > readoutModes.Count - 1)
                        {
                            throw new ASCOM.InvalidValueException("ReadoutMode", value.ToString(System.Globalization.CultureInfo.InvariantCulture), "0 to " + (readoutModes.Count - 1));
                        }
                        else
                        {
                            readoutMode = value;
                        }
                    }
                }
                else
                {
                    throw new ASCOM.NotConnectedException("no camera connected");

                }
            }
        }

        /// <summary>
        /// Returns the list object itself, so a caller that changes it also changes what the
        /// ReadoutMode setter checks against.
        /// </summary>
        public ArrayList ReadoutModes
        {
            get
            {
                CheckConnected("ReadoutModes");
                return readoutModes;
            }
        }

        public string SensorName
        {
            get
            {
                tl.LogMessage("SensorName Get", "Not implemented");
                throw new ASCOM.PropertyNotImplementedException("SensorName", false);
            }
        }

        public SensorType SensorType
        {
            get
            {
                tl.LogMessage("SensorType Get", "Not implemented");
                throw new ASCOM.PropertyNotImplementedException("SensorType", false);
            }
        }

        /// <summary>
        /// The target is used on the next even CCDTemperature read while the cooler is on.
        /// </summary>
        public double SetCCDTemperature
        {
            get
            {
                tl.LogMessage("SetCCDTemperature Get", C_TargetTemp.ToString());
                return C_TargetTemp;
            }
            set
            {
                C_TargetTemp = value;
                tl.LogMessage("SetCCDTemperature Set", value.ToString());
            }
        }

        /// <summary>
        /// Runs on its own thread, started by Exposure. ImgData and Posi stay pinned for the whole
        /// read, and isBinPacked is cleared only after it, so the next ImageArray call repacks the
        /// new bytes.
        /// </summary>
        public void Download()
        {
            Dll.C_readUSB2B(reg.devname, P_Size, Total_P[0], ImgData, Posi);
            isBinPacked = false;
        }

        /// <summary>
        /// Waits with no timeout until the state is idle, so a call made during another frame
        /// blocks until that frame finishes. Does nothing when not connected.
        /// </summary>
        public void StartExposure(double Duration, bool Light)
        {

            if (C_Connected)
            {
                while (C_CameraState != CameraStates.cameraIdle)
                {
                    Thread.Sleep(10);
                }

                // The cast truncates: 2.5 s gives 2500 ms and 0.0255 s gives 25 ms.
                int Duration_ms = (int)(Duration * 1000);

                // ImageReady is cleared and the state moved off idle before the thread starts, so
                // ImageArray waits instead of returning the previous frame, and a second
                // StartExposure waits in the loop above.
                C_ImageReady = false;
                C_CameraState = CameraStates.cameraWaiting;
                exposureStart = DateTime.UtcNow;

                // The exposure runs on a new thread, so this method returns while the frame is
                // still being taken.
                thread = new Thread(() => Exposure(Duration_ms));
                thread.Start();

                C_LastExposureDuration = Duration;
            }
        }

        #endregion


        /// <summary>
        /// Returns true if there is a valid connection to the driver hardware
        /// </summary>
        private bool IsConnected
        {
            get
            {
                return C_Connected;

            }
        }

        /// <summary>
        /// Use this function to throw an exception if we aren't connected to the hardware
        /// </summary>
        /// <param name="message"></param>
        private void CheckConnected(string message)
        {
            if (!IsConnected)
            {
                throw new NotConnectedException(message);
            }
        }

        /// <summary>
        /// Read the device configuration from the ASCOM Profile store
        /// </summary>
        internal void ReadProfile()
        {
            using (ASCOM.Utilities.Profile driverProfile = new ASCOM.Utilities.Profile())
            {
                driverProfile.DeviceType = "Camera";
                traceState = Convert.ToBoolean(driverProfile.GetValue(s_csDriverID, traceStateProfileName, string.Empty, traceStateDefault));
                comPort = driverProfile.GetValue(s_csDriverID, comPortProfileName, string.Empty, comPortDefault);
            }
        }

        /// <summary>
        /// Write the device configuration to the  ASCOM  Profile store
        /// </summary>
        internal void WriteProfile()
        {
            using (Profile driverProfile = new Profile())
            {
                driverProfile.DeviceType = "Camera";
                driverProfile.WriteValue(s_csDriverID, traceStateProfileName, traceState.ToString());
                driverProfile.WriteValue(s_csDriverID, comPortProfileName, comPort.ToString());
            }
        }

        #region Private properties and methods

        /// <summary>
        /// Runs on the exposure thread. It builds the register block for the bin mode, sends it,
        /// starts the frame, times it, then downloads on a second thread and waits for that to end.
        /// It marks the camera idle and ImageReady at the end; C_CameraState moves from exposing
        /// through reading to downloading.
        /// </summary>
        public void Exposure(int Duration)  //单帧曝光
        {
            // Must run before the bin branches, which read C_StandardStartY; it is given C_BinX.
            ChangeStartValue(C_BinX);
            reg.devname = DevName;
            reg.Gain = Common.C_Gain;
            reg.Offset = Common.C_Offset;
            reg.Exptime = (uint)Duration;

            if (C_BinX == 1 && C_BinY == 1)  //像素1x1
            {
                // At 1x1, a frame at (0, 0) that is the full sensor size counts as full; any other
                // origin or size counts as a sub-frame. With EffectiveAreaOnly, 1940 by 1460 at
                // (0, 0) counts as full.
                if (C_StartX != 0 || C_StartY != 0 || C_NumX != C_CameraXSize || C_NumY != C_CameraYSize)
                {
                    isSubFrame = true;
                }
                else
                {
                    isSubFrame = false;
                }
                if (!isSubFrame)
                {
                    reg.LineSize = 2048;
                    reg.VerticalSize = 1500;


                    reg.SKIP_TOP = 0;
                    reg.SKIP_BOTTOM = 0;

                }
                else
                {
                    // For a sub-frame, SKIP_TOP and SKIP_BOTTOM leave only NumY rows; for example,
                    // NumY 500 with StandardStartY 100 gives SKIP_BOTTOM 1500 - 500 - 100 = 900.
                    // If NumY plus the start is over 1500, the negative result wraps when cast to
                    // ushort.
                    reg.LineSize = 2048;
                    reg.VerticalSize = (ushort)(C_NumY);

                    reg.SKIP_TOP = (ushort)C_StandardStartY;
                    reg.SKIP_BOTTOM = (ushort)(1500 - reg.VerticalSize - reg.SKIP_TOP);


                }
                reg.HBIN = 1;//象素合并倍数
                reg.VBIN = 1;
                P_Size = 49152;//数据包大小4096*12=49152
                reg.TopSkipPix = 1080;
            }
            else if (C_BinX == 2 && C_BinY == 2)
            {
                if (C_StartX != 0 || C_StartY != 0 || C_NumX != C_CameraXSize / 2 || C_NumY != C_CameraYSize / 2)
                {
                    isSubFrame = true;
                }
                else
                {
                    isSubFrame = false;
                }
                if (!isSubFrame)
                {
                    reg.LineSize = 1024;
                    reg.VerticalSize = 750;
                    reg.SKIP_TOP = 0;
                    reg.SKIP_BOTTOM = 0;
                }
                else
                {
                    reg.LineSize = 1024;
                    reg.VerticalSize = (ushort)(C_NumY);
                    reg.SKIP_TOP = (ushort)C_StandardStartY;
                    reg.SKIP_BOTTOM = (ushort)(750 - reg.VerticalSize - reg.SKIP_TOP);

                }
                reg.HBIN = 2;//象素合并倍数
                reg.VBIN = 2;
                P_Size = 10240;//数据包大小
                reg.TopSkipPix = 0;
            }
            else if (C_BinX == 3 && C_BinY == 3)
            {
                // The full-frame test uses integer division: 2048 / 3 = 682 and 1500 / 3 = 500.
                // Readout uses HBIN 1 and VBIN 3 with 2046 = 3 * 682 samples per row, which
                // ImageArray sums in threes.
                if (C_StartX != 0 || C_StartY != 0 || C_NumX != C_CameraXSize / 3 || C_NumY != C_CameraYSize / 3)
                {
                    isSubFrame = true;
                }
                else
                {
                    isSubFrame = false;
                }

                if (!isSubFrame)
                {
                    reg.LineSize = 2046;
                    reg.VerticalSize = 500;
                    reg.SKIP_TOP = 0;
                    reg.SKIP_BOTTOM = 0;

                }
                else
                {
                    reg.LineSize = 2046;
                    reg.VerticalSize = (ushort)(C_NumY);
                    reg.SKIP_TOP = (ushort)C_StandardStartY;
                    reg.SKIP_BOTTOM = (ushort)(500 - reg.VerticalSize - reg.SKIP_TOP);
                }
                reg.HBIN = 1;//象素合并倍数
                reg.VBIN = 3;
                P_Size = 4096;//数据包大小
                reg.TopSkipPix = 0;
            }
            else if (C_BinX == 4)
            {
                // Only BinX is tested here. Full frames use P_Size 768,000, and sub-frames 4096;
                // bin pairs that match no branch keep reg's size fields and P_Size from the
                // previous exposure.
                if (C_StartX != 0 || C_StartY != 0 || C_NumX != C_CameraXSize / 4 || C_NumY != C_CameraYSize / 4)
                {
                    isSubFrame = true;
                }
                else
                {
                    isSubFrame = false;
                }

                if (!isSubFrame)
                {
                    reg.LineSize = 1024;
                    reg.VerticalSize = 375;
                    reg.SKIP_TOP = 0;
                    reg.SKIP_BOTTOM = 0;
                    P_Size = 768000;//数据包大小
                }
                else
                {
                    reg.LineSize = 1024;
                    reg.VerticalSize = (ushort)(C_NumY);
                    reg.SKIP_TOP = (ushort)C_StandardStartY;
                    reg.SKIP_BOTTOM = (ushort)(375 - reg.SKIP_TOP - reg.VerticalSize);
                    P_Size = 4096;//数据包大小
                }
                reg.VBIN = 4;//象素合并倍数
                reg.HBIN = 2;
                reg.TopSkipPix = 0;
            }

            reg.AMPVOLTAGE = 1;
            reg.DownloadSpeed = Common.C_ReadoutSpeed;
            reg.LiveVideo_BeginLine = 0;
            reg.AnitInterlace = 0;
            reg.MultiFieldBIN = 0;
            reg.TgateMode = 0;
            reg.ShortExposure = 0;
            reg.VSUB = 0;
            reg.TransferBIT = 0;
            reg.TopSkipNull = 30;
            reg.MechanicalShutterMode = 0;
            reg.DownloadCloseTEC = 0;
            reg.SDRAM_MAXSIZE = 100;
            reg.ClockADJ = 0;
            // Above 30 ms, 30 is taken off before sending; for example, 2500 becomes 2470, and the
            // wait loop below also times 2470 ms. At 30 ms or less, ShortExposure is set and
            // Exptime is sent unchanged.
            if (reg.Exptime > 30)
            {
                reg.ShortExposure = 0;
                reg.Exptime = reg.Exptime - 30;
            }
            else
            {
                reg.ShortExposure = 1;
            }
            reg.ADCSEL = 0;
            reg.Trig = 0;
            if (C_Clamp == true)
            {
                reg.CLAMP = 1;
            }//是否钳位
            else
            {
                reg.CLAMP = 0;
            }
            reg.MotorHeating = 1;
            reg.WindowHeater = 1;
            // The register block has to go before beginVideo; this call also fills Total_P, which
            // Download and the progress bar read.
            Dll.C_sendRegisterQHYCCDOld(reg, P_Size, Total_P, PatchNumber);//更新寄存器配置的状态

            Dll.beginVideo(reg.devname);

            C_CameraState = CameraStates.cameraExposing;

            if (isShowProgressBar == false)
            {
                C_CameraState = CameraStates.cameraExposing;

                // Elapsed milliseconds come from DateTime.Now ticks divided by 10,000, the number
                // of ticks per millisecond, and are checked every 10 ms.
                DateTime currentTime = DateTime.Now;
                int tempTime = 0;
                while (tempTime < (int)(reg.Exptime) && onForceStop == false)
                {
                    Thread.Sleep(10);

                    DateTime nowTime = DateTime.Now;
                    tempTime = (int)((nowTime.Ticks - currentTime.Ticks) / 10000);
                }

                // Reading and download are set back to back, so the reading branches of
                // AbortExposure and StopExposure have only a short window.
                C_CameraState = CameraStates.cameraReading;   //停止曝光，开始读取图像

                onForceStop = false;

                C_CameraState = CameraStates.cameraDownload;
                threadDownload = new Thread(() => Download());      //读取图像
                threadDownload.Start();

                Posi[0] = 0;
                // ThreadState.Running is 0 and every other state flag is positive, so this loop
                // runs only while the download thread is in the plain Running state.
                while ((int)(threadDownload.ThreadState) <= 0)   //若下载图像的线程在运行
                {
                    Thread.Sleep(20);
                }
            }
            else
            {
                C_CameraState = CameraStates.cameraExposing;

                DateTime currentTime = DateTime.Now;
                int tempTime = 0;

                // The bars belong to the quick-settings window's thread, so each change is posted
                // to it with BeginInvoke, which never waits for that thread. The maximum is set to
                // 1 first, so that a zero-length exposure still fills the bar at the end and
                // setting Value = 0 is always valid.
                FS.BeginInvoke((MethodInvoker)delegate
                {
                    FS.progressBarExpTime.Maximum = 1;
                    FS.progressBarExpTime.Value = 0;
                });
                if (reg.Exptime > 0)  //在曝光时
                {
                    int expMaximum = (int)(reg.Exptime);
                    FS.BeginInvoke((MethodInvoker)delegate { FS.progressBarExpTime.Maximum = expMaximum; });
                    while (tempTime < (int)(reg.Exptime) && onForceStop == false)
                    {
                        Thread.Sleep(10);
                        // The value is copied into a new local each time round, so each posted
                        // delegate shows the time when it was posted.
                        int shownTime = tempTime;
                        FS.BeginInvoke((MethodInvoker)delegate { FS.progressBarExpTime.Value = shownTime; });

                        DateTime nowTime = DateTime.Now;
                        tempTime = (int)((nowTime.Ticks - currentTime.Ticks) / 10000);
                    }
                }
                FS.BeginInvoke((MethodInvoker)delegate { FS.progressBarExpTime.Value = FS.progressBarExpTime.Maximum; });  //进度条 达到最大值


                onForceStop = false;

                C_CameraState = CameraStates.cameraReading;   //停止曝光，开始读取图像

                FS.BeginInvoke((MethodInvoker)delegate
                {
                    FS.progressBarDownload.Value = 0;
                    FS.progressBarDownload.Maximum = 200;
                });

                C_CameraState = CameraStates.cameraDownload;
                threadDownload = new Thread(() => Download());      //读取图像
                threadDownload.Start();

                FS.BeginInvoke((MethodInvoker)delegate { FS.progressBarDownload.Value = 0; });
                // When Total_P[0] is 0, the download bar keeps the maximum of 200 set above.
                if (Total_P[0] > 0)
                {
                    int downloadMaximum = (int)Total_P[0];
                    FS.BeginInvoke((MethodInvoker)delegate { FS.progressBarDownload.Maximum = downloadMaximum; });
                }

                Posi[0] = 0;
                while ((int)(threadDownload.ThreadState) <= 0)   //若下载图像的线程在运行，则显示下载图像的进度条
                {
                    // Posi[0] is the pointer readUSB2B receives during the download; it is copied
                    // once per pass, and only values strictly between 0 and the bar's maximum are
                    // shown.
                    int temp = (int)Posi[0];
                    FS.BeginInvoke((MethodInvoker)delegate
                    {
                        if (temp > 0 && temp < FS.progressBarDownload.Maximum)
                        {
                            FS.progressBarDownload.Value = temp;
                        }
                    });
                    Thread.Sleep(10);
                }
                FS.BeginInvoke((MethodInvoker)delegate { FS.progressBarDownload.Value = FS.progressBarDownload.Maximum; });
            }

            // Setting the state to idle before ImageReady releases StartExposure's wait first.
            // ImageArray, meanwhile, waits on C_ImageReady, which is set before this thread ends.
            C_CameraState = CameraStates.cameraIdle;
            C_ImageReady = true;

        }

        /// <summary>
        /// No range check; Exposure and ImageArray use C_StartX only after ChangeStartValue adds
        /// any offset.
        /// </summary>
        public int StartX
        {
            get
            {
                if (!C_Connected)
                    throw new System.Exception("The method or operation is not implemented.");

                tl.LogMessage("StartX Get", C_StartX.ToString());
                return C_StartX;
            }
            set
            {
                if (!C_Connected)
                    throw new System.Exception("The method or operation is not implemented.");
                C_StartX = value;
                tl.LogMessage("StartX Set", value.ToString());
            }
        }

        public int StartY
        {
            get
            {
                if (!C_Connected)
                    throw new System.Exception("The method or operation is not implemented.");
                tl.LogMessage("StartY Get", C_StartY.ToString());
                return C_StartY;
            }
            set
            {
                if (!C_Connected)
                    throw new System.Exception("The method or operation is not implemented.");

                C_StartY = value;
                tl.LogMessage("StartY set", value.ToString());
            }
        }

        /// <summary>
        /// Adds fixed per-bin offsets only when EffectiveAreaOnly is on; for example, at bin 2,
        /// StartX 0 and StartY 0 become 30 and 10. A bin outside 1 to 4 leaves the previous origin.
        /// </summary>
        public void ChangeStartValue(int Binning)
        {
            if (C_ShowEffArea == false)
            {
                C_StandardStartX = C_StartX;
                C_StandardStartY = C_StartY;
            }
            else
            {
                if (Binning == 1)
                {
                    C_StandardStartX = C_StartX + 50;
                    C_StandardStartY = C_StartY + 18;
                }
                else if (Binning == 2)
                {
                    C_StandardStartX = C_StartX + 30;
                    C_StandardStartY = C_StartY + 10;
                }
                else if (Binning == 3)
                {
                    C_StandardStartX = C_StartX + 17;
                    C_StandardStartY = C_StartY + 7;
                }
                else if (Binning == 4)
                {
                    C_StandardStartX = C_StartX + 14;
                    C_StandardStartY = C_StartY + 6;
                }
            }
        }

        /// <summary>
        /// Ends Exposure's timing loop early and tells the DLL to stop; unlike AbortExposure, the
        /// frame is still downloaded and ImageReady is set.
        /// </summary>
        public void StopExposure()
        {
            tl.LogMessage("StopExposure", "Stop Exposure");

            if (C_CameraState == CameraStates.cameraExposing)
            {
                onForceStop = true;
                Dll.sendForceStop(DevName);
            }
            else if (C_CameraState == CameraStates.cameraReading)
            {
                C_CameraState = CameraStates.cameraWaiting;
            }

        }


        #endregion
    }
}
