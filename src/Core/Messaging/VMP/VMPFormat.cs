using System;

namespace Galsabex.Payments.Core.Messaging.VMP
{
	///<summary>
	///<para>
	///Defines a scope for a group of related message codes.  Each format 
	///defines a set of codes and/or data bounded to the format type/revision
	///that qualifies it.
	///</para>
	///</summary> 
	public abstract class VMPFormat
	{
		/// <summary>
		/// Each bank format sets a family code in bits 16 to 23 and ORs in a revision in the low 16
		/// bits. ETSL_v510, for example, is 0x00900510.
		/// </summary>
		public const UInt32 TXPlus_Unspecified = 0x00800000;
		public const UInt32 TXPlus_v344 = TXPlus_Unspecified | 0x00000344;

		public const UInt32 ETSL_Unspecified = 0x00900000;
		public const UInt32 ETSL_v505 = ETSL_Unspecified | 0x00000505;
		public const UInt32 ETSL_v510 = ETSL_Unspecified | 0x00000510;
		public const UInt32 ETSL_v520 = ETSL_Unspecified | 0x00000520;
		public const UInt32 ETSL_v600 = ETSL_Unspecified | 0x00000600;

		public const UInt32 Westpac_Unspecified = 0x00A00000;
		[Obsolete("Use Westpac_v160d instead!")]
		public const UInt32 Westpac_v140 = Westpac_Unspecified | 0x00000140;
		/// <summary>
		/// The low word is read as hex digits, so "160D" is 0x160D.
		/// </summary>
		public const UInt32 Westpac_v160d = Westpac_Unspecified | 0x0000160D;

		public const UInt32 ANZ_Unspecified = 0xB00000;
		public const UInt32 ANZ_v450 = ANZ_Unspecified | 0x00000450;

		public const UInt32 StGeorge_Unspecified = 0xc00000;
		public const UInt32 StGeorge_v112 = StGeorge_Unspecified | 0x00000112;

		/// <summary>
		/// Not built from a family base the way the other codes are.
		/// </summary>
		public const UInt32 CAPv1 = 0x00510000;

	}
}
