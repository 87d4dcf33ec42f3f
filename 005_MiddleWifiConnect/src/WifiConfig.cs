using System.IO;
using System.Xml;

namespace WifiSearcher
{
    /// <summary>
    /// WiFi配置文件：一个根元素，每个键一个子元素，如 &lt;WifiConfig&gt;&lt;WiFiname&gt;...&lt;/WiFiname&gt;&lt;/WifiConfig&gt;
    /// </summary>
    public static class WifiConfig
    {
        /// <summary>
        /// 读取键值；文件或键不存在时返回空字符串
        /// </summary>
        public static string GetConfigFromxml(string path, string key)
        {
            if (!File.Exists(path))
            {
                return string.Empty;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlElement element = doc.DocumentElement[key];
            return element == null ? string.Empty : element.InnerText;
        }

        /// <summary>
        /// 保存键值；文件（及其目录）不存在时创建，键已存在时替换
        /// </summary>
        public static void SaveConfigToxml(string path, string key, string value)
        {
            XmlDocument doc = new XmlDocument();
            if (File.Exists(path))
            {
                doc.Load(path);
            }
            else
            {
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                doc.AppendChild(doc.CreateElement("WifiConfig"));
            }
            XmlElement element = doc.DocumentElement[key];
            if (element == null)
            {
                element = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement(key));
            }
            element.InnerText = value;
            doc.Save(path);
        }
    }
}
