/*
 * Declares a disposable printer offering acquire, release, text printing and paper cutting.
 */
namespace Galsabex.Payments.VTS.R100.Client.POSLibCommon
{using System;

	public interface IPrinter:IDisposable
	{
		bool Acquire();
		void Release();
		bool Print(string text);
		void CutPaper();
	}}
