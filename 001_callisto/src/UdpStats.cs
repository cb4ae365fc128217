/*
 * Holds four process-wide counters in static fields, read and set through static properties, and
 * Reset sets all four back to zero. The setters are public, so callers change a count by assigning
 * through a property. For example, UdpStats.AckInfoHits++ reads the value and then writes it back.
 */
namespace callisto
{
    class UdpStats
    {
       static int ackinfo_hits = 0;
       static int sendinfo_hits = 0;
       static int ips_ack_hits = 0;
       static int sendips_hits = 0;

       public static void Reset()
       {
          ackinfo_hits = 0;
          sendinfo_hits = 0;
          ips_ack_hits = 0;
          sendips_hits = 0;
       }

       public static int AckInfoHits
       {
          get { return ackinfo_hits; }
          set { ackinfo_hits = value; }
       }

       public static int SendInfoHits
       {
          get { return sendinfo_hits; }
          set { sendinfo_hits = value; }
       }

       public static int IpsAckHits
       {
          get { return ips_ack_hits; }
          set { ips_ack_hits = value; }
       }

       public static int SendIpsHits
       {
          get { return sendips_hits; }
          set { sendips_hits = value; }
       }
    }
}
