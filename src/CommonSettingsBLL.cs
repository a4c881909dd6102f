/*
 * Static settings shared by the whole process. Load sets the page size to 15 and calls
 * LoadLanguage, which fills LanguageArr with one entry. The lookup and JSON methods read that
 * array, so Load or LoadLanguage must run before them.
 */
using System;
using System.Linq;

namespace WelveNix.BLL
{
    public class CommonSettingsBLL
    {
        /// <summary>
        /// 分页每页显示数(后台默认15条每页)
        /// </summary>
        public static int Pager_Count { get; set; }

        public static Language[] LanguageArr { get; set; }

        public class Language
        {
            public int id { get; set; }
            public string code { get; set; }
            public string name { get; set; }
        }

        public static string GetLanguageCode(int l) {
            // Returns null when no language has id l. Before LanguageArr is loaded it is null, and
            // FirstOrDefault throws.
            return LanguageArr.FirstOrDefault(t => t.id == l)?.code;
        }

        public static string GetLanguageJSON() {
            return LansumCommon.JsonHelper.SerializeToString(LanguageArr);
        }


        private static string _JsVer; 
        /// <summary>
        /// The getter builds its value on each read: "?v" plus the current local time to the
        /// second, so the text changes every second.
        /// </summary>
        public static string JsVer { get { return "?v" + DateTime.Now.ToString("yyyyMMddHHmmss"); } set { _JsVer = value; } }

        public static void Load() { 
            Pager_Count = 15;
            LoadLanguage();
        }

        public static void LoadLanguage() {
			LanguageArr = new Language[] { new Language() { id = 1, name = "中文", code = "cn" }};
        }
    }
}
