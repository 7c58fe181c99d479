/*
 * Gathers the shared device enums and one delegate: serial modes, trigger bit fields, WiFi and
 * reaction states, waveform kinds, timer modes, edges and states, and watchdog modes. Some enums
 * are bit fields whose members overlap, so values must be combined and tested as numbers rather
 * than as distinct names.
 */
using System;

namespace WELVAVEX.Api
{
  public enum Pids
  {
                                  // CASSYs
    CASSY               = 0x1000,   // 4096
    CASSY2              = 0x1001,   // 4097
    PocketCASSY         = 0x1010,   // 4112
    PocketCASSY2        = 0x1011,   // 4113
    PocketBattery       = 0x1012,   // 4114
    MobileCASSY         = 0x1020,   // 4128
    MobileCASSY2        = 0x1021,   // 4129
    MicroCASSYVoltage   = 0x1031,   // 4145
    MicroCASSYCurrent   = 0x1032,   // 4146
    MicroCASSYTime      = 0x1033,   // 4147
    MicroCASSYTemperature = 0x1035, // 4149
    MicroCASSYPH        = 0x1038,   // 4152
    Jwm                 = 0x1080,   // 4224
    DmmP                = 0x1081,   // 4225
    UmiP                = 0x1090,   // 4240
    UmiC                = 0x10a0,   // 4256
    UmiB                = 0x10b0,   // 4272
    XRay                = 0x1100,   // 4352
    XRay2               = 0x1101,   // 4353
    XRayCT              = 0x1110,   // 4368
                                  // Nodes
    VideoCom            = 0x1200, // 4608
    Motor               = 0x1210, // 4624
                                  // Lab@Home
    Com3Lab             = 0x2000, // 8192
    TelePort            = 0x2010, // 8208
    NetworkAnalyser     = 0x2020, // 8224
    PowerControl        = 0x2030, // 8240
    MachineTest         = 0x2040, // 8256
    MostAnalyser        = 0x2050, // 8272
    MostAnalyser2       = 0x2051, // 8273
    AbsEsp              = 0x2060, // 8288
    AutoDatabus         = 0x2070, // 8304
    Mct                 = 0x2080, // 8320
    Hybrid              = 0x2090, // 8336
    HeatControl         = 0x20a0, // 8352

    None = 0,
  }

  /// <summary>
  /// The values are not contiguous (0, 1, 4, 5, 8, 16); the two SPI members carry their word width
  /// in bits, 8 and 16.
  /// </summary>
  public enum SerialMode
  {
    None            = 0,
    Pca9536         = 1,
    Mcp4725Volatile = 4,
    Mcp4725Persistent = 5,
    Spi8Bits        = 8,
    Spi16Bits       = 16,
  }

  /// <summary>
  /// Members overlap: EdgeMask equals Rising, TG = FA | FB = 6, SensorB = 8 | 2, EA = 8 | 4, EB =
  /// 14, InputA = 24, InputB = 26 and InputMask = 30. Because SensorB contains the FA bit,
  /// HasFlag(FA) is true for SensorB, so the input source should be read as (value &amp; InputMask)
  /// compared with InputA, InputB and so on; for example InputB &amp; InputMask gives 26.
  /// </summary>
  [Flags]
  public enum TriggerBits
  {
    None        = 0x00,
    Rising      =    1,
    EdgeMask    =    1,
    FA          =    2,
    FB          =    4,
    TG          =    2 | 4,
    SensorA     =    8,
    SensorB     =   10,
    EA          =   12,
    EB          = 2+12,
    InputA      = 16+8,
    InputB      = 16+10,
    InputMask   = 16+8+2+4,
    SetTG2      = 0x20,
    /// <summary>
    /// SetTG (0x30) contains the SetTG2 bit 0x20 and the bit 0x10 that InputMask also covers, so a
    /// value carrying SetTG leaves 16 after masking with InputMask.
    /// </summary>
    SetTG       = 0x30,
    TrigAsSensor = 0x40,
    SetRelay    = 0x40, // = TrigAsSensor
    SetSource   = 0x80,
    UipScope    = 0x80, // = SetSource
    WaitSync    = 0x100,
    WaitChan1   = 0x200,
    WaitChan2   = 0x400,
  }

  public enum WiFiMode
  {
    Off = 0,
    AP = 1,
    Sta = 2,
    Wps = 3,
  }

  public enum WiFiBatchStatus
  {
    None = 0,
    Starting = 1,
    Running = 2,
    Error = 3,
    OK = 4,
    OtaRequested = 5,
    OtaError = 6,
    OtaFactoryReset = 7,
    OtaOK  = 8,
  }

  public enum ReactionStates
  {
    TimeValid         = 0,
    HandWaiting       = 1,
    FootWaiting       = 2,
    HandRedSignal     = 3,
    HandGreenSignal   = 4,
    HandYellowSignal  = 5,
    FootSignal        = 6,
  }

  /// <summary>
  /// Only DC is given a number, so the rest count up from it: Sin = 1 through User = 6 and Invalid
  /// = 7; inserting a member shifts all later values.
  /// </summary>
  public enum Waveforms
  {
    DC = 0,
    Sin,
    SqrSym,
    SqrAsym,
    TriSym,
    TriAsym,
    User,
    Invalid,
  }

  public enum TimerModes
  {
    Off       = 0,
    Counter   = 1,
    Bmw       = 2,
    Recorder  = 3,
    RecorderE = 4,
    RecorderF = 5,
    Mca       = 6,
    McaCoincidence = 7,
    RecorderUS= 8,
    Can       = 9,
    Lin       = 10,
    RotMot    = 11,
    GMCoincidence = 12,
  }

  public enum TimerEdges
  {
    Off     = 0,
    Rising  = 1,
    Falling = 2,
    Both    = 3,
  }

  /// <summary>
  /// Not marked Flags, but built as bits: Run is 0 with no bits set, Stopped = 3 covers both stop
  /// kinds, so (state &amp; Stopped) != 0 detects either one.
  /// </summary>
  public enum TimerStates
  {
    Run       = 0,
    EStopped  = 1,
    FStopped  = 2,
    Stopped   = EStopped | FStopped,
    Invalid   = 4,
    Waiting   = 8,
    Disabled  = 16,
  }

  public enum Watchdog
  {
    Off       = 0,
    On        = 1,
    SelfTest  = 2,
  }

  /// <summary>
  /// Signature for reading one calculated quantity of the given input type from an AnsiStreamReader
  /// and writing it to a TextWriter, with a Poisson source index and gate time passed along.
  /// </summary>
  public delegate void ReadCalculatedQuantity(int inputType, AnsiStreamReader reader, System.IO.TextWriter writer, int poissonSourceIndex, double poissonGateTime);
}
