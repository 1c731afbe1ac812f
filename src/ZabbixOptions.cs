using System.Collections.Generic;

namespace ObvoLin
{
    /// <summary>O que entra no template Zabbix; MainForm.BuildZabbixOptions preenche a partir da aba Zabbix.</summary>
    public sealed class ZabbixOptions
    {
        public string TemplateName = "ObvoLin SNMP", GroupName = "Templates", Description = "";
        public Vendor Vendor;
        public bool System, IfTraffic, IfStatus, IfErrors, IfUtil, Health, Optics, Bgp, Wireless, Pon;
        public bool AirOs8, UcdMemory, OpticMicroWatt, UseHC = true;
        public bool IfOnlyWithDescription, IfOnlyAdminUp, IfSkipVirtual;
        /// <summary>Utilização máxima (%) e potência Rx mínima (dBm) dos alertas.</summary>
        public int UtilMax = 90, OpticRxMin = -25;
        /// <summary>Zabbix intervals such as "1m" or "30s".</summary>
        public string TrafficDelay = "1m", StatusDelay = "1m", OtherDelay = "5m";
        public List<CustomOid> Custom = new List<CustomOid>();
    }

    /// <summary>Um OID marcado na aba Walk que vira item próprio do template.</summary>
    public sealed class CustomOid
    {
        public string Oid = "", Name = "";
        /// <summary>The ASN.1 tag of the value read in the walk.</summary>
        public byte Type;
    }
}
