using System;

namespace ZALDATIA
{
    /// <summary>
    /// Load statuses as BasePage raises them (STATUS_FIRST_LOAD, STATUS_BACK_LOAD,
    /// STATUS_REACTIVE_LOAD); compared with an int status.
    /// </summary>
    public static class PageLoadType
    {
        public const int ORIGINAL = 1;
        public const int BACK = 2;
        public const int REDIRECT = 3;
    }

    public enum PageStatus
    {
        FirstLoad = 1,
        Back = 2,
        Reactive = 3,
    }

    /// <summary>
    /// Follows HttpConnection's ERR_* codes; the value is a key of api_err_msg.
    /// </summary>
    public enum ENUM_NETWORK_ERR
    {
        UnConnect = 4,
    }
}
