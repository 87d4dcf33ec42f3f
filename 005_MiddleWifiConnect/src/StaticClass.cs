using System;
using System.Globalization;
using System.Windows;

namespace MiddleWifiConnect
{
    public static class StaticClass
    {
        /// <summary>
        /// 按当前界面语言（中文或英文）合并字符串资源到应用程序资源
        /// </summary>
        public static void GetCurrentLanguage()
        {
            string language = CultureInfo.CurrentUICulture.Name.StartsWith("zh") ? "zh-CN" : "en-US";
            ResourceDictionary dictionary = new ResourceDictionary();
            dictionary.Source = new Uri("pack://application:,,,/Lang/" + language + ".xaml");
            Application.Current.Resources.MergedDictionaries.Add(dictionary);
        }
    }
}
