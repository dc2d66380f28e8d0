using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace MiteRia.Tests
{
    /// <summary>
    /// Runs the service's code as the start command does: the shipped settings in a private Mono
    /// registry, a fresh working directory for storage, and the stand-ins' ports of this test run.
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly int RpcPort = int.Parse(Environment.GetEnvironmentVariable("MITERIA_TEST_PORT") ?? "47101");
        public static readonly int DevicePort = RpcPort + 1;

        static TestEnvironment()
        {
            string bin = Path.GetDirectoryName(new Uri(typeof(TestEnvironment).Assembly.CodeBase).LocalPath);
            string run = Path.Combine(Path.GetTempPath(), "miteria-tests-" + Guid.NewGuid().ToString("N"));
            CopyDirectory(Path.Combine(bin, "Settings", "registry"), Path.Combine(run, "registry"));
            foreach (string values in Directory.GetFiles(Path.Combine(run, "registry"), "values.xml", SearchOption.AllDirectories))
            {
                File.WriteAllText(values, File.ReadAllText(values).Replace("@BIN@", bin));
            }
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(run, "registry"));
            Environment.SetEnvironmentVariable("MITERIA_RPC_PORT", RpcPort.ToString());
            Environment.SetEnvironmentVariable("MITERIA_DEVICE_PORT", DevicePort.ToString());
            Environment.CurrentDirectory = run;
        }

        public static void Ensure()
        {
        }

        /// <summary>
        /// Sends one request line to the stand-in RPC server (or the stand-in device) and returns the reply line.
        /// </summary>
        public static string Call(string _request, bool _device = false)
        {
            using (var client = new TcpClient("127.0.0.1", _device ? DevicePort : RpcPort))
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                byte[] line = Encoding.UTF8.GetBytes(_request + "\n");
                stream.Write(line, 0, line.Length);
                return reader.ReadLine();
            }
        }

        /// <summary>
        /// Writes 16 kHz mono 16-bit PCM samples as a WAV file, the format the capture stand-in plays.
        /// </summary>
        public static void WriteWave(string _path, System.Collections.Generic.IEnumerable<short> _samples)
        {
            var data = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.SelectMany(_samples, s => BitConverter.GetBytes(s)));
            using (var writer = new BinaryWriter(File.Create(_path)))
            {
                writer.Write("RIFF".ToCharArray()); writer.Write(36 + data.Length); writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(16000); writer.Write(32000);
                writer.Write((short)2); writer.Write((short)16); writer.Write("data".ToCharArray()); writer.Write(data.Length);
                writer.Write(data);
            }
        }

        private static void CopyDirectory(string _from, string _to)
        {
            Directory.CreateDirectory(_to);
            foreach (string file in Directory.GetFiles(_from))
            {
                File.Copy(file, Path.Combine(_to, Path.GetFileName(file)));
            }
            foreach (string dir in Directory.GetDirectories(_from))
            {
                CopyDirectory(dir, Path.Combine(_to, Path.GetFileName(dir)));
            }
        }
    }
}
