// スタブ: VOICEVOX互換エンジンの代わりを起動する。引数は待ち受けポート(127.0.0.1)
using System;

namespace VoicevoxEngineStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 50021;
            EngineStub engine = new EngineStub(port);
            engine.Start();
            Console.WriteLine($"VOICEVOX engine stand-in: http://127.0.0.1:{port}/ (Ctrl+C to stop)");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
