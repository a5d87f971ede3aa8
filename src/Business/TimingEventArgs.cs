/*
 * Event data for protocol timing values; each value is nullable, so one that was not set stays
 * null instead of reading as zero.
 */
using System;

namespace MPSimulator.Business
{
	public class TimingEventArgs: EventArgs
	{
		public long? FdtPcd { get; set; }
		public long? FdtPicc { get; set; }
		public int? GuardTime { get; set; }
		public long? Fwt { get; set; }
		public int? SofLow { get; set; }
		public int? SofHigh { get; set; }
		public int? Eof { get; set; }
		public int? Egt { get; set; }
        public int? TR0 { get; set; }
        public int? TR1 { get; set; }

        public TimingEventArgs()
        {
        }
	}
}
