/*
 * Shares one static map from string keys to integer indices; it starts null.
 */
using System.Collections.Generic;

using Galsabex.Payments.VTS.R100.POSTypes;
using Galsabex.Payments.VTS.R100.Common.Versioning;

internal class SwitchLookup {
	public static Dictionary<string, int> Indices;
}
