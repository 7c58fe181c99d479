using System;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Definiert ein Interface für Firmware-Informationen eines Gerätes
    /// </summary>
    public interface IFirmware
    {
        /// <summary>
        /// Liefert einen Wert der angibt, ob das Gerät aktuell verwendet werden kann.
        /// </summary>
        bool Valid { get; }
        /// <summary>
        /// Liefert einen Wert der angibt, ob das Gerät aktuell geöffnet ist.
        /// </summary>
        bool IsOpen { get; }
        /// <summary>
        /// Liefert einen Wert der angibt, ob die PowerGood-LED am Gerät leuchtet
        /// </summary>
        bool PowerGood { get; }
        /// <summary>
        /// Gibt an ob das Gerät angeschlossene Sensor-Boxen angeschlossen hat (Weiss) (Gilt nur für Mobile, wenn nicht Expert-Messplatz)
        /// </summary>
        bool I2CSensorBoxes { get; set; }
        /// <summary>
        /// Liefert die Herstellungs-ID der Hardware
        /// </summary>
        Pids Pid { get; }
        /// <summary>
        /// Liefert den Typ des Gerätes
        /// </summary>
        CASSYTypes CASSYType { get; }

        /// <summary>
        /// Liefert den Typen im Bezug auf die Geräteklasse wie CASSY-Geräte verschiedene Typen haben
        /// </summary>
        CASSYTypes CASSYClassType { get; }

        /// <summary>
        /// Liefert die HardwareVersion des Geräts
        /// </summary>
        int HardwareVersion { get; }
        /// <summary>
        /// Liefert die FirmwareVersion des Geräts
        /// </summary>
        int FirmwareVersion { get; }
        /// <summary>
        /// Liefert die RomVersion (Resistante Flashmemory Version?) des Geräts
        /// </summary>
        int RomVersion { get; }
        /// <summary>
        /// Liefert den Bootloader-Zustand der letzten Firmware.
        /// </summary>
        FirmwareStates FirmwareStatus { get; set; }
        /// <summary>
        /// Löst das ConfigChanged-Event aus.
        /// </summary>
        event EventHandler ConfigChanged;
    }
}
