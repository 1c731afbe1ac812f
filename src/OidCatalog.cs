/*
 * Holds a fixed catalog of SNMP OIDs and answers lookups against it. The static constructor fills
 * two dictionaries through Mod and Obj: one maps subtree OIDs to module titles, the other maps
 * column or scalar OIDs to names and descriptions. Lookup, ModuleTitle, ModuleOf and ExcludedRoot
 * all turn an OID into its best match, trying progressively shorter prefixes or fixed
 * vendor-specific depths. ZabbixHint turns an ASN.1 type and object name into a configuration
 * hint. Mod and Obj are private and called only from the static constructor, so the dictionaries
 * are complete and no longer change by the time any public member runs.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ObvoLin
{
    // Catálogo de OIDs conhecidos: MIB-2 padrão e módulos de fornecedor.
    public static class OidCatalog
    {
        /// <summary>
        /// Keys are dotted OID strings with no leading dot, such as "1.3.6.1.2.1.1.5". Lookup
        /// builds its candidate keys by joining the parts with '.', so a key written in any other
        /// form is never found.
        /// </summary>
        private static readonly Dictionary<string, OidInfo> objects =
            new Dictionary<string, OidInfo>();
        /// <summary>
        /// Keys are dotted subtree OIDs. ModuleTitle builds candidate keys with Oid.ToString, so a
        /// key only matches if it is written in that exact form.
        /// </summary>
        private static readonly Dictionary<string, string> modules =
            new Dictionary<string, string>();

        // Ramos ignorados por padrão na descoberta (ruído): tabelas de endereços
        // MAC de bridge e TPs de VLAN.
        public static readonly string[] Excluded = new[] {
            "1.3.6.1.2.1.3",            // AT: tabela de ARP/MAC
            "1.3.6.1.2.1.4.21",         // ipRouteTable
            "1.3.6.1.2.1.4.22",         // ipNetToMediaTable
            "1.3.6.1.2.1.4.24",         // ipForward
            "1.3.6.1.2.1.4.35",         // ipNetToPhysicalTable
            "1.3.6.1.2.1.6.13",         // TCP connection table
            "1.3.6.1.2.1.6.19",
            "1.3.6.1.2.1.6.20",
            "1.3.6.1.2.1.7.5",          // UDP listener table
            "1.3.6.1.2.1.7.7",
            "1.3.6.1.2.1.15.6",         // BGP tabela de paths
            "1.3.6.1.2.1.17.4.3",       // Bridge dot1dTp (endereços MAC)
            "1.3.6.1.2.1.17.7.1.2.2"    // Q-BRIDGE TP address
        };

        // Ramos preenchidos na descoberta (todas as instâncias).
        public static readonly string[] Essential = new[] {
            "1.3.6.1.2.1.1",        // system
            "1.3.6.1.2.1.2",        // interfaces
            "1.3.6.1.2.1.31.1.1",   // ifXTable
            "1.3.6.1.2.1.4.20",     // ifAddrTable
            "1.3.6.1.2.1.47.1.1.1", // entPhysicalTable
            "1.3.6.1.2.1.25.2.3",   // hrStorageTable
            "1.3.6.1.2.1.25.3.3",   // hrProcessorTable
            "1.3.6.1.2.1.14.1",     // ospfRouterId
            "1.3.6.1.2.1.14.10",    // ospfNbrTable
            "1.3.6.1.2.1.15.2",     // bgpLocalAs
            "1.3.6.1.2.1.15.3",     // bgpPeerTable (sessões completas)
            "1.0.8802.1.1.2.1.4.1", // lldpRemTable
            "1.3.6.1.4.1.2011.5.25.31.1.1.1", // Huawei hwEntityTable (CPU, memória, temperatura)
            "1.3.6.1.4.1.2011.5.25.31.1.1.3", // Huawei hwEntityOpticalTable (DOM de SFP/GPON)
            "1.3.6.1.4.1.2011.6.157.1",       // Huawei
            "1.3.6.1.2.1.99.1.1",   // entPhySensorTable (tensão/corrente DC)
            "1.3.6.1.4.1.14988.1.1.3", // MikroTik mtxrHealthTable
            "1.3.6.1.4.1.14988.1.1.4", // MikroTik licença
            "1.3.6.1.4.1.14988.1.1.7", // MikroTik identificação
            "1.3.6.1.4.1.14988.1.1.19",// MikroTik mtxrOpticalTable (DOM de SFP/SFP+)
            "1.3.6.1.4.1.41112.1.4",// Ubiquiti airOS
            "1.3.6.1.4.1.10002.1.1.1", // Recursos do airOS: memória e carga
            "1.2.840.10036.3.1.2",  // Informações do dispositivo Wi-Fi (modelo/firmware airOS)
            "1.3.6.1.4.1.43356.2.1.2", // Mimosa (canais/chains/EVM/taxas do enlace)
            "1.3.6.1.4.1.3709.3.6.4",  // Datacom DmOS CPU
            "1.3.6.1.4.1.3709.3.6.6",  // Datacom DmOS sensores
            "1.3.6.1.4.1.3709.3.6.8",  // Datacom DmOS DOM SFP
            "1.3.6.1.4.1.3709.3.6.11", // Datacom DmOS info de equipamento
            "1.3.6.1.4.1.3709.3.6.18"  // Datacom DmOS PON/ONU
        };

        // Ramos grandes: em OIDs-raiz pedem-se as subárvores completas.
        public static readonly string[] CompleteRoots = new[] {
            "1.3.6.1.2.1", "1.0.8802.1.1.2", "1.2.840.10036", "1.3.6.1.4.1"
        };

        /// <summary>
        /// The runtime runs this once, before the first access to any member. Registration order
        /// only matters for duplicate keys, because Mod and Obj assign through the indexer and the
        /// later call overwrites the earlier one without an exception.
        /// </summary>
        static OidCatalog()
        {
            // Both broad and narrow subtrees are registered, for example "1.3.6.1.4.1.2011" and
            // "1.3.6.1.4.1.2011.5.25.31". This lets ModuleTitle return the most specific title
            // that exists.
            Mod("1.3.6.1.2.1.1",                    "Sistema (SNMPv2-MIB::system)");
            Mod("1.3.6.1.2.1.2",                    "Interfaces (IF-MIB::interfaces)");
            Mod("1.3.6.1.2.1.4",                    "IP (IP-MIB)");
            Mod("1.3.6.1.2.1.5",                    "ICMP");
            Mod("1.3.6.1.2.1.6",                    "TCP");
            Mod("1.3.6.1.2.1.7",                    "UDP");
            Mod("1.3.6.1.2.1.10",                   "Transmissão (MPLS, Ethernet-like, etc.)");
            Mod("1.3.6.1.2.1.11",                   "Estatísticas SNMP");
            Mod("1.3.6.1.2.1.14",                   "OSPF (OSPF-MIB)");
            Mod("1.3.6.1.2.1.15",                   "BGP (BGP4-MIB)");
            Mod("1.3.6.1.2.1.16",                   "RMON");
            Mod("1.3.6.1.2.1.17",                   "Bridge / VLAN (BRIDGE-MIB, Q-BRIDGE-MIB)");
            Mod("1.3.6.1.2.1.25",                   "Host Resources (HOST-RESOURCES-MIB)");
            Mod("1.3.6.1.2.1.31",                   "Interfaces estendidas (IF-MIB::ifMIB)");
            Mod("1.3.6.1.2.1.47",                   "Hardware (ENTITY-MIB)");
            Mod("1.3.6.1.2.1.99",                   "Sensores (ENTITY-SENSOR-MIB)");
            Mod("1.0.8802.1.1.2",                   "Vizinhos LLDP (LLDP-MIB)");
            Mod("1.3.6.1.4.1.2011.5.25.31",         "Huawei - Hardware (HUAWEI-ENTITY-EXTENT-MIB)");
            Mod("1.3.6.1.4.1.2011.5.25.177",        "Huawei - BGP (HUAWEI-BGP-VPN-MIB)");
            Mod("1.3.6.1.4.1.2011.5.25.42",         "Huawei - L2 / VLAN (HUAWEI-L2IF/L2VLAN-MIB)");
            Mod("1.3.6.1.4.1.2011",                 "Huawei");
            Mod("1.3.6.1.4.1.14988.1",              "MikroTik (MIKROTIK-MIB)");
            Mod("1.3.6.1.4.1.14988",                "MikroTik");

            // The prefix ends with a dot, so each suffix is appended directly: mt + "3.10" gives
            // "1.3.6.1.4.1.14988.1.1.3.10".
            const string mt = "1.3.6.1.4.1.14988.1.1.";
            Obj(mt + "3.10",       "mtxrHlTemperature",            "Temperatura (0,1 °C) - RouterOS 6");
            Obj(mt + "3.11",       "mtxrHlProcessorTemperature",   "Temperatura da CPU (0,1 °C)");
            Obj(mt + "3.100.1.2",  "mtxrGaugeName",                "Nome do sensor (temperatura, ventilador, fonte...)");
            Obj(mt + "3.100.1.3",  "mtxrGaugeValue",               "Valor do sensor (unidade na coluna mtxrGaugeUnit)");
            Obj(mt + "3.100.1.4",  "mtxrGaugeUnit",                "Unidade (1=°C, 2=rpm, 3=0,1 V, 4=0,1 A, 5=0,1 W, 6=estado)");
            Obj(mt + "4.1",        "mtxrLicSoftwareId",            "Software ID da licença");
            Obj(mt + "4.3",        "mtxrLicUpgrUntil",             "Nível da licença");
            Obj(mt + "4.4",        "mtxrLicVersion",               "Versão do RouterOS");
            Obj(mt + "7.3",        "mtxrSerialNumber",             "Número de série");
            Obj(mt + "7.4",        "mtxrFirmwareVersion",          "Firmware (RouterBOOT)");
            Obj(mt + "7.7",        "mtxrFirmwareUpgradeVersion",   "Firmware disponível para upgrade");
            Obj(mt + "7.8",        "mtxrBoardName",                "Modelo da placa");
            Obj(mt + "19.1.1.2",   "mtxrOpticalName",              "Interface do módulo óptico (índice = ifIndex)");
            Obj(mt + "19.1.1.3",   "mtxrOpticalRxLoss",            "Perda de sinal (1 = sem luz)");
            Obj(mt + "19.1.1.4",   "mtxrOpticalTxFault",           "Falha de transmissão");
            Obj(mt + "19.1.1.5",   "mtxrOpticalWavelength",        "Comprimento de onda (0,01 nm)");
            Obj(mt + "19.1.1.6",   "mtxrOpticalTemperature",       "Temperatura do SFP (°C)");
            Obj(mt + "19.1.1.7",   "mtxrOpticalSupplyVoltage",     "Tensão do SFP (mV)");
            Obj(mt + "19.1.1.8",   "mtxrOpticalTxBiasCurrent",     "Corrente de bias (mA)");
            Obj(mt + "19.1.1.9",   "mtxrOpticalTxPower",           "Potência transmitida (0,001 dBm)");
            Obj(mt + "19.1.1.10",  "mtxrOpticalRxPower",           "Potência recebida (0,001 dBm)");
            Obj(mt + "19.1.1.11",  "mtxrOpticalVendorName",        "Fabricante do SFP");
            Obj(mt + "19.1.1.12",  "mtxrOpticalVendorSerial",      "Número de série do SFP");
            Obj(mt + "19.1.1.14",  "mtxrOpticalPartNumber",        "Modelo (part number) do SFP");

            // These module entries sit under subtrees that ModuleOf cuts to eight parts for
            // non-Huawei, non-MikroTik enterprises. For example, a DmOS OID becomes
            // "1.3.6.1.4.1.3709", which matches "Datacom" exactly. The deeper DmOS titles are
            // reached only when ModuleTitle is given those longer OIDs itself.
            Mod("1.3.6.1.4.1.43356",                "Mimosa / Airspan (MIMOSA-NETWORKS-BFIVE-MIB)");
            Mod("1.3.6.1.4.1.3709",                 "Datacom");
            Mod("1.3.6.1.4.1.3709.3.6.4",           "Datacom DmOS - CPU e memória");
            Mod("1.3.6.1.4.1.3709.3.6.6",           "Datacom DmOS - temperaturas e ventiladores");
            Mod("1.3.6.1.4.1.3709.3.6.8",           "Datacom DmOS - DOM dos SFPs");
            Mod("1.3.6.1.4.1.3709.3.6.11",          "Datacom DmOS - inventário");
            Mod("1.3.6.1.4.1.3709.3.6.18",          "Datacom DmOS - portas PON e ONUs");

            // Same pattern as mt: the prefix ends in '.', and each Obj call appends the relative
            // column path.
            const string mo = "1.3.6.1.4.1.43356.2.1.2.";
            Obj(mo + "1.2",     "mimosaSerialNumber",       "Número de série");
            Obj(mo + "1.3",     "mimosaFirmwareVersion",    "Firmware");
            Obj(mo + "1.8",     "mimosaInternalTemp",       "Temperatura interna (0,1 °C)");
            Obj(mo + "1.9",     "mimosaRegion",             "Região / licença");
            Obj(mo + "3.1",     "mimosaLinkName",           "Nome do enlace");
            Obj(mo + "3.2",     "mimosaPeerMac",            "MAC do outro lado");
            Obj(mo + "3.3",     "mimosaLinkStatus",         "Status do link (1 = conectado)");
            Obj(mo + "3.4",     "mimosaLinkUptime",         "Tempo do link ativo");
            Obj(mo + "6.1.1.3", "mimosaChainRxPower",       "Rx por chain (0,1 dBm)");
            Obj(mo + "6.1.1.4", "mimosaChainNoise",         "Ruído por chain (0,1 dBm)");
            Obj(mo + "6.1.1.5", "mimosaChainSnr",           "SNR por chain (0,1 dB)");
            Obj(mo + "6.1.1.6", "mimosaChainFreq",          "Frequência da chain (MHz)");
            Obj(mo + "6.2.1.2", "mimosaStreamTxPhy",        "Taxa PHY Tx do stream (Mbps)");
            Obj(mo + "6.2.1.3", "mimosaStreamTxMcs",        "MCS Tx");
            Obj(mo + "6.2.1.5", "mimosaStreamRxPhy",        "Taxa PHY Rx do stream (Mbps)");
            Obj(mo + "6.2.1.6", "mimosaStreamRxMcs",        "MCS Rx");
            Obj(mo + "6.2.1.8", "mimosaStreamEvm",          "EVM (0,1 dB)");
            Obj(mo + "6.3.1.3", "mimosaChannelWidth",       "Largura do canal (MHz)");
            Obj(mo + "6.3.1.4", "mimosaChannelTxPower",     "Potência de transmissão (dBm)");
            Obj(mo + "6.3.1.5", "mimosaChannelCenterFreq",  "Frequência central (MHz)");
            Obj(mo + "6.6",     "mimosaTargetSignal",       "Sinal alvo (0,1 dBm)");
            Obj(mo + "6.8",     "mimosaTotalTxPhy",         "Taxa PHY total Tx (Mbps)");
            Obj(mo + "6.9",     "mimosaTotalRxPhy",         "Taxa PHY total Rx (Mbps)");

            // DmOS column suffixes are appended to this dotted prefix. For example, dm +
            // "4.1.2.1.2" gives "1.3.6.1.4.1.3709.3.6.4.1.2.1.2".
            const string dm = "1.3.6.1.4.1.3709.3.6.";
            Obj(dm + "4.1.2.1.2", "dmosCpuLoad",          "Uso de CPU (%) - índice chassi.slot");
            Obj(dm + "4.2.2.1.2", "dmosMemTotal",         "Memória total (bytes)");
            Obj(dm + "4.2.2.1.4", "dmosMemUsed",          "Memória usada (bytes)");
            Obj(dm + "6.1.3.1.2", "dmosSensorName",       "Nome do sensor de temperatura");
            Obj(dm + "6.1.3.1.3", "dmosSensorLimit",      "Limite de temperatura (0,1 °C)");
            Obj(dm + "6.1.3.1.6", "dmosSensorValue",      "Temperatura atual (0,1 °C)");
            Obj(dm + "6.1.4.1.2", "dmosFanName",          "Ventilador");
            Obj(dm + "6.1.4.1.4", "dmosFanSpeed",         "Rotação (rpm)");
            Obj(dm + "8.1.1.1.1", "dmosSfpTemperature",   "Temperatura do SFP (0,01 °C) - índice ifIndex");
            Obj(dm + "8.1.1.1.2", "dmosSfpVoltage",       "Tensão do SFP (0,01 V)");
            Obj(dm + "8.2.1.1.2", "dmosSfpRxPower",       "Potência Rx (0,01 dBm) - índice ifIndex.lane");
            Obj(dm + "8.2.1.1.3", "dmosSfpTxPower",       "Potência Tx (0,01 dBm)");
            Obj(dm + "8.2.1.1.4", "dmosSfpBias",          "Bias (0,01 mA)");
            Obj(dm + "11.3.1.5",  "dmosSfpVendor",        "Fabricante do SFP");
            Obj(dm + "11.3.1.7",  "dmosSfpPartNumber",    "Modelo do SFP");
            Obj(dm + "11.3.1.8",  "dmosSfpWavelength",    "Comprimento de onda");
            Obj(dm + "18.1.1",    "dmosOnuTotal",         "Total de ONUs da OLT");
            Obj(dm + "18.1.3",    "dmosOnuOnline",        "ONUs online (OLT)");
            Obj(dm + "18.1.4",    "dmosOnuOffline",       "ONUs offline (OLT)");
            Obj(dm + "18.2.1.2",  "dmosPonName",          "Porta PON");
            Obj(dm + "18.2.1.3",  "dmosPonOnuTotal",      "ONUs cadastradas na porta");
            Obj(dm + "18.2.1.5",  "dmosPonOnuOnline",     "ONUs online na porta");
            Obj(dm + "18.2.1.6",  "dmosPonOnuOffline",    "ONUs offline na porta");

            Mod("1.3.6.1.4.1.41112",                "Ubiquiti (UBNT-MIB airOS)");
            Mod("1.3.6.1.4.1.10002",                "Recursos do airOS (FROGFOOT-RESOURCES-MIB)");
            Mod("1.2.840.10036",                    "Wi-Fi IEEE 802.11 (IEEE802dot11-MIB)");

            const string ubnt = "1.3.6.1.4.1.41112.1.4.";
            // Each row is {suffix relative to ubnt, name, description}. The loop below reads
            // exactly indexes 0, 1 and 2, so every row needs all three entries.
            string[][] airos = new string[][] {
                new[] { "1.1.2", "ubntRadioMode",        "Modo (1=estação, 2=AP, 3=AP repetidor, 4=AP WDS)" },
                new[] { "1.1.3", "ubntRadioCCode",       "Código do país" },
                new[] { "1.1.4", "ubntRadioFreq",        "Frequência (MHz)" },
                new[] { "1.1.5", "ubntRadioDfsEnabled",  "DFS ativo" },
                new[] { "1.1.6", "ubntRadioTxPower",     "Potência de transmissão (dBm)" },
                new[] { "1.1.7", "ubntRadioDistance",    "Distância configurada / ACK (m)" },
                new[] { "1.1.8", "ubntRadioChainmask",   "Chainmask" },
                new[] { "1.1.9", "ubntRadioAntenna",     "Antena" },
                new[] { "2.1.2", "ubntRadioRssi",        "RSSI por chain" },
                new[] { "5.1.2", "ubntWlStatSsid",       "SSID" },
                new[] { "5.1.3", "ubntWlStatHideSsid",   "SSID oculto" },
                new[] { "5.1.4", "ubntWlStatApMac",      "MAC do AP" },
                new[] { "5.1.5", "ubntWlStatSignal",     "Sinal (dBm)" },
                new[] { "5.1.6", "ubntWlStatRssi",       "RSSI" },
                new[] { "5.1.7", "ubntWlStatCcq",        "CCQ (%)" },
                new[] { "5.1.8", "ubntWlStatNoiseFloor", "Ruído (dBm)" },
                new[] { "5.1.9", "ubntWlStatTxRate",     "Taxa de transmissão (bps)" },
                new[] { "5.1.10","ubntWlStatRxRate",     "Taxa de recepção (bps)" },
                new[] { "5.1.11","ubntWlStatSecurity",   "Segurança (none = rede aberta)" },
                new[] { "5.1.12","ubntWlStatWdsEnabled", "WDS ativo" },
                new[] { "5.1.13","ubntWlStatApRepeater", "AP repetidor" },
                new[] { "5.1.14","ubntWlStatChanWidth",  "Largura do canal (MHz)" },
                new[] { "5.1.15","ubntWlStatStaCount",   "Estações conectadas" },
                new[] { "6.1.2", "ubntAirMaxEnabled",    "airMAX ativo (1=sim)" },
                new[] { "6.1.3", "ubntAirMaxQuality",    "airMAX qualidade (%)" },
                new[] { "6.1.4", "ubntAirMaxCapacity",   "airMAX capacidade (%)" },
                new[] { "6.1.5", "ubntAirMaxPriority",   "airMAX prioridade" },
                new[] { "6.1.6", "ubntAirMaxNoAck",      "airMAX no-ACK" },
                new[] { "7.1.1", "ubntStaMac",           "MAC da estação" },
                new[] { "7.1.2", "ubntStaName",          "Nome da estação" },
                new[] { "7.1.3", "ubntStaSignal",        "Sinal da estação (dBm)" },
                new[] { "7.1.4", "ubntStaNoiseFloor",    "Ruído na estação (dBm)" },
                new[] { "7.1.5", "ubntStaDistance",      "Distância (m)" },
                new[] { "7.1.6", "ubntStaCcq",           "CCQ da estação (%)" },
                new[] { "7.1.7", "ubntStaAmp",           "airMAX prioridade" },
                new[] { "7.1.8", "ubntStaAmq",           "airMAX qualidade (%)" },
                new[] { "7.1.9", "ubntStaAmc",           "airMAX capacidade (%)" },
                new[] { "7.1.10","ubntStaLastIp",        "Último IP" },
                new[] { "7.1.11","ubntStaTxRate",        "Taxa de transmissão (bps)" },
                new[] { "7.1.12","ubntStaRxRate",        "Taxa de recepção (bps)" },
                new[] { "7.1.13","ubntStaTxBytes",       "Bytes enviados" },
                new[] { "7.1.14","ubntStaRxBytes",       "Bytes recebidos" },
                new[] { "7.1.15","ubntStaConnTime",      "Tempo conectado" }
            };
            // Example: the row {"5.1.5", "ubntWlStatSignal", ...} registers
            // "1.3.6.1.4.1.41112.1.4.5.1.5".
            foreach (string[] a in airos) Obj(ubnt + a[0], a[1], a[2]);

            // These resource objects lie under the "1.3.6.1.4.1.10002.1.1.1" branch listed in
            // Essential, and the module title comes from the "1.3.6.1.4.1.10002" entry.
            Obj("1.3.6.1.4.1.10002.1.1.1.1.1", "memTotal",  "Memória total (KB)");
            Obj("1.3.6.1.4.1.10002.1.1.1.1.2", "memFree",   "Memória livre (KB)");
            Obj("1.3.6.1.4.1.10002.1.1.1.1.3", "memBuffer", "Memória em buffers (KB)");
            Obj("1.3.6.1.4.1.10002.1.1.1.1.4", "memCache",  "Memória em cache (KB)");
            Obj("1.3.6.1.4.1.10002.1.1.1.4.2.1.3", "loadValue", "Carga média (x100) - 1, 5 e 15 min");

            Obj("1.2.840.10036.3.1.2.1.2", "dot11manufacturerName",        "Fabricante");
            Obj("1.2.840.10036.3.1.2.1.3", "dot11manufacturerProductName", "Modelo");
            Obj("1.2.840.10036.3.1.2.1.4", "dot11manufacturerProductVersion", "Firmware");

            // Registered at column level, so Lookup returns the sensor row index as the instance
            // for each value fetched from entPhySensorTable.
            Obj("1.3.6.1.2.1.99.1.1.1.1",  "entPhySensorType",      "Tipo do sensor (8=°C, 10=rpm, 4=V DC, 14=dBm)");
            Obj("1.3.6.1.2.1.99.1.1.1.2",  "entPhySensorScale",     "Escala (9 = unidades, 8 = mili)");
            Obj("1.3.6.1.2.1.99.1.1.1.3",  "entPhySensorPrecision", "Casas decimais");
            Obj("1.3.6.1.2.1.99.1.1.1.4",  "entPhySensorValue",     "Valor do sensor");
            Obj("1.3.6.1.2.1.99.1.1.1.5",  "entPhySensorOperStatus","Estado do sensor (1=ok)");

            // Scalars are registered without the trailing ".0". Lookup matches the eight-part key
            // and leaves "0" as the instance part.
            Obj("1.3.6.1.2.1.1.1",  "sysDescr",      "Descrição do sistema (modelo e versão)");
            Obj("1.3.6.1.2.1.1.2",  "sysObjectID",   "Identificador do modelo");
            Obj("1.3.6.1.2.1.1.3",  "sysUpTime",     "Tempo ligado (centésimos de segundo)");
            Obj("1.3.6.1.2.1.1.4",  "sysContact",    "Contato");
            Obj("1.3.6.1.2.1.1.5",  "sysName",       "Nome do equipamento");
            Obj("1.3.6.1.2.1.1.6",  "sysLocation",   "Localização");
            Obj("1.3.6.1.2.1.1.7",  "sysServices",   "Serviços");
            Obj("1.3.6.1.2.1.2.1",  "ifNumber",      "Quantidade de interfaces");

            // Index 0 is an empty placeholder, so an array index equals the table column number.
            // The loop starts at 1 and skips it.
            string[] ifA = { "", "ifIndex", "ifDescr", "ifType", "ifMtu", "ifSpeed",
                "ifPhysAddress", "ifAdminStatus", "ifOperStatus", "ifLastChange",
                "ifInOctets", "ifInUcastPkts", "ifInNUcastPkts", "ifInDiscards", "ifInErrors",
                "ifInUnknownProtos", "ifOutOctets", "ifOutUcastPkts", "ifOutNUcastPkts",
                "ifOutDiscards", "ifOutErrors", "ifOutQLen", "ifSpecific" };
            // Must have exactly as many entries as ifA, with matching positions. The loop bound
            // comes from ifA.Length, so a shorter ifD throws IndexOutOfRangeException inside the
            // static constructor, and every later use of the class then fails.
            string[] ifD = { "", "Índice da interface", "Nome/descrição do sistema",
                "Tipo da interface", "MTU", "Velocidade (bps, até 4 Gbps)",
                "Endereço MAC", "Status administrativo (1=up, 2=down)",
                "Status operacional (1=up, 2=down)", "Última mudança de status",
                "Bytes recebidos (32 bits)", "Pacotes unicast recebidos", "Pacotes não-unicast recebidos",
                "Descartes na entrada", "Erros na entrada", "Protocolos desconhecidos",
                "Bytes enviados (32 bits)", "Pacotes unicast enviados", "Pacotes não-unicast enviados",
                "Descartes na saída", "Erros na saída", "Fila de saída", "Específico" };
            // Example: i = 10 registers "1.3.6.1.2.1.2.2.1.10" as ifInOctets, "Bytes recebidos (32
            // bits)".
            for (int i = 1; i < ifA.Length; i++)
                Obj("1.3.6.1.2.1.2.2.1." + i, ifA[i], ifD[i]);

            // Same layout as ifA: slot 0 is unused and index i is column i of ifXTable's entry.
            // ifName is column 1 and ifHCInOctets is column 6.
            string[] ifxA = { "", "ifName", "ifInMulticastPkts", "ifInBroadcastPkts", "ifOutMulticastPkts",
                "ifOutBroadcastPkts", "ifHCInOctets", "ifHCInUcastPkts", "ifHCInMulticastPkts",
                "ifHCInBroadcastPkts", "ifHCOutOctets", "ifHCOutUcastPkts", "ifHCOutMulticastPkts",
                "ifHCOutBroadcastPkts", "ifLinkUpDownTrapEnable", "ifHighSpeed", "ifPromiscuousMode",
                "ifConnectorPresent", "ifAlias", "ifCounterDiscontinuityTime" };
            // Must stay aligned with ifxA and be at least as long, for the same reason as ifD.
            string[] ifxD = { "", "Nome da interface", "Multicast recebido", "Broadcast recebido",
                "Multicast enviado", "Broadcast enviado", "Bytes recebidos (64 bits) - use para tráfego",
                "Unicast recebido (64 bits)", "Multicast recebido (64 bits)", "Broadcast recebido (64 bits)",
                "Bytes enviados (64 bits) - use para tráfego", "Unicast enviado (64 bits)",
                "Multicast enviado (64 bits)", "Broadcast enviado (64 bits)", "Trap de link up/down",
                "Velocidade (Mbps)", "Modo promíscuo", "Conector presente",
                "Descrição configurada (description)", "Descontinuidade dos contadores" };
            // Example: i = 6 registers "1.3.6.1.2.1.31.1.1.1.6" as ifHCInOctets.
            for (int i = 1; i < ifxA.Length; i++)
                Obj("1.3.6.1.2.1.31.1.1.1." + i, ifxA[i], ifxD[i]);

            // ipAddrTable rows are indexed by the IP address itself, so Lookup's instance for
            // these columns is the four address parts.
            Obj("1.3.6.1.2.1.4.20.1.1", "ipAdEntAddr",        "Endereço IP");
            Obj("1.3.6.1.2.1.4.20.1.2", "ipAdEntIfIndex",     "ifIndex do endereço IP");
            Obj("1.3.6.1.2.1.4.20.1.3", "ipAdEntNetMask",     "Máscara");
            Obj("1.3.6.1.2.1.4.20.1.4", "ipAdEntBcastAddr",   "Broadcast");
            Obj("1.3.6.1.2.1.4.20.1.5", "ipAdEntReasmMaxSize","Reassembly máximo");

            // Column-numbered like ifA, with slot 0 unused. Position 5 is entPhysicalClass and
            // position 13 is entPhysicalModelName.
            string[] pA = { "", "entPhysicalIndex", "entPhysicalDescr", "entPhysicalVendorType",
                "entPhysicalContainedIn", "entPhysicalClass", "entPhysicalParentRelPos",
                "entPhysicalName", "entPhysicalHardwareRev", "entPhysicalFirmwareRev",
                "entPhysicalSoftwareRev", "entPhysicalSerialNum", "entPhysicalMfgName",
                "entPhysicalModelName", "entPhysicalAlias", "entPhysicalAssetID", "entPhysicalIsFRU" };
            // Must stay aligned with pA entry for entry, because the loop indexes both arrays with
            // the same i up to pA.Length.
            string[] pD = { "", "Índice", "Descrição do componente", "Tipo do fabricante",
                "Contido em", "Classe (3=chassi, 9=módulo, 10=porta)", "Posição", "Nome do componente",
                "Revisão de hardware", "Firmware", "Software", "Número de série", "Fabricante",
                "Modelo", "Apelido", "Patrimônio", "Substituível em campo" };
            // Example: i = 11 registers "1.3.6.1.2.1.47.1.1.1.1.11" as entPhysicalSerialNum.
            for (int i = 1; i < pA.Length; i++)
                Obj("1.3.6.1.2.1.47.1.1.1.1." + i, pA[i], pD[i]);

            // hrStorageSize and hrStorageUsed count allocation units. Bytes are the product with
            // hrStorageAllocationUnits, for example 1000 units × 4096 = 4,096,000 bytes.
            Obj("1.3.6.1.2.1.25.2.3.1.3", "hrStorageDescr",            "Descrição do armazenamento");
            Obj("1.3.6.1.2.1.25.2.3.1.4", "hrStorageAllocationUnits",  "Unidade de alocação (bytes)");
            Obj("1.3.6.1.2.1.25.2.3.1.5", "hrStorageSize",             "Tamanho (em unidades)");
            Obj("1.3.6.1.2.1.25.2.3.1.6", "hrStorageUsed",             "Usado (em unidades)");
            Obj("1.3.6.1.2.1.25.3.3.1.2", "hrProcessorLoad",           "Uso de CPU (%)");

            // ospfRouterId is registered as "1.3.6.1.2.1.14.1.1" and is reached because Essential
            // lists the "1.3.6.1.2.1.14.1" branch.
            Obj("1.3.6.1.2.1.14.1.1",  "ospfRouterId",    "Router ID OSPF");
            Obj("1.3.6.1.2.1.14.10.1.1","ospfNbrIpAddr",  "IP do vizinho OSPF");
            Obj("1.3.6.1.2.1.14.10.1.3","ospfNbrRtrId",   "Router ID do vizinho");
            Obj("1.3.6.1.2.1.14.10.1.6","ospfNbrState",   "Estado do vizinho (8=full)");

            // This scalar key sits one level above the bgpPeerTable column keys built below, so
            // the two never collide.
            Obj("1.3.6.1.2.1.15.2",     "bgpLocalAs",       "AS local");
            // Column-numbered with slot 0 unused: bgpPeerState is column 2 and bgpPeerRemoteAs is
            // column 9.
            string[] bgpA = { "", "bgpPeerIdentifier", "bgpPeerState", "bgpPeerAdminStatus",
                "bgpPeerNegotiatedVersion", "bgpPeerLocalAddr", "bgpPeerLocalPort", "bgpPeerRemoteAddr",
                "bgpPeerRemotePort", "bgpPeerRemoteAs", "bgpPeerInUpdates", "bgpPeerOutUpdates",
                "bgpPeerInTotalMessages", "bgpPeerOutTotalMessages", "bgpPeerLastError",
                "bgpPeerFsmEstablishedTransitions", "bgpPeerFsmEstablishedTime", "bgpPeerConnectRetryInterval",
                "bgpPeerHoldTime", "bgpPeerKeepAlive" };
            // Must match bgpA position by position. A missing description shifts every later
            // column's text or makes the loop throw during static initialization.
            string[] bgpD = { "", "Router ID do peer", "Estado da sessão (6=established)",
                "Status administrativo (2=start)", "Versão BGP", "IP local", "Porta local",
                "IP do peer", "Porta do peer", "AS do peer", "Updates recebidos", "Updates enviados",
                "Mensagens recebidas", "Mensagens enviadas", "Último erro", "Quantidade de quedas/subidas",
                "Tempo no estado atual (s)", "Retry de conexão", "Hold time", "Keepalive" };
            // Example: i = 2 registers "1.3.6.1.2.1.15.3.1.2" as bgpPeerState.
            for (int i = 1; i < bgpA.Length; i++)
                Obj("1.3.6.1.2.1.15.3.1." + i, bgpA[i], bgpD[i]);

            // Only some lldpRemTable columns are named. Any other column under this table makes
            // Lookup return null, because no shorter key in objects covers it.
            Obj("1.0.8802.1.1.2.1.4.1.1.5",  "lldpRemChassisId", "Chassis ID do vizinho");
            Obj("1.0.8802.1.1.2.1.4.1.1.7",  "lldpRemPortId",    "Porta do vizinho");
            Obj("1.0.8802.1.1.2.1.4.1.1.8",  "lldpRemPortDesc",  "Descrição da porta do vizinho");
            Obj("1.0.8802.1.1.2.1.4.1.1.9",  "lldpRemSysName",   "Nome do vizinho");
            Obj("1.0.8802.1.1.2.1.4.1.1.10", "lldpRemSysDesc",   "Descrição do vizinho");

            // These columns share the "1.3.6.1.4.1.2011.5.25.31" module, which ModuleOf produces
            // for them by keeping ten parts.
            Obj("1.3.6.1.4.1.2011.5.25.31.1.1.1.1.5",  "hwEntityCpuUsage",          "Uso de CPU da placa (%)");
            Obj("1.3.6.1.4.1.2011.5.25.31.1.1.1.1.6",  "hwEntityCpuUsageThreshold", "Limite de alarme de CPU (%)");
            Obj("1.3.6.1.4.1.2011.5.25.31.1.1.1.1.7",  "hwEntityMemUsage",          "Uso de memória da placa (%)");
            Obj("1.3.6.1.4.1.2011.5.25.31.1.1.1.1.8",  "hwEntityMemUsageThreshold", "Limite de alarme de memória (%)");
            Obj("1.3.6.1.4.1.2011.5.25.31.1.1.1.1.11", "hwEntityTemperature",       "Temperatura (°C)");

            // Registered at column level under the Essential hwEntityOpticalTable branch, so each
            // fetched value resolves to its column and the entity index is left as the instance.
            Obj("1.3.6.1.4.1.2011.5.25.31.1.1.3.1.1",   "hwEntityOpticalMode",         "Modo do módulo óptico");
            Obj("1.3.6.1.4.1.2011.5.25.31.1.1.3.1.2",   "hwEntityOpticalWaveLength",   "Comprimento de onda (nm)");
            Obj("1.3.6.1.4.1.2011.5.25.31.1.1.3.1.3",   "hwEntityOpticalTransDistance","Distância de transmissão");
            Obj("1.3.6.1.4.1.2011.5.25.31.1.1.3.1.4",   "hwEntityOpticalVendorSn",     "Número de série do SFP");
            Obj("1.3.6.1.4.1.2011.5.25.31.1.1.3.1.5",   "hwEntityOpticalTemperature",  "Temperatura do SFP (°C)");
            Obj("1.3.6.1.4.1.2011.5.25.31.1.1.3.1.6",   "hwEntityOpticalVoltage",      "Tensão do SFP");
            Obj("1.3.6.1.4.1.2011.5.25.31.1.1.3.1.7",   "hwEntityOpticalBiasCurrent",  "Corrente de bias do laser");
            Obj("1.3.6.1.4.1.2011.5.25.31.1.1.3.1.8",   "hwEntityOpticalRxPower",      "Potência óptica recebida (µW ou 0,01 dBm, depende do modelo)");
            Obj("1.3.6.1.4.1.2011.5.25.31.1.1.3.1.9",   "hwEntityOpticalTxPower",      "Potência óptica transmitida (µW ou 0,01 dBm, depende do modelo)");
        }

        /// <summary>
        /// Overwrites an existing title for the same key instead of throwing.
        /// </summary>
        private static void Mod(string oid, string title)
        {
            modules[oid] = title;
        }

        /// <summary>
        /// Overwrites an existing entry for the same key instead of throwing. The OidInfo is
        /// created with the same oid string used as the key.
        /// </summary>
        private static void Obj(string oid, string name, string descr)
        {
            objects[oid] = new OidInfo(oid, name, descr);
        }

        // Resolve um OID usando o catálogo; devolve a instância (sufixo não reconhecido).
        public static OidInfo Lookup(Oid oid, out string instance)
        {
            // An OID with fewer than two parts skips the search loop entirely and returns null.
            uint[] p = oid.Parts;
            var sb = new StringBuilder();
            // Slot k holds the dotted text of the first k parts. Slot 0 stays null and is never
            // read, because the search stops at length 2.
            string[] prefixes = new string[p.Length + 1];
            // Builds all prefixes in one pass. For parts {1,3,6,1,2,1,1,5,0}, slot 3 is "1.3.6"
            // and slot 9 is the full "1.3.6.1.2.1.1.5.0".
            for (int i = 0; i < p.Length; i++)
            {
                if (i > 0) sb.Append('.');
                sb.Append(p[i]);
                prefixes[i + 1] = sb.ToString();
            }
            // Tries the longest prefix first, so the most specific catalog entry wins. For
            // "1.3.6.1.2.1.1.5.0", length 9 misses and length 8 finds sysName. Only the objects
            // dictionary is searched, so an OID covered only by a module entry, such as one under
            // ICMP, yields null.
            for (int len = p.Length; len >= 2; len--)
            {
                OidInfo info;
                if (objects.TryGetValue(prefixes[len], out info))
                {
                    // Rebuilds the matched prefix as an Oid from its first len parts and lets
                    // oid.Suffix turn the remaining parts into the instance text. If the whole OID
                    // is itself a catalog key, the prefix is the full OID.
                    instance = oid.Suffix(new Oid(Slice(p, len)));
                    return info;
                }
            }
            // Callers must treat both the null result and the null instance as "not in the
            // catalog".
            instance = null;
            return null;
        }

        // Título amigável de um módulo (pelo OID mais específico do catálogo).
        public static string ModuleTitle(string moduleOid)
        {
            // Walks the prefixes of the parsed OID, longest first, stopping at two parts, in the
            // same way as Lookup.
            Oid o = Oid.Parse(moduleOid);
            for (int len = o.Length; len >= 2; len--)
            {
                // Builds each candidate key by going through Oid, so it must match the ToString
                // form used by the modules keys.
                string pfx = new Oid(Slice(o.Parts, len)).ToString();
                string title;
                // An exact match returns the bare title. A shorter match adds the requested OID:
                // "1.3.6.1.4.1.2011.6" finds "Huawei" and returns "Huawei (1.3.6.1.4.1.2011.6)".
                if (modules.TryGetValue(pfx, out title))
                    return len == o.Length ? title : title + " (" + moduleOid + ")";
            }
            // With no catalogued prefix, the caller gets the input text back unchanged rather than
            // null.
            return moduleOid;
        }

        // Módulo (OID do objeto do fornecedor) de um OID.
        public static Oid ModuleOf(Oid oid)
        {
            // Picks how many leading parts define the module, using fixed depths per vendor. The
            // order of the tests matters: the Huawei 2011.5.25 and MikroTik 14988.1.1 cases must
            // come before their shorter prefixes and the generic enterprise case, or they would
            // never be reached.
            uint[] p = oid.Parts;
            int keep;
            // Example: "1.3.6.1.4.1.2011.5.25.31.1.1.1.1.5" keeps 10 parts, giving
            // "1.3.6.1.4.1.2011.5.25.31", which is a registered module key. MikroTik
            // "1.3.6.1.4.1.14988.1.1.3.10" keeps 10 parts, giving "...14988.1.1.3". ModuleTitle
            // then resolves that to the "14988.1" title with the OID appended.
            if (StartsWith(p, 1, 3, 6, 1, 4, 1, 2011, 5, 25))
                keep = 10; // Huawei: 2011.5.25.<módulo>
            else if (StartsWith(p, 1, 3, 6, 1, 4, 1, 2011))
                keep = 9;
            else if (StartsWith(p, 1, 3, 6, 1, 4, 1, 14988, 1, 1))
                keep = 10; // MikroTik: 14988.1.1.<grupo>
            else if (StartsWith(p, 1, 3, 6, 1, 4, 1))
                keep = 8;
            else keep = 7; // MIB-2: 1.3.6.1.2.1.X
            // The final branch applies to every OID outside 1.3.6.1.4.1, not only MIB-2. For
            // example, an LLDP OID becomes "1.0.8802.1.1.2.1". Math.Min keeps Slice within bounds
            // when the OID is shorter than the chosen depth; otherwise Array.Copy would throw.
            return new Oid(Slice(p, Math.Min(keep, p.Length)));
        }

        // Ramo excluído da descoberta (ou null), pelo valor-raiz do OID.
        public static Oid ExcludedRoot(Oid oid)
        {
            // Parses every Excluded string again on each call and returns the first entry that
            // oid.StartsWith accepts. None of the listed roots is a prefix of another, so their
            // order does not change the result.
            foreach (string root in Excluded)
            {
                Oid r = Oid.Parse(root);
                if (oid.StartsWith(r)) return r;
            }
            return null;
        }

        /// <summary>
        /// Compares numeric parts, not text, so "1.3.6.1.4.1.20110" does not count as starting with
        /// 2011. The integer literals passed at the call sites convert implicitly to uint because
        /// they are non-negative constants.
        /// </summary>
        private static bool StartsWith(uint[] p, params uint[] prefix)
        {
            // A path shorter than the prefix can never match, and this check also keeps p[i] in
            // range in the loop.
            if (p.Length < prefix.Length) return false;
            for (int i = 0; i < prefix.Length; i++)
                if (p[i] != prefix[i]) return false;
            return true;
        }

        /// <summary>
        /// Copies the first len parts into a new array, so the result does not share storage with
        /// p. len must be between 0 and p.Length, otherwise Array.Copy throws. A len of 0 gives an
        /// empty array.
        /// </summary>
        public static uint[] Slice(uint[] p, int len)
        {
            var r = new uint[len];
            Array.Copy(p, r, len);
            return r;
        }

        /// <summary>
        /// Builds a short hint for configuring the value in Zabbix from the ASN.1 type tag, with
        /// adjustments based on the object name. The type constants in the case labels must be
        /// compile-time constants of AsnType.
        /// </summary>
        public static string ZabbixHint(byte type, string name, bool table)
        {
            string hint;
            switch (type)
            {
                // Counters only ever increase, so the hint asks for a per-second rate. Names
                // containing "Octets", such as ifHCInOctets, also get a ×8 step to turn bytes per
                // second into bits per second.
                case AsnType.Counter32: case AsnType.Counter64:
                    hint = "Numérico (float) + pré-processamento \"Change per second\""; 
                    if (name != null && name.IndexOf("Octets", StringComparison.Ordinal) >= 0)
                        hint += " + multiplicador 8 (unidade bps)";
                    break;
                case AsnType.Integer: case AsnType.Unsigned32:
                    // Integer columns whose name ends in "Status", such as ifOperStatus, get a
                    // value-mapping hint because their numbers are codes like 1=up and 2=down. A
                    // null name falls back to the plain integer hint.
                    hint = name != null && name.EndsWith("Status") ? "Numérico (inteiro) + mapeamento de valores" : "Numérico (inteiro)";
                    break;
                // TimeTicks count hundredths of a second, so ×0.01 gives seconds. For example,
                // 360000 ticks becomes 3600 s.
                case AsnType.TimeTicks: hint = "Numérico (float) + multiplicador 0.01 (unidade uptime)"; break;
                // An OBJECT IDENTIFIER is stored as text, like strings and addresses.
                case AsnType.OctetString: case AsnType.ObjectIdentifier: case AsnType.IpAddress:
                    // Types not listed, including Gauge32, end up in the default and get "-".
                    hint = "Caractere"; break;
                default: hint = "-"; break;
            }
            // The table suffix is added after any type hint, including "-", so a table column of
            // unknown type yields "-" followed by the discovery text.
            if (table) hint += "  ·  tabela: use descoberta (LLD) com {#SNMPINDEX}";
            return hint;
        }
    }
}
