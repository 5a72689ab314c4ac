/*
 * Signature of a callback that is handed a TcpSocket.
 */
namespace Galsabex.Payments.Core.Net.TCP
{
	public delegate void TcpConnectionHandler(TcpSocket socket);
}
