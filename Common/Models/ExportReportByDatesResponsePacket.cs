/*
 * Export report response holding a list of ExportedBurstInfo records.
 */
using System.Collections.Generic;

namespace Common.Models
{
    public class ExportReportByDatesResponsePacket : ResponsePacket
    {
        public List<ExportedBurstInfo> burst_info { get; set; }
    }
}
