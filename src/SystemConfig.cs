using System;
using System.Collections.Generic;

namespace ZALDATIA
{
    /// <summary>
    /// Settings the app reads. service_url is host and port without a scheme; a test may point it
    /// at its own server by writing data["service_url"].
    /// </summary>
    public static class SystemConfig
    {
        public static Dictionary<string, object> data = new Dictionary<string, object>()
        {
            { "site_name", "ZALDATIA" },
            { "service_url", "localhost:5080" },
            { "crypto_token", "ZALDATIA" },
            { "os", "7.1" },                    //操作系统版本
            { "ct", "wp7" },                    //客户端标识
            { "v", "1.0" },                     //客户端版本
            // Keyed by HttpConnection.ERR_* and ENUM_NETWORK_ERR codes as strings.
            { "api_err_msg", new Dictionary<string, object>()
                {
                    { "1", "网络连接超时" },
                    { "2", "服务器错误" },
                    { "3", "数据格式错误" },
                    { "4", "网络未连接" },
                }
            },
        };

        public static Dictionary<string, object> getData()
        {
            return data;
        }
    }
}
