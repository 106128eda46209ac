// Stand-in for the network label printer: listens on 127.0.0.1:PORT and saves each job it receives to a file.
using System.Net;
using System.Net.Sockets;

int port = args.Length > 0 ? int.Parse(args[0]) : 9100;
string dir = Path.GetFullPath(args.Length > 1 ? args[1] : "labels");
Directory.CreateDirectory(dir);
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"Label printer on 127.0.0.1:{port}, saving jobs to {dir}");
for (int n = 1; ; n++)
{
    using var client = listener.AcceptTcpClient();
    using var job = new MemoryStream();
    client.GetStream().CopyTo(job);
    string file = Path.Combine(dir, $"job{n:D4}.svg");
    File.WriteAllBytes(file, job.ToArray());
    Console.WriteLine(file);
}
