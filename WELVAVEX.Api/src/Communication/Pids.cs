/*
 * Assigns each supported device a numeric product ID, grouped by range: 0x10xx and 0x11xx for the
 * CASSY-family units, 0x12xx for nodes and 0x20xx for the Lab@Home devices.
 */
namespace WELVAVEX.Api.Communication
{
  /// <summary>
  /// Repeats the product IDs of the WELVAVEX.Api enum under another namespace; keep both lists in
  /// step, since code that casts between them depends on equal numbers.
  /// </summary>
  public enum Pids
  {
                          // CASSYs
    CASSY               = 0x1000,   // 4096
    /// <summary>
    /// Each second-generation name (CASSY2, PocketCASSY2, MobileCASSY2, XRay2, MostAnalyser2) sits
    /// exactly one above the value of its base name, here 0x1000 + 1.
    /// </summary>
    CASSY2              = 0x1001,   // 4097
    PocketCASSY         = 0x1010,   // 4112
    PocketCASSY2        = 0x1011,   // 4113
    PocketBattery       = 0x1012,   // 4114
    MobileCASSY         = 0x1020,   // 4128
    MobileCASSY2        = 0x1021,   // 4129
    /// <summary>
    /// The MicroCASSY IDs are not contiguous (0x1031, 0x1032, 0x1033, 0x1035, 0x1038), so they
    /// cannot be enumerated by counting up from the first one.
    /// </summary>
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
    VideoCom            = 0x1200,   // 4608
    Motor               = 0x1210,   // 4624
                                    // Lab@Home
    Com3Lab             = 0x2000,   // 8192
    TelePort            = 0x2010,   // 8208
    NetworkAnalyser     = 0x2020,   // 8224
    PowerControl        = 0x2030,   // 8240
    MachineTest         = 0x2040,   // 8256
    MostAnalyser        = 0x2050,   // 8272
    MostAnalyser2       = 0x2051,   // 8273
    AbsEsp              = 0x2060,   // 8288
    AutoDatabus         = 0x2070,   // 8304
    Mct                 = 0x2080,   // 8320
    Hybrid              = 0x2090,   // 8336
    HeatControl         = 0x20a0,   // 8352

    /// <summary>
    /// None is declared last but has the value 0, so a default or unset Pids value reads as None
    /// and matches none of the device IDs.
    /// </summary>
    None = 0,
  }
}
