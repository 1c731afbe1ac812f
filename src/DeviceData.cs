using System;
using System.Collections.Generic;

namespace ObvoLin
{
    /// <summary>ONU de uma OLT GPON.</summary>
    public sealed class OnuInfo
    {
        public string Serial = "";
        public string Name = "";
        public string Model = "";
        /// <summary>
        /// PON port number the ONU is attached to.
        /// </summary>
        public int Port;
        public bool Online;
        /// <summary>dBm×100.</summary>
        public long Signal;
        public double SignalDbm { get { return Signal / 100.0; } }
        public long Distance;
        public ulong ConnTicks;
        public ulong TxBytes;
        public ulong RxBytes;
    }

    /// <summary>Estação associada num AP.</summary>
    public sealed class WirelessStation
    {
        public string Mac = "";
        public string Name = "";
        public long Signal;              // dBm
        public long Noise;
        public long Distance;            // metros
        /// <summary>
        /// -1 marks "not reported", so 0 stays a real reading; the same convention holds for the
        /// other -1 defaults.
        /// </summary>
        public long Ccq = -1;            // % (-1 = fabricante não reporta)
        public long AmQuality = -1, AmCapacity = -1;
        public string LastIp = "";
        public long Cinr = -1;           // dB (-1 = não reporta)
        public long TxRate, RxRate;      // bps
        public long TxCapacity = -1;     // %
        public long RxCapacity = -1;
        public long TxAirtime = -1;      // %
        public long RxAirtime = -1;
        public ulong TxBytes, RxBytes;
        public ulong ConnTicks;
    }

    /// <summary>Estado WiFi de um dispositivo + clientes (AP) na mesma varredura.</summary>
    public sealed class WirelessInfo
    {
        public Vendor Vendor = Vendor.Ubiquiti;
        public int IfIndex;              // ifIndex da interface wireless
        public string Mode = "";
        public string Ssid = "";
        public string ApMac = "";        // BSSID/MAC do radio
        public bool AirMaxEnabled;
        public bool AirOs8;
        public string Security = "";     // "aes-ccmp", "none"
        public string Antenna = "";      // nome da antena reportado pelo fabricante
        /// <summary>True só se o fabricante reportou security de verdade.</summary>
        public bool SecurityKnown = true;
        /// <summary>True quando Security diz que não há criptografia (vazio ou "none") e ela é conhecida.</summary>
        public bool IsOpen => SecurityKnown && (Security.Length == 0 || Security.Equals("none", StringComparison.OrdinalIgnoreCase));
        public long Frequency;           // MHz
        public long ChannelWidth;        // MHz
        /// <summary>
        /// -999 marks "not reported" because 0 dBm and negative powers are both valid readings.
        /// </summary>
        public long TxPower = -999, Signal, Noise;
        public long Distance = -1;       // metros
        public long TxRate, RxRate;      // bps
        public long Ccq = -1;            // % quando o fabricante reporta
        public long StationCount = -1;
        public List<WirelessStation> Stations = new List<WirelessStation>();
        /// <summary>Linhas informativas extras; cada item é um par (rótulo, valor) já formatado no coletor.</summary>
        public List<string[]> Extra = new List<string[]>();
        public long AirMaxQuality = -1, AirMaxCapacity = -1;
        /// <summary>NaN quando não há SNR reportado — usa Signal - Noise.</summary>
        public double SnrOverride = double.NaN;
        public double Snr
        {
            get
            {
                if (!double.IsNaN(SnrOverride)) return SnrOverride;
                // A 0 on either side means that reading is missing, so SNR is 0 rather than a
                // bogus value; for example -60 - (-95) gives 35.
                return (Signal == 0 || Noise == 0) ? 0 : Signal - Noise;
            }
        }
    }

    /// <summary>Porta PON da OLT com o agregado de ONUs, para identificar o PON que caiu (ex.: queda de fibra).</summary>
    public sealed class PonPort
    {
        public string Name = "";
        public string Module = "";
        public bool Up = true;
        public int IfIndex;
        public long Total;
        public long Online;
        public long Offline;
        /// <summary>
        /// Without ONUs this is 0, avoiding a division by zero; for example 30 online of 40 gives
        /// 75.
        /// </summary>
        public double OnlinePercent { get { return Total > 0 ? (Online * 100.0) / Total : 0; } }
    }

    /// <summary>Um sensor de saúde genérico.</summary>
    public sealed class SensorInfo
    {
        public string Name = "";
        public string Kind = "";
        public double Value;
        public bool IsFailure;
        public string Unit = "";
        /// <summary>Valor formatado com a unidade, ou o estado para psu/status.</summary>
        public string Text
        {
            get
            {
                // For psu/status, Value holds a state code, not a measurement, so no unit is
                // shown.
                if (Kind == "psu" || Kind == "status")
                    return IsFailure ? "FALHA (" + Value + ")" : (Kind == "psu" ? "OK" : Value.ToString());
                // Whole numbers print without decimals, and others with one or two; for example 42
                // prints "42 C", 3.456 prints "3.46 V".
                return Value.ToString(Value == Math.Floor(Value) ? "0" : "0.0#") + (Unit.Length > 0 ? " " + Unit : "");
            }
        }
    }

    /// <summary>Um recurso de armazenamento (HOST-RESOURCES) — memória e disco/flash.</summary>
    public sealed class StorageInfo
    {
        public string Name = "";
        public bool IsRam;
        public double SizeBytes;
        public double UsedBytes;
        /// <summary>
        /// Zero size gives 0% instead of dividing by zero.
        /// </summary>
        public double Percent { get { return SizeBytes > 0 ? (UsedBytes * 100.0) / SizeBytes : 0; } }
    }

    /// <summary>Saúde de um dispositivo numa coleta só: CPU/memória, sensores e armazenamento.</summary>
    public sealed class HealthSnapshot
    {
        public List<HealthInfo> Health = new List<HealthInfo>();
        public List<SensorInfo> Sensors = new List<SensorInfo>();
        public List<StorageInfo> Storage = new List<StorageInfo>();
    }

    /// <summary>Uma interface do dispositivo. Guarda o rate calculado (bits/s) + nome/descrição/MAC da ifTable/ifXTable.</summary>
    public sealed class IfInfo
    {
        public int Index, Type, Admin, Oper;
        public double SpeedBps;
        public string Name = "", Descr = "", Alias = "", Mac = "";
        /// <summary>
        /// False until the first counter sample arrives; a rate needs two samples, and HasRate
        /// tracks whether one exists yet.
        /// </summary>
        public bool HasCounters;
        public DateTime FirstSampleTime;
        public ulong InOctets, OutOctets;
        public double InBps, OutBps;
        /// <summary>
        /// Counter values at the last observed change, with its time, so rates can be worked out
        /// over the span between actual counter changes.
        /// </summary>
        public ulong ChangeIn, ChangeOut;
        public DateTime ChangeTime;
        public bool ChangeObserved;
        public bool HasRate;
        public ulong InErrors, OutErrors, InDiscards, OutDiscards;
        /// <summary>Alias ou Descr quando diferem do nome; vazio caso contrário.</summary>
        public string Description { get { return (Alias.Length > 0 && Alias != Name) ? Alias : ((Descr.Length > 0 && Descr != Name) ? Descr : ""); } }
        /// <summary>
        /// Opaque handle to the UI row displaying this interface.
        /// </summary>
        public object Row;
        /// <summary>Nome + descrição juntos.</summary>
        public string Label { get { string d = Description; return d.Length > 0 ? Name + "  —  " + d : Name; } }
        public override string ToString() { return Label; }

        /// <summary>
        /// 360 samples; at one sample per 10 s that makes one hour.
        /// </summary>
        public const int HistoryCapacity = 360;
        public readonly List<double> HistIn = new List<double>();
        public readonly List<double> HistOut = new List<double>();
        public readonly List<DateTime> HistTime = new List<DateTime>();
        /// <summary>Acrescenta a taxa atual ao histórico, limitado a HistoryCapacity amostras.</summary>
        public void AddHistory(DateTime t)
        {
            // The three lists are always appended and trimmed together so an index refers to the
            // same sample in each.
            HistIn.Add(InBps); HistOut.Add(OutBps); HistTime.Add(t);
            // Only one item is removed, because each call adds exactly one; RemoveAt(0) shifts the
            // whole list, which is fine at this size.
            if (HistIn.Count > HistoryCapacity) { HistIn.RemoveAt(0); HistOut.RemoveAt(0); HistTime.RemoveAt(0); }
        }
    }

    /// <summary>Uma mostra bruta de CPU/memória de um host.</summary>
    public sealed class HealthInfo
    {
        public string Name = "";
        public long Cpu;      // uso atual (%)
        public long CpuMax = -1;
        public long Memory;   // uso (%)
        public long Temperature;
        public int CpuCores;
    }

    /// <summary>Uma mostra bruta de contadores de uma interface — só o que o motor de rate precisa.</summary>
    public sealed class CounterSample
    {
        public int Index, Oper;
        /// <summary>
        /// Separate flags because a counter value of 0 is valid and cannot itself mean "absent".
        /// </summary>
        public bool HasIn, HasOut;
        public ulong In, Out, InErrors, OutErrors, InDiscards, OutDiscards;
    }

    /// <summary>
    /// Óptica de um transceptor (SFP) de um dispositivo.
    /// </summary>
    public sealed class OpticalInfo
    {
        public Vendor Vendor = Vendor.Huawei;
        public int EntityIndex;
        /// <summary>
        /// PowerUnit value meaning Rx and Tx are in thousandths of a dBm.
        /// </summary>
        public const int MilliDbm = 3;
        /// <summary>-1 = desconhecido</summary>
        public int PowerUnit = -1;
        public string Name = "";
        public string Description = "";
        /// <summary>Modelo/vendor do transceptor.</summary>
        public string Module = "";
        /// <summary>
        /// -1 means not read; vendor-specific sentinel values are also caught by
        /// Collector.IsOpticalSentinel.
        /// </summary>
        public long Rx = -1, Tx = -1, Temperature = -1, Bias = -1, WaveLength = -1, Voltage = -1;

        public bool HasReading
        {
            get
            {
                // For MikroTik, Rx and Tx are tested only against 0, without the sentinel check
                // used for the other vendors.
                if (Vendor == Vendor.MikroTik) return Rx != 0 || Tx != 0;
                return (!Collector.IsOpticalSentinel(Rx) && Rx != 0) || (!Collector.IsOpticalSentinel(Tx) && Tx != 0);
            }
        }
        /// <summary>
        /// A MikroTik port with no module still reports a temperature, so the temperature is hidden
        /// when there is no power reading.
        /// </summary>
        public string TemperatureText { get { return Collector.IsOpticalSentinel(Temperature) || (Vendor == Vendor.MikroTik && !HasReading) ? "-" : Temperature.ToString(); } }
        public string BiasText
        {
            get
            {
                if (Collector.IsOpticalSentinel(Bias)) return "-";
                // Datacom reports bias in hundredths of a mA: 650 displays as "6.50 mA".
                if (Vendor == Vendor.Datacom) return (Bias / 100.0).ToString("0.00") + " mA";
                if (Vendor != Vendor.MikroTik) return Bias.ToString();
                return HasReading ? Bias + " mA" : "-";
            }
        }
        public string WaveLengthText
        {
            get
            {
                if (Collector.IsOpticalSentinel(WaveLength) || WaveLength == 0) return "-";
                // MikroTik reports wavelength in hundredths of a nm: 131000 displays as 1310.
                return Vendor == Vendor.MikroTik ? (WaveLength / 100.0).ToString("0.##") : WaveLength.ToString();
            }
        }
        /// <summary>
        /// Voltage in mV: 3300 displays as "3.30 V"; 0 or less is treated as not read.
        /// </summary>
        public string VoltageText { get { return Voltage > 0 && !Collector.IsOpticalSentinel(Voltage) ? (Voltage / 1000.0).ToString("0.00") + " V" : "-"; } }
    }
}
