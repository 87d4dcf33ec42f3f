/*
 * Writes one Error-level entry to the default log directory.
 */
namespace Logtest
{
    class Program
    {
        static void Main(string[] args)
        {
            CLog.Log log = new CLog.Log();
            log.SysLogerWiter("程序错误，请重启！", CLog.LevelData.Error);
        }
    }
}
