/*
 * Internal callbacks: one processes a request object, the other runs a function on its arguments.
 */
namespace Galsabex.Payments.VTS.R100.Client.POSLibCommon.Internal
{
	using System;
    using System.Collections.Specialized;

	internal delegate void DialogProcessDelegate(object request);
	internal delegate ExecuteFunctionResult InternalFunctionDelegate(NameValueCollection args);
}
