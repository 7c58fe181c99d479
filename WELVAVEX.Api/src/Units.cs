/*
 * Supplies unit symbols and SI prefixes as strings in an English-style or a Russian spelling,
 * chosen by the language of a culture held in a static field, and derives prefix ratios between
 * two unit strings. Every property hands both spellings to GetUnit, which picks one from
 * destCulture. GetPrefixes and GetUnits gather those properties into lists whose order does not
 * depend on the culture. TranslateUnit relies on that order: it briefly swaps destCulture, builds
 * both lists in two cultures, pairs them index by index into a cached lookup, and then restores
 * the field. GetUnitFactor and IsSameBaseUnit both build on GetBaseUnit, which treats a
 * one-character leading difference as an SI prefix.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Список нормированных единиц измерения.
    /// Класс называется Units, а не Unit, чтобы в коде можно было писать WELVAVEX.Api.Unit.Second.
    /// Иначе .NET выдает ошибку, что Unit - пространство имен, а не класс
    /// </summary>
    public static class Units
    {
        /// <summary>
        /// Set once, from the UI culture at type initialisation. TranslateUnit changes it only for
        /// the time it takes to build the target-culture lists, then restores it, so every property
        /// reads this culture.
        /// </summary>
        private static CultureInfo destCulture = CultureInfo.CurrentUICulture;
        /// <summary>
        /// The culture the cached lookup lists were built for. It stays null until the first
        /// TranslateUnit call, and a call with a culture of a different Name rebuilds the cache.
        /// </summary>
        private static CultureInfo sourceCulture;
        /// <summary>
        /// Parallel to destUnits: the entry at index i is a prefixed unit spelled in the cached
        /// culture, and destUnits[i] is the same prefixed unit spelled in destCulture.
        /// </summary>
        private static List<string> sourceUnits = new List<string>();
        private static List<string> destUnits = new List<string>();

        /// <summary>
        /// An empty string in both spellings, so GetPrefixes can pair every bare unit with "no
        /// prefix".
        /// </summary>
        public static string None { get { return GetUnit("", ""); } }
        public static string Nano { get { return GetUnit("n", "н"); } }
        public static string Micro { get { return GetUnit("µ", "µ"); } }
        public static string Milli { get { return GetUnit("m", "м"); } }
        public static string Centi { get { return GetUnit("c", "с"); } }
        /// <summary>
        /// Its spellings coincide with other symbols: "h" with Hour in English and "г" with Gram in
        /// Russian, so only the context tells a prefix from a unit.
        /// </summary>
        public static string Hecto { get { return GetUnit("h", "г"); } }
        public static string Kilo { get { return GetUnit("k", "к"); } }
        public static string Mega { get { return GetUnit("M", "М"); } }
        public static string Giga { get { return GetUnit("G", "Г"); } }
        public static string Tera { get { return GetUnit("T", "Т"); } }

        public static string Second { get { return GetUnit("s", "с"); } }
        public static string Minute { get { return GetUnit("min", "мин"); } }
        public static string Hour { get { return GetUnit("h", "ч"); } }
        public static string PerSecond { get { return GetUnit("1/s", "1/с"); } }
        public static string PerMinute { get { return GetUnit("1/min", "1/мин"); } }
        public static string PerHour { get { return GetUnit("1/h", "1/ч"); } }

        public static string Degree { get { return GetUnit("°", "°"); } }
        public static string DegreeCelsius { get { return GetUnit("°C", "°C"); } }
        public static string DegreeFahrenheit { get { return GetUnit("°F", "°F"); } }
        public static string Kelvin { get { return GetUnit("K", "К"); } }

        public static string Volt { get { return GetUnit("V", "В"); } }
        public static string VoltPeak { get { return GetUnit("Vp", "В_п"); } }
        public static string VoltDC { get { return GetUnit("V=", "В="); } }
        public static string VoltSecond { get { return GetUnit("Vs", "Вс"); } }

        public static string Ampere { get { return GetUnit("A", "А"); } }
        public static string AmperePeak { get { return GetUnit("Ap", "А_п"); } }
        public static string AmpereDC { get { return GetUnit("A=", "А="); } }
        public static string AmpereSecond { get { return GetUnit("As", "Ас"); } }

        public static string Ohm { get { return GetUnit("Ω", "Ом"); } }
        public static string Siemens { get { return GetUnit("S", "См"); } }
        public static string SiemensPerCentiMeter { get { return GetUnit("S/cm", "См/см"); } }
        public static string Farad { get { return GetUnit("F", "Ф"); } }
        public static string VoltPerMeter { get { return GetUnit("V/m", "В/м"); } }

        public static string Hertz { get { return GetUnit("Hz", "Гц"); } }
        public static string Pascal { get { return GetUnit("Pa", "Па"); } }
        public static string Lux { get { return GetUnit("lx", "лк"); } }
        public static string Tesla { get { return GetUnit("T", "Тл"); } }
        public static string Newton { get { return GetUnit("N", "Н"); } }
        public static string NewtonSecond { get { return GetUnit("Ns", "Нс"); } }
        public static string NewtonMeter { get { return GetUnit("Nm", "Нм"); } }
        public static string ElectronVolt { get { return GetUnit("eV", "эВ"); } }

        public static string Meter { get { return GetUnit("m", "м"); } }
        public static string MeterPerSecond { get { return GetUnit("m/s", "м/с"); } }
        public static string MeterPerSecond2 { get { return GetUnit("m/s^2", "м/с^2"); } }
        public static string Radian { get { return GetUnit("rad", "рад"); } }
        public static string RadianPerSecond { get { return GetUnit("rad/s", "рад/с"); } }
        public static string RadianPerSecond2 { get { return GetUnit("rad/s^2", "рад/с^2"); } }
        public static string Meter20MS { get { return GetUnit("m (Δt = 20 ms)", "м (Δt = 20 мс)"); } }
        public static string Meter40MS { get { return GetUnit("m (Δt = 40 ms)", "м (Δt = 40 мс)"); } }
        public static string Meter100MS { get { return GetUnit("m (Δt = 100 ms)", "м (Δt = 100 мс)"); } }
        public static string Meter200MS { get { return GetUnit("m (Δt = 200 ms)", "м (Δt = 200 мс)"); } }

        public static string Watt { get { return GetUnit("W", "Вт"); } }
        public static string WattSecond { get { return GetUnit("Ws", "Втс"); } }
        public static string WattPerMeter2 { get { return GetUnit("W/m^2", "Вт/м^2"); } }
        public static string Joule { get { return GetUnit("J", "Дж"); } }
        public static string JouleSecond { get { return GetUnit("Js", "Джс"); } }
        public static string VoltAmpereReactive { get { return GetUnit("var", "ВАр"); } }

        public static string Gram { get { return GetUnit("g", "г"); } }
        public static string GramMeter { get { return GetUnit("gm", "гм"); } }
        public static string GramPerLiter { get { return GetUnit("g/l", "г/л"); } }
        public static string Liter { get { return GetUnit("l", "л"); } }
        public static string LiterPerSecond { get { return GetUnit("l/s", "л/с"); } }

        public static string Percent { get { return GetUnit("%", "%"); } }
        public static string MeterMercury { get { return GetUnit("m_Hg", "м_рт.ст."); } }
        public static string Decibel { get { return GetUnit("dB", "дБ"); } }
        public static string DecibelA { get { return GetUnit("dBA", "дБA"); } }
        public static string DecibelMilliWatt { get { return GetUnit("dBm", "дБм"); } }

        public static string Mol { get { return GetUnit("mol", "моль"); } }
        public static string MolPerLiter { get { return GetUnit("mol/l", "моль/л"); } }

        public static string FormazineAttenuationUnits { get { return GetUnit("FAU", "FAU"); } }

        private static string GetUnit(string unit1, string unit2)
        {
            // Only a culture whose language code is "ru" gets the Russian spelling; every other
            // language, the invariant culture included, gets the first argument.
            switch (destCulture.TwoLetterISOLanguageName)
            {
                case "ru": return unit2;
                default: return unit1;
            }
        }

        //Получить префиксы СИ и их численные множители
        private static bool GetPrefixFactor(char prefix, ref double factor)
        {
            // The factor is written only when the method returns true, so callers keep their
            // preset 1 otherwise.
            switch (prefix)
            {
                // Pico is accepted here as well, although GetPrefixes does not list it, so
                // TranslateUnit builds no pico entries.
                case 'p':
                case 'п':
                    factor = 0.000000000001; return true;
                case 'n':
                case 'н':
                    factor = 0.000000001; return true;
                case 'µ':
                    factor = 0.000001; return true;
                case 'm':
                case 'м':
                    factor = 0.001; return true;
                case 'c':
                case 'с':
                    factor = 0.01; return true;
                case 'h':
                case 'г':
                    factor = 100; return true;
                case 'k':
                case 'к':
                    factor = 1000; return true;
                case 'M':
                case 'М':
                    factor = 1000000; return true;
                case 'G':
                case 'Г':
                    factor = 1000000000; return true;
                case 'T':
                case 'Т':
                    factor = 1000000000000; return true;
                default:return false;
            }
        }

        //получить численный множитель для разности значений с разными приставками из одной единицы измерения
        public static double GetUnitFactor(string unit1, string unit2)
        {
            //найти базовую единицу измерения, без приставок СИ
            string baseunit = GetBaseUnit(unit1, unit2);
            // Units that share no base return a ratio of 1. So does anything whose base is the
            // current-culture Second spelling; for example, "ms" against "s" yields 1 and not
            // 0.001.
            if ((string.IsNullOrEmpty(baseunit)) || (baseunit == Second))
                return 1;

            //проверить наличие первого префикса
            double factor1 = 1;
            double factor2 = 1;
            // A string as long as its base has no prefix and keeps factor 1. A longer string must
            // start with a known prefix character, or the method falls through and returns 1.
            if ((unit1.Length == baseunit.Length) || GetPrefixFactor(unit1[0], ref factor1))
                //проверить наличие второго префикса
                if ((unit2.Length == baseunit.Length) || GetPrefixFactor(unit2[0], ref factor2))
                {
                    // Worked example: "km" and "m" give base "m", factor1 1000 and factor2 1, so
                    // the result is 1000. "mV" against "kV" gives 0.001 / 1000 = 1e-6.
                    return factor1 / factor2;
                }

            // Reached when either extra leading character is not a recognised prefix. An example
            // is "Ap" against "Vp", whose shared tail "p" is not a real unit.
            return 1;
        }

        /// <summary>
        /// Returns the common tail of two unit strings, or null if none qualifies. Identical
        /// strings return themselves, with null for two nulls. A null paired with a non-null string
        /// throws when its Length is read.
        /// </summary>
        private static string GetBaseUnit(string unit1, string unit2)
        {
            if (unit1 == unit2)
                return unit1;

            //единицы измерения должны отличаться не больше, чем на 1 знак
            if (Math.Abs(unit1.Length - unit2.Length) > 1)
                return null;

            // With equal lengths, everything except the first character is compared; "mV" and "kV"
            // give count 1. If the lengths differ by one, the shorter string must be the tail of
            // the longer one. Two different one-character units give count 0 and therefore null.
            int count = (unit1.Length == unit2.Length)? unit1.Length - 1 : Math.Min(unit1.Length, unit2.Length);
            if (count > 0)
            {
                // Both substrings are taken from the end, because any prefix sits at the front.
                string u1 = unit1.Substring(unit1.Length - count);
                string u2 = unit2.Substring(unit2.Length - count);
                if (u1 == u2)
                    return u1;
            }
            return null;
        }

        //возвращает true, если обе единицы измерения имеют разные префиксы СИ, но одинаковую базовую единицу
        public static bool IsSameBaseUnit(string unit1, string unit2)
        {
            // Two identical non-empty strings also return true, since GetBaseUnit returns the
            // whole string for them.
            return ((string.IsNullOrEmpty(unit1) && string.IsNullOrEmpty(unit2))||
                (!string.IsNullOrEmpty(GetBaseUnit(unit1, unit2))));
        }

        //переводит единицу измерения в заданную культуру
        public static string TranslateUnit(string unit, CultureInfo culture)
        {
            //если еще не подготовили словарь переводов, то сделать это
            if ((sourceCulture == null) || (culture.Name != sourceCulture.Name))
            {
                // The properties read destCulture, so pointing it at the requested culture is the
                // only way to get that culture's spellings from GetPrefixes and GetUnits.
                CultureInfo oldCulture = destCulture;
                destCulture = culture;

                // These locals shadow the static fields of the same names, which is why the cache
                // fields are written with the Units. qualifier below.
                List<string> destPrefixes = GetPrefixes();
                List<string> destUnits = GetUnits();

                // Restored before the second pair of lists is built, so those lists and all later
                // property reads use the class's own culture again.
                destCulture = oldCulture;

                List<string> sourcePrefixes = GetPrefixes();
                List<string> sourceUnits = GetUnits();

                // The cache is emptied, not added to, so it only ever holds pairs for the culture
                // recorded in sourceCulture.
                Units.sourceUnits.Clear();
                Units.destUnits.Clear();
                for (int i = 0; i < destUnits.Count; i++)
                {
                    // A unit spelled the same in both cultures, such as "%" or "°C", gets no
                    // entries. Lookups for it miss and return the input unchanged.
                    if (destUnits[i] != sourceUnits[i])
                    {
                        for (int j = 0; j < destPrefixes.Count; j++)
                        {
                            // Keys are spelled in the requested culture and values in destCulture.
                            // With destCulture Russian and culture English, "km" maps to "км" and
                            // "mm" to "мм".
                            Units.sourceUnits.Add(destPrefixes[j] + destUnits[i]);
                            Units.destUnits.Add(sourcePrefixes[j] + sourceUnits[i]);
                        }
                    }
                }

                // Recorded only after the lists are filled. Later calls with a culture of the same
                // Name skip the rebuild and reuse the cache.
                sourceCulture = culture;
            }

            //перевести единицу измерения
            int pos = sourceUnits.IndexOf(unit);
            // IndexOf returns the first match, so if a string occurs twice, the earlier unit's
            // translation wins. Strings not in the cache, including every string when both
            // cultures spell all units alike, are returned unchanged.
            return (pos < 0) ? unit : destUnits[pos];
        }

        //список приставок
        private static List<string> GetPrefixes()
        {
            // The index order here pairs the two cultures in TranslateUnit, so both calls must
            // return the same sequence. None comes first so that each bare unit is mapped too.
            List<string> res = new List<string>();
            res.Add(None);
            //уменьшающие приставки
            res.Add(Nano);
            res.Add(Micro);
            res.Add(Milli);
            res.Add(Centi);
            res.Add(Hecto);
            //увеличивающие приставки
            res.Add(Kilo);
            res.Add(Mega);
            res.Add(Giga);
            res.Add(Tera);
            return res;
        }

        //нормированные единицы без приставки СИ
        private static List<string> GetUnits()
        {
            // Only these units can be translated. Compound or annotated forms such as PerSecond,
            // MeterPerSecond or Meter20MS are not listed, so TranslateUnit returns them unchanged.
            List<string> res = new List<string>();
            res.Add(Second);
            res.Add(Minute);
            res.Add(Hour);

            res.Add(Degree);
            res.Add(DegreeCelsius);
            res.Add(DegreeFahrenheit);
            res.Add(Kelvin);

            res.Add(Volt);
            res.Add(VoltPeak);
            res.Add(VoltDC);
            res.Add(Ampere);
            res.Add(AmperePeak);
            res.Add(AmpereDC);
            res.Add(Ohm);
            res.Add(Siemens);
            res.Add(Farad);
            res.Add(Hertz);

            res.Add(Pascal);
            res.Add(Lux);
            res.Add(Tesla);

            res.Add(Newton);
            res.Add(NewtonSecond);
            res.Add(NewtonMeter);
            res.Add(ElectronVolt);
            res.Add(Meter);
            res.Add(Radian);

            res.Add(Watt);
            res.Add(WattSecond);
            res.Add(Joule);
            res.Add(JouleSecond);
            res.Add(VoltAmpereReactive);

            res.Add(Gram);
            res.Add(GramMeter);
            res.Add(Liter);

            res.Add(Percent);
            res.Add(Decibel);
            res.Add(DecibelA);
            res.Add(DecibelMilliWatt);

            res.Add(Mol);
            res.Add(FormazineAttenuationUnits);
            return res;
        }
    }
}
