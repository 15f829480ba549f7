using System;
using System.Reflection;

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

        /// <summary>
        /// Reads the launch link's query, such as "sydatia://start?UID=1&amp;Token=t", into the
        /// properties of the same names. Unknown names are passed over.
        /// </summary>
        public static ProtocalModel Parse(string link)
        {
            var model = new ProtocalModel();
            var query = link.Substring(link.IndexOf('?') + 1);
            foreach (var pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                var property = typeof(ProtocalModel).GetProperty(parts[0], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property != null && parts.Length == 2)
                {
                    property.SetValue(model, Convert.ChangeType(Uri.UnescapeDataString(parts[1]), property.PropertyType));
                }
            }
            return model;
        }
    }
}
