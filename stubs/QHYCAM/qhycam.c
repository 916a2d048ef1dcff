/*
 * Stand-in for QHYCAM.dll and the camera behind it (see README): it simulates one
 * camera, QUANETIX-0, with a 2048x1500 sensor, a cooler and a CFW9 filter wheel, so that
 * the driver runs without the device. Only the functions that Camera.cs calls are here.
 * The build compiles it with gcc into libQHYCAM.so, which Mono loads for "QHYCAM.dll".
 */
#include <stdio.h>
#include <stdlib.h>
#include <unistd.h>

/* Field for field the CCDREG struct of Camera.cs, as the marshaller lays it out. */
typedef struct
{
    char *devname;
    unsigned char Gain;
    unsigned char Offset;
    unsigned int Exptime;
    unsigned char HBIN;
    unsigned char VBIN;
    unsigned short LineSize;
    unsigned short VerticalSize;
    unsigned short SKIP_TOP;
    unsigned short SKIP_BOTTOM;
    unsigned short LiveVideo_BeginLine;
    unsigned short AnitInterlace;
    unsigned char MultiFieldBIN;
    unsigned char AMPVOLTAGE;
    unsigned char DownloadSpeed;
    unsigned char TgateMode;
    unsigned char ShortExposure;
    unsigned char VSUB;
    unsigned char CLAMP;
    unsigned char TransferBIT;
    unsigned char TopSkipNull;
    unsigned short TopSkipPix;
    unsigned char MechanicalShutterMode;
    unsigned char DownloadCloseTEC;
    unsigned char SDRAM_MAXSIZE;
    unsigned short ClockADJ;
    unsigned char Trig;
    unsigned char MotorHeating;
    unsigned char WindowHeater;
    unsigned char ADCSEL;
} CCDREG;

#define SENSOR_WIDTH 2048
#define SENSOR_HEIGHT 1500
#define AMBIENT 25.0

static CCDREG reg;
static double sensorTemp = AMBIENT;
static unsigned char pwm;
static int wheelPosition;

/* The value that sensor pixel (x, y) reads with the registers in force. */
static unsigned int sensor_pixel(int x, int y)
{
    return reg.Offset + reg.Gain + (x + y) % 256 + reg.Exptime / 10;
}

/* One step of the sensor's temperature towards where the PWM holds it: 40 degrees below
   ambient at full drive, ambient with the cooler off. */
static void thermal_step(void)
{
    double settled = AMBIENT - 40.0 * pwm / 255.0;
    sensorTemp += (settled - sensorTemp) * 0.2;
}

unsigned char openCamera(char *devname)
{
    return getenv("QHYCAM_ABSENT") ? 0 : 1;
}

unsigned char closeCamera(char *devname)
{
    return 1;
}

void getCameraCode(char *devname, unsigned char *buffer)
{
    buffer[0] = 0x23;
    buffer[1] = 0;
    buffer[2] = 5;
}

void sendRegisterQHYCCDOld(CCDREG r, unsigned int P_Size, unsigned int *Total_P, unsigned int *PatchNumber)
{
    unsigned long bytes = 2UL * (r.TopSkipPix + (unsigned long)r.LineSize * r.VerticalSize);
    reg = r;
    reg.devname = NULL;
    *Total_P = P_Size ? (bytes + P_Size - 1) / P_Size : 0;
}

void beginVideo(char *devname)
{
}

void sendForceStop(char *devname)
{
}

void sendAbortCapture(char *devname)
{
}

/* Writes the frame: TopSkipPix empty pixels, then VerticalSize rows of LineSize samples,
   high byte first, each the capped sum of the HBIN x VBIN sensor pixels it covers. */
unsigned char readUSB2B(char *devname, unsigned int P_size, unsigned int Total_P, unsigned char *ImgData, unsigned int *Posi)
{
    unsigned long at, packets = 0;
    int row, col, dx, dy;

    for (at = 0; at < 2UL * reg.TopSkipPix; at++)
        ImgData[at] = 0;
    for (row = 0; row < reg.VerticalSize; row++)
    {
        for (col = 0; col < reg.LineSize; col++)
        {
            unsigned long sum = 0;
            for (dy = 0; dy < reg.VBIN; dy++)
                for (dx = 0; dx < reg.HBIN; dx++)
                    sum += sensor_pixel(col * reg.HBIN + dx, (reg.SKIP_TOP + row) * reg.VBIN + dy);
            if (sum > 65535)
                sum = 65535;
            ImgData[at++] = sum >> 8;
            ImgData[at++] = sum & 0xFF;
        }
        while (packets < Total_P && (packets + 1) * P_size <= at)
        {
            Posi[0] = ++packets;
            usleep(1000);
        }
    }
    Posi[0] = Total_P;
    return 1;
}

void TempControl(char *devname, double targetTemp, unsigned char maxPWM, double *currentTemp, unsigned char *currentPWM)
{
    double drive = (sensorTemp - targetTemp) * 60.0;
    pwm = drive < 0 ? 0 : drive > maxPWM ? maxPWM : (unsigned char)drive;
    thermal_step();
    *currentTemp = sensorTemp;
    *currentPWM = pwm;
}

void setDC201FromInterrupt(char *devname, unsigned char PWM, unsigned char FAN)
{
    pwm = PWM;
    thermal_step();
}

/* The sensor's reading, in units of 1.024 mV, of a diode at 1000 mV + 10 mV per degree. */
short getDC201FromInterrupt(char *devname)
{
    return (short)((1000.0 + 10.0 * sensorTemp) / 1.024 + 0.5);
}

double mVToDegree(double V)
{
    return (V - 1000.0) / 10.0;
}

/* Request 193 moves the filter wheel to data[0]. */
unsigned char vendTXD(char *devname, unsigned char req, unsigned char length, unsigned char *data)
{
    if (req == 193)
    {
        wheelPosition = data[0];
        fprintf(stderr, "CFW9: filter wheel moved to position %d\n", wheelPosition);
    }
    return 1;
}

/* Not in QHYCAM.dll: where the wheel stands, for the filter wheel's test alone. */
int filterWheelPosition(void)
{
    return wheelPosition;
}
