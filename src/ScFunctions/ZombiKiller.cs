/*
 * Ends every other running process whose name matches this program's executable file name, taken
 * from the entry assembly, skipping the current process by id and waiting up to five seconds for
 * each to exit.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace ScFunctions
{
    /// <summary>
    /// 前回起動時に残ったこのプログラムのプロセスを終了する
    /// </summary>
    public static class ZombiKiller
    {
        public static void ZombiKill()
        {
            // 実行ファイル名で探す(Mono上では自プロセス名はmonoになるため)
            string exename = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
            int myid = Process.GetCurrentProcess().Id;

            foreach (Process p in Process.GetProcessesByName(exename))
            {
                if (p.Id != myid)
                {
                    p.Kill();
                    p.WaitForExit(5000);
                }
            }
        }
    }
}
