using System;

namespace Garmeto.Console {
	/// <summary>
	/// 応答コントロールシーケンス (RES)
	/// </summary>
	internal struct SControlResponse {
		/// <summary>
		/// Response codes start at 1001, so they cannot clash with the SControlCommand values,
		/// which stop at 55.
		/// </summary>
		internal const int CRP_RPT_CPR	= 1001;	// 端末カーソル位置応答
		internal const int CRP_RPT_DSK	= 1002;	// 端末ステータスレポート
		internal const int CRP_RPT_DSN	= 1003;	// 端末ステータスレポートへの応答
		internal const int CRP_RPT_DA0	= 1004;
		internal const int CRP_RPT_DA1	= 1005;
		internal const int CRP_RPT_DA2	= 1006;
		internal const int CRP_RPT_DA3	= 1007;
		internal const int CRP_RPT_DA4	= 1008;
		internal const int CRP_RPT_DA5	= 1009;
		internal const int CRP_RPT_DA6	= 1010;	// 応答：端末プロパティ (DA0)
		internal const int CRP_RPT_DA7	= 1011;	// 応答：端末プロパティ応答要求 (TDPD0)
	}
}
