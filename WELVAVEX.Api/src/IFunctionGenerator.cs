using System;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Definiert ein Interface für den Signal-Generator-Setting eines Gerätes
    /// </summary>
    public interface IFunctionGenerator
    {
        /// <summary>
        /// Liefert bzw. legt den Status des FunctionGenerators (Firmware usw.) fest.
        /// </summary>
        FunctionGeneratorInitStates FunctionGeneratorInitStatus { get; set; }

        /// <summary>
        /// Liefert den Ausgabe-Status des FunctionGenerators.
        /// </summary>
        FunctionGeneratorStates FunctionGeneratorStatus { get; }

        /// <summary>
        /// Liefert den Zählerwert
        /// </summary>
        int FunctionGeneratorCounter { get; }

        /// <summary>
        /// Legt den DAC mit den daten fest.
        /// </summary>
        /// <param name="xy"> Funktionsgenerator 1 oder 2. Auf z.B. Pasco CI-6556A: 0 = Günstig; 1 = Weit entfernt </param>
        /// <param name="range">Legt die Ausgabe-Tragenheit in welche die DAC-Werte umgerechnet werden sollen.</param>
        /// <param name="value">Der Wert zwichen Maximale-Negative-Ausgabe und Maximale-Positive-Ausgabe</param>
        void SetDac(int xy, CASSYRanges range, int value);
        /// <summary>
        /// Liefert den Wert des Funktionsgenerators
        /// </summary>
        /// <param name="xy"> Funktionsgenerator 1 oder 2. Auf z.B. Pasco CI-6556A: 0 = Günstig; 1 = Weit entfernt </param>
        /// <param name="range">Legt die Ausgabe-Tragenheit des zurükgelieferten Wertes fest.</param>
        double GetOutput(int xy, CASSYRanges range);

        /// <summary>
        /// Setzt einen Wert am Signal-Generator
        /// </summary>
        /// <param name="xy">Funktionsgenerator 1 oder 2. Auf z.B. Pasco CI-6556A: 0 = Günstig; 1 = Weit entfernt </param>
        void SetOutput(int xy, CASSYRanges range, double value);

        /// <summary>
        /// Liefert die Minimale oder Maximale negative Ausgabe des Signal-Generators zurück
        /// </summary>
        /// <param name="xy">Funktionsgenerator 1 oder 2. Auf z.B. Pasco CI-6556A: 0 = Günstig; 1 = Weit entfernt </param>
        double GetMinLimit(int xy, CASSYRanges range);

        /// <summary>
        /// Liefert die Minimale oder Maximale positive Ausgabe des Signal-Generators zurück
        /// </summary>
        /// <param name="xy">Funktionsgenerator 1 oder 2. Auf z.B. Pasco CI-6556A: 0 = Günstig; 1 = Weit entfernt </param>
        double GetMaxLimit(int xy, CASSYRanges range);

        /// <summary>
        /// Setzt max und min Werte des Signal-Generators
        /// </summary>
        /// <param name="xy">Funktionsgenerator 1 oder 2. Auf z.B. Pasco CI-6556A: 0 = Günstig; 1 = Weit entfernt </param>
        void SetLimits(int xy, CASSYRanges range, double min, double max);

        /// <summary>
        /// Legt die Optionen des Generators fest
        /// </summary>
        /// <param name="waveform">Signalform: Sinus, Sägezahn, Dreieck, Rechteck oder User</param>
        /// <param name="frequency">Frequenz</param>
        /// <param name="amplitude">Amplitude in % zum Max der Ausgabespannung</param>
        /// <param name="offset">Offset in % zum Max der Ausgabespannung</param>
        /// <param name="ratio">Wenn Rechteck-Signal, dann das Puls/Pause-Verhältnis in Promille (0% - 99.9%)</param>
        void InitFunctionGenerator(Waveforms waveform, double frequency, int amplitude, int offset, int ratio);

        /// <summary>
        /// Schickt das Wellenform-Array an den Signal-Generator
        /// </summary>
        /// <returns>Die Anzahl der Werte die tatsächlich geschickt wurden</returns>
        int SendWaveformArray(short[] waveArray);

		/// <summary>
		/// Startet den Signal-Generator.
		/// </summary>
		/// <param name="all">Falls true, wird der Signal-Generator der zweiten Seite auch mitgestartet</param>
		void StartFunctionGenerator(bool all);
		/// <summary>
		/// Stoppt den Signal-Generator
		/// </summary>
        /// <param name="all">Falls true, wird der Signal-Generator der zweiten Seite auch mitgestoppt</param>
		void StopFunctionGenerator(bool all);
    }
}
