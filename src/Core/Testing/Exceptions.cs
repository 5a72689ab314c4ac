using System;

namespace Galsabex.Payments.Core.Testing
{
    /// <summary>
    /// The exception simulators that the library's code calls at its failure points. Each is
    /// disabled until a caller enables it.
    /// </summary>
    public static class Exceptions
    {
        /// <summary>
        /// Simulated failure when a listener starts accepting a connection.
        /// </summary>
        public static readonly ExceptionSimulator BeginAccept = new ExceptionSimulator();

        /// <summary>
        /// Simulated failure when a listener completes accepting a connection.
        /// </summary>
        public static readonly ExceptionSimulator EndAccept = new ExceptionSimulator();
    }
}
