using System;

namespace ZALDATIA
{
    /// <summary>
    /// Follows HttpConnection's ERR_* codes; the value is a key of api_err_msg.
    /// </summary>
    public enum ENUM_NETWORK_ERR
    {
        UnConnect = 4,
    }
}
