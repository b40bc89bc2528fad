using System.Runtime.InteropServices;

namespace InverterEdgeV4Core.Controllers
{
    /// <summary>
    /// Connection strings of the web back end, after the pattern of 001's Calcula.WebConStr:
    /// localhost on Windows, the docker host datamysql elsewhere.
    /// </summary>
    public static class WebConStr
    {
        private static string Build(string database)
        {
            string host = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "localhost" : "datamysql";
            return "server=" + host + ";user id=root;password=<password>;database=" + database + "; pooling=true;";
        }

        public static string GetConnStr()
        {
            return Build("inverteredge_v4_0_1");
        }

        public static string GetConnStr_DT()
        {
            return Build("motoredge_v1");
        }

        public static string GetConnStr_cap()
        {
            return Build("capacitor");
        }
    }
}
