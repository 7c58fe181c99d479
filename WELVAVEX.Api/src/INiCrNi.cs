using WELVAVEX.Api.IOs;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Gibt an ob Quantitäten dieses Geräts direkt Temperaturen liefern können
    /// </summary>
    public interface INiCrNi
    {
        /// <summary>
        /// Liefert die Temperatur anhand der NTC-Daten (6521 013)
        /// </summary>
        double NtcTemperature { get; }

        /// <summary>
        /// Liefert die Temperatur anhand der NiCrNi-Daten (6521 005) gegen ein hohes Temperatur-Level
        /// </summary>
        double NiCrNiHighTemperature { get; }

        /// <summary>
        /// Liefert die Temperatur anhand der NiCrNi-Daten (6521 005) gegen ein niedriges Temperatur-Level
        /// </summary>
        double NiCrNiLowTemperature { get; }
    }
}
