/*
 * Lists CASSY device types, each value equal to the device's CassyId as its summary states; for
 * example, Display = 0x0B is id 11. The ids are sparse, running from 1 up to 776
 * (Photometer6673493), and the upper ones step by four, as in Ascii 256, Balance 260 and Irpd 264.
 * The last two are written in decimal rather than hex. Unknown = -1 lies outside every id, while
 * None = 0 is id 0. Casting a raw id that has no member gives an unnamed enum value, not Unknown,
 * and Enum.IsDefined returns false for it.
 */
namespace WELVAVEX.Api
{
    /// <summary>
    /// Beschreibt die Typen von CASSY-Geräten
    /// </summary>
    public enum CASSYTypes
    {
        /// <summary>
        /// Unbekantes Gerät
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// CassyId = 0
        /// </summary>
        None = 0,
        /// <summary>
        /// CassyId = 1
        /// </summary>
        Sensor = 0x1,
        /// <summary>
        /// CassyId = 2
        /// </summary>
        Power = 0x2,
        /// <summary>
        /// CassyId = 3
        /// </summary>
        Sensor2 = 0x03,
        /// <summary>
        /// CassyId = 7
        /// </summary>
        Profi = 0x7,
        /// <summary>
        /// CassyId = 11
        /// </summary>
        Display = 0x0B,
        /// <summary>
        /// CassyId = 12
        /// </summary>
        Mobile = 0x0C,
        /// <summary>
        /// CassyId = 13
        /// </summary>
        Pocket = 0x0D,
        /// <summary>
        /// CassyId = 14
        /// </summary>
        NetAna = 0x0E,
        /// <summary>
        /// CassyId = 16
        /// </summary>
        MicroVoltage = 0x10,
        /// <summary>
        /// CassyId = 17
        /// </summary>
        MicroCurrent = 0x11,
        /// <summary>
        /// CassyId = 20
        /// </summary>
        MicroTemperature = 0x14,
        /// <summary>
        /// CassyId = 23
        /// </summary>
        MicroPH = 0x17,
        /// <summary>
        /// CassyId = 28
        /// </summary>
        Mobile2 = 0x1C,
        /// <summary>
        /// CassyId = 29
        /// </summary>
        Pocket2 = 0x1D,
        /// <summary>
        /// CassyId = 30
        /// </summary>
        PocketBattery = 0x1E,
        /// <summary>
        /// CassyId = 31
        /// </summary>
        WiFiAdapter = 0x1F,
        /// <summary>
        /// CassyId = 32
        /// </summary>
        Jwm = 0x20,
        /// <summary>
        /// CassyId = 33
        /// </summary>
        UmiP = 0x21,
        /// <summary>
        /// CassyId = 34
        /// </summary>
        UmiC = 0x22,
        /// <summary>
        /// CassyId = 35
        /// </summary>
        UmiB = 0x23,
        /// <summary>
        /// CassyId 36 (0x24), directly after UmiB (35); the next id, XRay, jumps to 48.
        /// </summary>
        CassyLink = 0x24,
        /// <summary>
        /// CassyId = 48
        /// </summary>
        XRay = 0x30,
        /// <summary>
        /// CassyId = 49
        /// </summary>
        XRay2 = 0x31,
        /// <summary>
        /// CassyId = 256
        /// </summary>
        Ascii = 0x100,
        /// <summary>
        /// CassyId = 260
        /// </summary>
        Balance = 0x104,
        /// <summary>
        /// CassyId = 264
        /// </summary>
        Irpd = 0x108,
        /// <summary>
        /// CassyId = 384
        /// </summary>
        VideoCom = 0x180,
        /// <summary>
        /// CassyId = 512
        /// </summary>
        Mfa2001 = 0x200,
        /// <summary>
        /// CassyId = 516
        /// </summary>
        RotatingAntennaPlatform = 0x204,
        /// <summary>
        /// CassyId = 768
        /// </summary>
        TempLogger = 0x300,
        /// <summary>
        /// CassyId = 772
        /// </summary>
        Photometer6673491 = 772,
        /// <summary>
        /// CassyId = 776
        /// </summary>
        Photometer6673493 = 776
    }
}
