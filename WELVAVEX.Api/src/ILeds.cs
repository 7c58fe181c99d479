using System;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Definiert ein Interface für Einstellungen an den LEDs eines Gerätes.
    /// </summary>
    public interface ILeds
    {
        /// <summary>
        /// Gets or sets the visibiliy of the leds.
        /// </summary>
        bool LedsVisible { get; set; }

        /// <summary>
        /// Gets or sets the LedScheme to one of the commonly used led schemes.
        /// </summary>
        LedScheme LedScheme { get; set; }

        /// <summary>
        /// Gets or sets the brightness of the LEDs. The value must be between 0 and 1.
        /// </summary>
        double LedBrightness { get; set; }

        /// <summary>
        /// Ohne mit der Software zu verbunden, gibt diese Funktion an, wie viele Sensorboxen kompatibel mit dem Gerät sein wollen.
        /// </summary>
        /// <param name="ab">A- oder B-Seite</param>
        /// <param name="expectedSensorBox">Anzahl der Sensorboxen, die das Gerät unterstützen soll</param>
        int GetSensorBox(int ab, int expectedSensorBox);

        /// <summary>
        /// Löst das ConfigChanged-Event aus.
        /// </summary>
        event EventHandler ConfigChanged;
    }
}
