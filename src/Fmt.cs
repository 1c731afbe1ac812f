/*
 * Turns raw numbers into short display strings: decimal bit rates, compact speeds, byte sizes in
 * 1024 steps, tick counts as uptime, and small status codes as words. The static methods share no
 * state and can be called in any order.
 */
namespace ObvoLin
{
    public static class Fmt
    {
        public static string Bps(double v)
        {
            // The Gbps cutoff is 999,995,000 rather than 1e9 because Mbps shows two decimals, so
            // 999,995,000 would show "1000.00 Mbps".
            if (v >= 999995000d)
            {
                return (v / 1e9).ToString("0.00") + " Gbps";
            }
            // Kbps has one decimal, so 999,950 would show "1000.0 Kbps".
            if (v >= 999950d)
            {
                return (v / 1e6).ToString("0.00") + " Mbps";
            }
            // bps has no decimals, so 999.5 would show "1000 bps".
            if (v >= 999.5d)
            {
                return (v / 1e3).ToString("0.0") + " Kbps";
            }
            return v.ToString("0") + " bps";
        }
        public static string Speed(double v)
        {
            // Zero and negative values show as a dash.
            if (v <= 0d)
            {
                return "-";
            }
            if (v >= 1e9)
            {
                // "0.##" drops trailing zeros, so 1,500,000 shows "1.5 M" and 2e9 shows "2 G".
                return (v / 1e9).ToString("0.##") + " G";
            }
            if (v >= 1e6)
            {
                return (v / 1e6).ToString("0.##") + " M";
            }
            if (v >= 1e3)
            {
                return (v / 1e3).ToString("0.##") + " K";
            }
            return v.ToString("0");
        }
        public static string Bytes(double v)
        {
            string[] U = new string[] { "B", "KB", "MB", "GB", "TB", "PB" };
            int i = 0;
            // Values of 1024 PB or more stay in PB; 1536 gives "1.50 KB".
            while (v >= 1024d && i < U.Length - 1)
            {
                v /= 1024d;
                i++;
            }
            return v.ToString(i == 0 ? "0" : "0.00") + " " + U[i];
        }
        public static string Uptime(ulong ticks)
        {
            // Ticks count hundredths of a second, so 8,640,000 ticks is 86,400 s and shows "1d 00h
            // 00m 00s".
            ulong s = ticks / 100ul;
            return string.Format("{0}d {1:00}h {2:00}m {3:00}s", s / 86400ul, (s / 3600ul) % 24ul, (s / 60ul) % 60ul, s % 60ul);
        }
        public static string Status(int s)
        {
            switch (s)
            {
                case 1:
                    return "UP";
                case 2:
                    return "DOWN";
                case 3:
                    return "TESTING";
                case 4:
                    return "UNKNOWN";
                case 5:
                    return "DORMANT";
                case 6:
                    return "NOT PRESENT";
                case 7:
                    return "LOWER DOWN";
                // Any code outside 0–7 falls through to its plain number.
                case 0:
                    return "-";
                default:
                    return s.ToString();
            }
        }
    }
}
