/*
 * Holds the SNMP object identifiers that the collector queries, grouped by MIB and by vendor, as
 * static readonly Oid fields built once by Oid.Parse when the class is first used. Identifiers
 * ending in .0 are scalar instances read with a single GET, while those without it are table
 * columns that are walked, each returned row carrying its index as extra arcs after the column.
 * Columns of one table share that index, so values from several columns are joined by the trailing
 * arcs. A few entries are plain strings instead: the trailing-dot vendor prefixes and the
 * hrStorageType values that are compared against data rather than queried.
 */
namespace ObvoLin
{
    /// <summary>Identificadores SNMP (OIDs) usados na coleta.</summary>
    public static class Mib
    {
        /// <summary>
        /// Static initializers of a static class run in text order on first access, so if Oid.Parse
        /// throws for any entry, every later use of Mib fails with a TypeInitializationException.
        /// </summary>
        public static readonly Oid SysDescr = Oid.Parse("1.3.6.1.2.1.1.1.0");
        public static readonly Oid SysObjectId = Oid.Parse("1.3.6.1.2.1.1.2.0");
        public static readonly Oid SysUpTime = Oid.Parse("1.3.6.1.2.1.1.3.0");
        public static readonly Oid SysContact = Oid.Parse("1.3.6.1.2.1.1.4.0");
        public static readonly Oid SysName = Oid.Parse("1.3.6.1.2.1.1.5.0");
        public static readonly Oid SysLocation = Oid.Parse("1.3.6.1.2.1.1.6.0");

        // ifTable
        public static readonly Oid IfDescr = Oid.Parse("1.3.6.1.2.1.2.2.1.2");
        /// <summary>
        /// The ifTable columns below are indexed by ifIndex; a walk of IfType returns one row per
        /// interface, such as 1.3.6.1.2.1.2.2.1.3.7 for interface 7.
        /// </summary>
        public static readonly Oid IfType = Oid.Parse("1.3.6.1.2.1.2.2.1.3");
        /// <summary>
        /// A 32-bit gauge in bits per second, so it saturates near 4.29 Gbit/s; faster links need
        /// IfHighSpeed instead.
        /// </summary>
        public static readonly Oid IfSpeed = Oid.Parse("1.3.6.1.2.1.2.2.1.5");
        /// <summary>
        /// An octet string of raw address bytes, not text, so it must be formatted as hex before it
        /// is shown as a MAC.
        /// </summary>
        public static readonly Oid IfPhysAddress = Oid.Parse("1.3.6.1.2.1.2.2.1.6");
        /// <summary>
        /// Admin and oper status are integer enumerations where 1 means up and 2 means down,
        /// matching the int Admin and Oper fields of IfInfo.
        /// </summary>
        public static readonly Oid IfAdminStatus = Oid.Parse("1.3.6.1.2.1.2.2.1.7");
        public static readonly Oid IfOperStatus = Oid.Parse("1.3.6.1.2.1.2.2.1.8");
        /// <summary>
        /// A 32-bit counter: at 1 Gbit/s it wraps about every 34 seconds (2^32 × 8 / 1e9), so rates
        /// from it break unless polled faster than that.
        /// </summary>
        public static readonly Oid IfInOctets = Oid.Parse("1.3.6.1.2.1.2.2.1.10");
        /// <summary>
        /// The error and discard columns have no 64-bit counterpart in this set, so they are always
        /// the 32-bit ifTable counters.
        /// </summary>
        public static readonly Oid IfInDiscards = Oid.Parse("1.3.6.1.2.1.2.2.1.13");
        public static readonly Oid IfInErrors = Oid.Parse("1.3.6.1.2.1.2.2.1.14");
        public static readonly Oid IfOutOctets = Oid.Parse("1.3.6.1.2.1.2.2.1.16");
        public static readonly Oid IfOutDiscards = Oid.Parse("1.3.6.1.2.1.2.2.1.19");
        public static readonly Oid IfOutErrors = Oid.Parse("1.3.6.1.2.1.2.2.1.20");

        // ifXTable
        public static readonly Oid IfName = Oid.Parse("1.3.6.1.2.1.31.1.1.1.1");
        /// <summary>
        /// The 64-bit high-capacity octet counters, indexed by the same ifIndex as the 32-bit ones,
        /// so one row describes one interface in both tables.
        /// </summary>
        public static readonly Oid IfHCInOctets = Oid.Parse("1.3.6.1.2.1.31.1.1.1.6");
        public static readonly Oid IfHCOutOctets = Oid.Parse("1.3.6.1.2.1.31.1.1.1.10");
        /// <summary>
        /// Reported in Mbit/s: a 10G port reads 10000, which is 1e10 bits/s once multiplied by
        /// 1,000,000.
        /// </summary>
        public static readonly Oid IfHighSpeed = Oid.Parse("1.3.6.1.2.1.31.1.1.1.15");
        /// <summary>
        /// The operator-set interface alias; IfInfo.Description shows an alias in preference to
        /// Descr when it differs from the name.
        /// </summary>
        public static readonly Oid IfAlias = Oid.Parse("1.3.6.1.2.1.31.1.1.1.18");

        // IP-MIB / BGP / ENTITY-MIB
        public static readonly Oid IpAdEntIfIndex = Oid.Parse("1.3.6.1.2.1.4.20.1.2");
        public static readonly Oid IpAdEntNetMask = Oid.Parse("1.3.6.1.2.1.4.20.1.3");
        /// <summary>
        /// bgpPeerTable rows are indexed by the peer's remote address; the state value 6 means
        /// established.
        /// </summary>
        public static readonly Oid BgpPeerState = Oid.Parse("1.3.6.1.2.1.15.3.1.2");
        public static readonly Oid BgpPeerRemoteAs = Oid.Parse("1.3.6.1.2.1.15.3.1.9");
        /// <summary>
        /// Indexed by entPhysicalIndex, the same index used by the Huawei hwEntity and optical
        /// columns below, so a name can be matched to their rows.
        /// </summary>
        public static readonly Oid EntPhysicalName = Oid.Parse("1.3.6.1.2.1.47.1.1.1.1.7");

        // Huawei hwEntity / hwOpticalModule
        public static readonly Oid HuaweiEnterprise = Oid.Parse("1.3.6.1.4.1.2011");
        /// <summary>
        /// Per-entity CPU, memory and temperature columns; entities with no such reading can still
        /// appear as rows.
        /// </summary>
        public static readonly Oid HwEntityCpuUsage = Oid.Parse("1.3.6.1.4.1.2011.5.25.31.1.1.1.1.5");
        public static readonly Oid HwEntityMemUsage = Oid.Parse("1.3.6.1.4.1.2011.5.25.31.1.1.1.1.7");
        public static readonly Oid HwEntityTemperature = Oid.Parse("1.3.6.1.4.1.2011.5.25.31.1.1.1.1.11");
        /// <summary>
        /// The optical module columns share the physical-entity index, one row per entity that
        /// reports a module.
        /// </summary>
        public static readonly Oid HwOpticalWaveLength = Oid.Parse("1.3.6.1.4.1.2011.5.25.31.1.1.3.1.2");
        public static readonly Oid HwOpticalTemperature = Oid.Parse("1.3.6.1.4.1.2011.5.25.31.1.1.3.1.5");
        public static readonly Oid HwOpticalBiasCurrent = Oid.Parse("1.3.6.1.4.1.2011.5.25.31.1.1.3.1.7");
        public static readonly Oid HwOpticalRxPower = Oid.Parse("1.3.6.1.4.1.2011.5.25.31.1.1.3.1.8");
        public static readonly Oid HwOpticalTxPower = Oid.Parse("1.3.6.1.4.1.2011.5.25.31.1.1.3.1.9");

        // HOST-RESOURCES / ENTITY-SENSOR
        public static readonly Oid HrProcessorLoad = Oid.Parse("1.3.6.1.2.1.25.3.3.1.2");
        /// <summary>
        /// Each row's type is itself an OID value, compared as text against HrStorageRam and
        /// HrStorageFixedDisk.
        /// </summary>
        public static readonly Oid HrStorageType = Oid.Parse("1.3.6.1.2.1.25.2.3.1.2");
        public static readonly Oid HrStorageDescr = Oid.Parse("1.3.6.1.2.1.25.2.3.1.3");
        /// <summary>
        /// Size and used are counted in allocation units; with units 4096 and size 262144 the
        /// storage is 1 GiB.
        /// </summary>
        public static readonly Oid HrStorageUnits = Oid.Parse("1.3.6.1.2.1.25.2.3.1.4");
        public static readonly Oid HrStorageSize = Oid.Parse("1.3.6.1.2.1.25.2.3.1.5");
        public static readonly Oid HrStorageUsed = Oid.Parse("1.3.6.1.2.1.25.2.3.1.6");
        /// <summary>
        /// Kept as strings rather than Oid because they are values read out of the storage type
        /// column, not addresses to query.
        /// </summary>
        public const string HrStorageRam = "1.3.6.1.2.1.25.2.1.2";
        public const string HrStorageFixedDisk = "1.3.6.1.2.1.25.2.1.4";

        /// <summary>
        /// Raw sensor values must be scaled: precision gives the decimal places, so value 1234 with
        /// precision 2 reads as 12.34.
        /// </summary>
        public static readonly Oid EntSensorType = Oid.Parse("1.3.6.1.2.1.99.1.1.1.1");
        public static readonly Oid EntSensorScale = Oid.Parse("1.3.6.1.2.1.99.1.1.1.2");
        public static readonly Oid EntSensorPrecision = Oid.Parse("1.3.6.1.2.1.99.1.1.1.3");
        public static readonly Oid EntSensorValue = Oid.Parse("1.3.6.1.2.1.99.1.1.1.4");

        // MikroTik
        public static readonly Oid MikroTikEnterprise = Oid.Parse("1.3.6.1.4.1.14988");
        public static readonly Oid MtxrHlTemperature = Oid.Parse("1.3.6.1.4.1.14988.1.1.3.10.0");
        public static readonly Oid MtxrHlProcessorTemperature = Oid.Parse("1.3.6.1.4.1.14988.1.1.3.11.0");
        /// <summary>mtxrGaugeTable: sensores analógicos do gabinete (tensões, correntes, fans, PSU).</summary>
        public static readonly Oid MtxrGaugeName = Oid.Parse("1.3.6.1.4.1.14988.1.1.3.100.1.2");
        /// <summary>
        /// Value and unit columns share the row index with the gauge name column, so the last arc
        /// pairs each value with its name.
        /// </summary>
        public static readonly Oid MtxrGaugeValue = Oid.Parse("1.3.6.1.4.1.14988.1.1.3.100.1.3");
        public static readonly Oid MtxrGaugeUnit = Oid.Parse("1.3.6.1.4.1.14988.1.1.3.100.1.4");
        /// <summary>Versão do firmware RouterOS (ex.: "7.14.3 (stable)").</summary>
        public static readonly Oid MtxrLicVersion = Oid.Parse("1.3.6.1.4.1.14988.1.1.4.4.0");
        /// <summary>Modelo de hardware (ex.: "CCR1036-8G-2S+").</summary>
        public static readonly Oid MtxrBoardName = Oid.Parse("1.3.6.1.4.1.14988.1.1.7.8.0");
        public static readonly Oid MtxrOpticalName = Oid.Parse("1.3.6.1.4.1.14988.1.1.19.1.1.2");
        /// <summary>
        /// OpticalInfo.WaveLengthText divides a MikroTik wavelength by 100, so 131000 is shown as
        /// 1310.
        /// </summary>
        public static readonly Oid MtxrOpticalWavelength = Oid.Parse("1.3.6.1.4.1.14988.1.1.19.1.1.5");
        public static readonly Oid MtxrOpticalTemperature = Oid.Parse("1.3.6.1.4.1.14988.1.1.19.1.1.6");
        /// <summary>
        /// OpticalInfo.VoltageText divides by 1000 and only for positive values, so 3300 shows as
        /// 3.30 V and 0 shows as a dash.
        /// </summary>
        public static readonly Oid MtxrOpticalVoltage = Oid.Parse("1.3.6.1.4.1.14988.1.1.19.1.1.7");
        /// <summary>
        /// For MikroTik, OpticalInfo.BiasText adds mA only when HasReading is true, that is when Rx
        /// or Tx is nonzero.
        /// </summary>
        public static readonly Oid MtxrOpticalBias = Oid.Parse("1.3.6.1.4.1.14988.1.1.19.1.1.8");
        public static readonly Oid MtxrOpticalTxPower = Oid.Parse("1.3.6.1.4.1.14988.1.1.19.1.1.9");
        public static readonly Oid MtxrOpticalRxPower = Oid.Parse("1.3.6.1.4.1.14988.1.1.19.1.1.10");
        public static readonly Oid MtxrOpticalVendor = Oid.Parse("1.3.6.1.4.1.14988.1.1.19.1.1.11");
        public static readonly Oid MtxrOpticalPartNumber = Oid.Parse("1.3.6.1.4.1.14988.1.1.19.1.1.14");

        // Ubiquiti
        public const string Ubnt = "1.3.6.1.4.1.41112.1.4.";
        /// <summary>
        /// The Ubnt string above ends in a dot so that a prefix test on it cannot also match a
        /// sibling arc such as 41112.1.40.
        /// </summary>
        public static readonly Oid UbntRadioMode = Oid.Parse("1.3.6.1.4.1.41112.1.4.1.1.2");
        public static readonly Oid UbntRadioFreq = Oid.Parse("1.3.6.1.4.1.41112.1.4.1.1.4");
        public static readonly Oid UbntRadioTxPower = Oid.Parse("1.3.6.1.4.1.41112.1.4.1.1.6");
        public static readonly Oid UbntRadioDistance = Oid.Parse("1.3.6.1.4.1.41112.1.4.1.1.7");
        public static readonly Oid UbntRadioAntenna = Oid.Parse("1.3.6.1.4.1.41112.1.4.1.1.9");
        public static readonly Oid UbntWlSsid = Oid.Parse("1.3.6.1.4.1.41112.1.4.5.1.2");
        public static readonly Oid UbntWlApMac = Oid.Parse("1.3.6.1.4.1.41112.1.4.5.1.4");
        /// <summary>
        /// WirelessInfo.Snr treats a zero signal or noise as unreported: signal -60 and noise -95
        /// give 35, but noise 0 gives 0.
        /// </summary>
        public static readonly Oid UbntWlSignal = Oid.Parse("1.3.6.1.4.1.41112.1.4.5.1.5");
        /// <summary>
        /// WirelessInfo.Ccq stays at -1 when this column returns nothing, which keeps "not
        /// reported" apart from a real 0%.
        /// </summary>
        public static readonly Oid UbntWlCcq = Oid.Parse("1.3.6.1.4.1.41112.1.4.5.1.7");
        public static readonly Oid UbntWlNoise = Oid.Parse("1.3.6.1.4.1.41112.1.4.5.1.8");
        public static readonly Oid UbntWlTxRate = Oid.Parse("1.3.6.1.4.1.41112.1.4.5.1.9");
        public static readonly Oid UbntWlRxRate = Oid.Parse("1.3.6.1.4.1.41112.1.4.5.1.10");
        /// <summary>
        /// WirelessInfo.IsOpen is true for an empty value or "none" in any case, such as "NONE",
        /// but only while SecurityKnown is true.
        /// </summary>
        public static readonly Oid UbntWlSecurity = Oid.Parse("1.3.6.1.4.1.41112.1.4.5.1.11");
        public static readonly Oid UbntWlChanWidth = Oid.Parse("1.3.6.1.4.1.41112.1.4.5.1.14");
        /// <summary>
        /// WirelessInfo.StationCount starts at -1, so a missing count is not confused with an AP
        /// that has no clients.
        /// </summary>
        public static readonly Oid UbntWlStaCount = Oid.Parse("1.3.6.1.4.1.41112.1.4.5.1.15");
        public static readonly Oid UbntAirMaxEnabled = Oid.Parse("1.3.6.1.4.1.41112.1.4.6.1.2");
        public static readonly Oid UbntAirMaxQuality = Oid.Parse("1.3.6.1.4.1.41112.1.4.6.1.3");
        public static readonly Oid UbntAirMaxCapacity = Oid.Parse("1.3.6.1.4.1.41112.1.4.6.1.4");
        /// <summary>
        /// The station table's columns share one row index, so each WirelessStation is built by
        /// joining columns on their trailing arcs.
        /// </summary>
        public static readonly Oid UbntStaMac = Oid.Parse("1.3.6.1.4.1.41112.1.4.7.1.1");
        public static readonly Oid UbntStaName = Oid.Parse("1.3.6.1.4.1.41112.1.4.7.1.2");
        public static readonly Oid UbntStaSignal = Oid.Parse("1.3.6.1.4.1.41112.1.4.7.1.3");
        public static readonly Oid UbntStaNoise = Oid.Parse("1.3.6.1.4.1.41112.1.4.7.1.4");
        public static readonly Oid UbntStaDistance = Oid.Parse("1.3.6.1.4.1.41112.1.4.7.1.5");
        public static readonly Oid UbntStaCcq = Oid.Parse("1.3.6.1.4.1.41112.1.4.7.1.6");
        public static readonly Oid UbntStaAmQuality = Oid.Parse("1.3.6.1.4.1.41112.1.4.7.1.8");
        public static readonly Oid UbntStaAmCapacity = Oid.Parse("1.3.6.1.4.1.41112.1.4.7.1.9");
        public static readonly Oid UbntStaLastIp = Oid.Parse("1.3.6.1.4.1.41112.1.4.7.1.10");
        public static readonly Oid UbntStaTxRate = Oid.Parse("1.3.6.1.4.1.41112.1.4.7.1.11");
        public static readonly Oid UbntStaRxRate = Oid.Parse("1.3.6.1.4.1.41112.1.4.7.1.12");
        public static readonly Oid UbntStaTxBytes = Oid.Parse("1.3.6.1.4.1.41112.1.4.7.1.13");
        public static readonly Oid UbntStaRxBytes = Oid.Parse("1.3.6.1.4.1.41112.1.4.7.1.14");
        public static readonly Oid UbntStaConnTime = Oid.Parse("1.3.6.1.4.1.41112.1.4.7.1.15");

        // IEEE802dot11-MIB
        public static readonly Oid Dot11ProductName = Oid.Parse("1.2.840.10036.3.1.2.1.3");
        public static readonly Oid Dot11ProductVersion = Oid.Parse("1.2.840.10036.3.1.2.1.4");
        // Memória em KB (FROGFOOT)
        public static readonly Oid FfMemTotal = Oid.Parse("1.3.6.1.4.1.10002.1.1.1.1.1.0");
        /// <summary>
        /// A usage figure that leaves buffers and cache out subtracts all three from the total:
        /// 65536 KB total with 8192 free, 4096 buffer and 20480 cache gives 32768 KB used, 50%.
        /// </summary>
        public static readonly Oid FfMemFree = Oid.Parse("1.3.6.1.4.1.10002.1.1.1.1.2.0");
        public static readonly Oid FfMemBuffer = Oid.Parse("1.3.6.1.4.1.10002.1.1.1.1.3.0");
        public static readonly Oid FfMemCache = Oid.Parse("1.3.6.1.4.1.10002.1.1.1.1.4.0");
        public static readonly Oid FfLoadValue = Oid.Parse("1.3.6.1.4.1.10002.1.1.1.4.2.1.3");
        /// <summary>
        /// More columns of the same Ubiquiti station table; WirelessStation keeps -1 for each when
        /// the device does not report it.
        /// </summary>
        public static readonly Oid UbntStaCinr = Oid.Parse("1.3.6.1.4.1.41112.1.4.7.1.16");
        public static readonly Oid UbntStaTxCapacity = Oid.Parse("1.3.6.1.4.1.41112.1.4.7.1.17");
        public static readonly Oid UbntStaRxCapacity = Oid.Parse("1.3.6.1.4.1.41112.1.4.7.1.18");
        public static readonly Oid UbntStaTxAirtime = Oid.Parse("1.3.6.1.4.1.41112.1.4.7.1.19");
        public static readonly Oid UbntStaRxAirtime = Oid.Parse("1.3.6.1.4.1.41112.1.4.7.1.20");

        // Mimosa. enterprise 43356
        public const string Mimosa = "1.3.6.1.4.1.43356.2.1.2.";
        /// <summary>
        /// Mimosa identity and link entries are scalars ending in .0, read with a single GET.
        /// </summary>
        public static readonly Oid MimosaSerial = Oid.Parse("1.3.6.1.4.1.43356.2.1.2.1.2.0");
        public static readonly Oid MimosaFirmware = Oid.Parse("1.3.6.1.4.1.43356.2.1.2.1.3.0");
        /// <summary>Temperatura do módulo (°C).</summary>
        public static readonly Oid MimosaTemperature = Oid.Parse("1.3.6.1.4.1.43356.2.1.2.1.8.0");
        public static readonly Oid MimosaLinkName = Oid.Parse("1.3.6.1.4.1.43356.2.1.2.3.1.0");
        public static readonly Oid MimosaPeerMac = Oid.Parse("1.3.6.1.4.1.43356.2.1.2.3.2.0");
        public static readonly Oid MimosaLinkStatus = Oid.Parse("1.3.6.1.4.1.43356.2.1.2.3.3.0");
        public static readonly Oid MimosaLinkUptime = Oid.Parse("1.3.6.1.4.1.43356.2.1.2.3.4.0");
        /// <summary>
        /// Per-chain rows; unlike the Ubiquiti tables, this one reports its own SNR column next to
        /// signal and noise.
        /// </summary>
        public static readonly Oid MimosaChainRx = Oid.Parse("1.3.6.1.4.1.43356.2.1.2.6.1.1.3");
        public static readonly Oid MimosaChainNoise = Oid.Parse("1.3.6.1.4.1.43356.2.1.2.6.1.1.4");
        public static readonly Oid MimosaChainSnr = Oid.Parse("1.3.6.1.4.1.43356.2.1.2.6.1.1.5");
        public static readonly Oid MimosaChainFreq = Oid.Parse("1.3.6.1.4.1.43356.2.1.2.6.1.1.6");
        /// <summary>
        /// Per-stream rows holding PHY rate, MCS and EVM for each direction.
        /// </summary>
        public static readonly Oid MimosaStreamTxPhy = Oid.Parse("1.3.6.1.4.1.43356.2.1.2.6.2.1.2");
        public static readonly Oid MimosaStreamTxMcs = Oid.Parse("1.3.6.1.4.1.43356.2.1.2.6.2.1.3");
        public static readonly Oid MimosaStreamRxPhy = Oid.Parse("1.3.6.1.4.1.43356.2.1.2.6.2.1.5");
        public static readonly Oid MimosaStreamRxMcs = Oid.Parse("1.3.6.1.4.1.43356.2.1.2.6.2.1.6");
        public static readonly Oid MimosaStreamEvm = Oid.Parse("1.3.6.1.4.1.43356.2.1.2.6.2.1.8");
        public static readonly Oid MimosaChannelWidth = Oid.Parse("1.3.6.1.4.1.43356.2.1.2.6.3.1.3");
        public static readonly Oid MimosaChannelTxPower = Oid.Parse("1.3.6.1.4.1.43356.2.1.2.6.3.1.4");
        public static readonly Oid MimosaChannelFreq = Oid.Parse("1.3.6.1.4.1.43356.2.1.2.6.3.1.5");
        public static readonly Oid MimosaTargetSignal = Oid.Parse("1.3.6.1.4.1.43356.2.1.2.6.6.0");
        public static readonly Oid MimosaTotalTxPhy = Oid.Parse("1.3.6.1.4.1.43356.2.1.2.6.8.0");
        public static readonly Oid MimosaTotalRxPhy = Oid.Parse("1.3.6.1.4.1.43356.2.1.2.6.9.0");

        // Datacom DMOS. enterprise 3709
        public const string Dmos = "1.3.6.1.4.1.3709.3.6.";
        public static readonly Oid DmosCpuLoad = Oid.Parse("1.3.6.1.4.1.3709.3.6.4.1.2.1.2");
        /// <summary>
        /// A memory percentage is used × 100 / total; a zero total has to be checked before
        /// dividing.
        /// </summary>
        public static readonly Oid DmosMemTotal = Oid.Parse("1.3.6.1.4.1.3709.3.6.4.2.2.1.2");
        public static readonly Oid DmosMemUsed = Oid.Parse("1.3.6.1.4.1.3709.3.6.4.2.2.1.4");
        public static readonly Oid DmosSensorName = Oid.Parse("1.3.6.1.4.1.3709.3.6.6.1.3.1.2");
        public static readonly Oid DmosSensorLimit = Oid.Parse("1.3.6.1.4.1.3709.3.6.6.1.3.1.3");
        public static readonly Oid DmosSensorValue = Oid.Parse("1.3.6.1.4.1.3709.3.6.6.1.3.1.6");
        public static readonly Oid DmosFanName = Oid.Parse("1.3.6.1.4.1.3709.3.6.6.1.4.1.2");
        public static readonly Oid DmosFanSpeed = Oid.Parse("1.3.6.1.4.1.3709.3.6.6.1.4.1.4");
        /// <summary>
        /// For Datacom, OpticalInfo.BiasText divides bias by 100, so 1234 shows as 12.34 mA.
        /// </summary>
        public static readonly Oid DmosSfpTemperature = Oid.Parse("1.3.6.1.4.1.3709.3.6.8.1.1.1.1");
        public static readonly Oid DmosSfpVoltage = Oid.Parse("1.3.6.1.4.1.3709.3.6.8.1.1.1.2");
        public static readonly Oid DmosSfpRx = Oid.Parse("1.3.6.1.4.1.3709.3.6.8.2.1.1.2");
        public static readonly Oid DmosSfpTx = Oid.Parse("1.3.6.1.4.1.3709.3.6.8.2.1.1.3");
        public static readonly Oid DmosSfpBias = Oid.Parse("1.3.6.1.4.1.3709.3.6.8.2.1.1.4");
        public static readonly Oid DmosSfpType = Oid.Parse("1.3.6.1.4.1.3709.3.6.11.3.1.4");
        public static readonly Oid DmosSfpVendor = Oid.Parse("1.3.6.1.4.1.3709.3.6.11.3.1.5");
        public static readonly Oid DmosSfpPartNumber = Oid.Parse("1.3.6.1.4.1.3709.3.6.11.3.1.7");
        public static readonly Oid DmosSfpWavelength = Oid.Parse("1.3.6.1.4.1.3709.3.6.11.3.1.8");
        /// <summary>
        /// PonPort.OnlinePercent is Online × 100 / Total: 48 of 64 gives 75, and a Total of 0 gives
        /// 0 instead of dividing by zero.
        /// </summary>
        public static readonly Oid DmosPonName = Oid.Parse("1.3.6.1.4.1.3709.3.6.18.2.1.2");
        public static readonly Oid DmosPonTotal = Oid.Parse("1.3.6.1.4.1.3709.3.6.18.2.1.3");
        public static readonly Oid DmosPonOnline = Oid.Parse("1.3.6.1.4.1.3709.3.6.18.2.1.5");
        public static readonly Oid DmosPonOffline = Oid.Parse("1.3.6.1.4.1.3709.3.6.18.2.1.6");

        // UCD-SNMP-MIB — memória em KB
        public static readonly Oid UcdMemTotal = Oid.Parse("1.3.6.1.4.1.2021.4.5.0");
        /// <summary>
        /// Available memory as reported here excludes buffers and cache, which are read separately.
        /// </summary>
        public static readonly Oid UcdMemAvail = Oid.Parse("1.3.6.1.4.1.2021.4.6.0");
        public static readonly Oid UcdMemBuffer = Oid.Parse("1.3.6.1.4.1.2021.4.14.0");
        public static readonly Oid UcdMemCached = Oid.Parse("1.3.6.1.4.1.2021.4.15.0");

        // Ubiquiti UFiber OLT. Árvore em .1.3.6.1.4.1.41112.1.5.
        public const string Uf = "1.3.6.1.4.1.41112.1.5.";
        /// <summary>
        /// Same arcs as the Uf string without its trailing dot; the dotted string serves prefix
        /// tests, this Oid names the subtree root.
        /// </summary>
        public static readonly Oid UfiberRoot = Oid.Parse("1.3.6.1.4.1.41112.1.5");
        // mfg-system
        public static readonly Oid UfModel = Oid.Parse("1.3.6.1.4.1.41112.1.5.1.1.0");
        public static readonly Oid UfFirmware = Oid.Parse("1.3.6.1.4.1.41112.1.5.1.3.0");
        // mfg-psu
        public static readonly Oid UfPsuPresent = Oid.Parse("1.3.6.1.4.1.41112.1.5.3.2.1.2");
        /// <summary>
        /// SensorInfo shows a psu-kind sensor as "OK", or as "FALHA" followed by the raw value when
        /// IsFailure is set.
        /// </summary>
        public static readonly Oid UfPsuStatus = Oid.Parse("1.3.6.1.4.1.41112.1.5.3.2.1.3");
        // mfg-sensors
        public static readonly Oid UfTemperature = Oid.Parse("1.3.6.1.4.1.41112.1.5.4.2.1.3");
        public static readonly Oid UfFanSpeed = Oid.Parse("1.3.6.1.4.1.41112.1.5.5.2.1.3");
        // geponOnuList
        public static readonly Oid UfOnuSerial = Oid.Parse("1.3.6.1.4.1.41112.1.5.6.2.1.1");
        public static readonly Oid UfOnuName = Oid.Parse("1.3.6.1.4.1.41112.1.5.6.2.1.2");
        public static readonly Oid UfOnuStatus = Oid.Parse("1.3.6.1.4.1.41112.1.5.6.2.1.3");
        public static readonly Oid UfOnuModel = Oid.Parse("1.3.6.1.4.1.41112.1.5.6.2.1.4");
        /// <summary>
        /// The port number groups ONUs per PON port, which PonPort totals into online and offline
        /// counts.
        /// </summary>
        public static readonly Oid UfOnuPort = Oid.Parse("1.3.6.1.4.1.41112.1.5.6.2.1.5");
        public static readonly Oid UfOnuUptime = Oid.Parse("1.3.6.1.4.1.41112.1.5.6.2.1.6");
        public static readonly Oid UfOnuDistance = Oid.Parse("1.3.6.1.4.1.41112.1.5.6.2.1.8");
        /// <summary>
        /// OnuInfo keeps a signal in hundredths of dBm; its SignalDbm turns -2150 into -21.5.
        /// </summary>
        public static readonly Oid UfOnuRx = Oid.Parse("1.3.6.1.4.1.41112.1.5.6.2.1.9");
        public static readonly Oid UfOnuTxBytes = Oid.Parse("1.3.6.1.4.1.41112.1.5.6.2.1.10");
        public static readonly Oid UfOnuRxBytes = Oid.Parse("1.3.6.1.4.1.41112.1.5.6.2.1.11");
        // mfg-switch
        public static readonly Oid UfPortName = Oid.Parse("1.3.6.1.4.1.41112.1.5.7.2.1.2");
        /// <summary>
        /// Per-port switch rows; the SFP vendor and model columns share the port's row index.
        /// </summary>
        public static readonly Oid UfPortStatus = Oid.Parse("1.3.6.1.4.1.41112.1.5.7.2.1.3");
        public static readonly Oid UfPortSfpVendor = Oid.Parse("1.3.6.1.4.1.41112.1.5.7.2.1.4");
        public static readonly Oid UfPortSfpModel = Oid.Parse("1.3.6.1.4.1.41112.1.5.7.2.1.5");
        /// <summary>
        /// Byte counters per port, stored as ulong like the ONU byte counters.
        /// </summary>
        public static readonly Oid UfPortTxBytes = Oid.Parse("1.3.6.1.4.1.41112.1.5.7.2.1.6");
        public static readonly Oid UfPortRxBytes = Oid.Parse("1.3.6.1.4.1.41112.1.5.7.2.1.7");
    }
}
