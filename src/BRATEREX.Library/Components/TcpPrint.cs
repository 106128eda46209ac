using System.Net.Sockets;
using System.Text;

namespace BRATEREX.Library.Components
{
    /// <summary>
    /// Sends print jobs to a network printer: one connection per job, the job as UTF-8 text.
    /// </summary>
    public class TcpPrint
    {
        private readonly string _hostname;
        private readonly int _port;

        public TcpPrint(string hostname, int port)
        {
            _hostname = hostname;
            _port = port;
        }

        protected void SendToPrint(string command)
        {
            using (var client = new TcpClient(_hostname, _port))
            using (var stream = client.GetStream())
            {
                var data = Encoding.UTF8.GetBytes(command);
                stream.Write(data, 0, data.Length);
            }
        }
    }
}
