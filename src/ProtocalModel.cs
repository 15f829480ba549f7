namespace SydaTia
{
    /// <summary>
    /// 启动程序的Url参数类
    /// </summary>
    public class ProtocalModel
    {
        /// <summary>
        /// 会议号
        /// </summary>
        public string ConfNo { get; set; }

        /// <summary>
        /// 会议SID
        /// </summary>
        public string SID { get; set; }

        /// <summary>
        /// 用户UID
        /// </summary>
        public string UID { get; set; }

        /// <summary>
        /// 用户姓名
        /// </summary>
        public string UName { get; set; }

        /// <summary>
        /// 用户token
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// 会议密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// -1默认到主界面 1直接进会
        /// </summary>
        public int ProtocalType { get; set; }

        /// <summary>
        /// 企业唯一标识
        /// </summary>
        public string SiteSign { get; set; }

        /// <summary>
        /// 发送端发送请求时的时间（毫秒）
        /// </summary>
        public string TimeStamp { get; set; }

    }
}
