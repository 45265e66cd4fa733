/*
 * Types for the remote configuration JSON, plus a parser that builds them from a string. The
 * parser returns null instead of throwing on empty or malformed input.
 */
using System;
using Newtonsoft.Json;

namespace LogBao
{
    // 远程配置
    public class myJson
    {
        /// <summary>
        /// The defaults are non-null, so a field missing from the JSON still reads as an empty
        /// value.
        /// </summary>
        public myNav Nav = new myNav();
        public mySearchPara[] SearchParas = new mySearchPara[0];
        public string Date = "";
        public string initJokePerHours = "";
        public string NewAutoUpdateVersion = "";
        public string NewAutoUpdateVersionFileUrl = "";
        public string NewVersion = "";
        public string NewVersionTip = "";
        public string NewVersionFileUrl = "";
    }

    public class myNav
    {
        public string url = "";
    }

    public class mySearchPara
    {
        public string engine = "";
        public string para = "";
    }

    public static class JsonJoke
    {
        // 空或者不是json时返回null
        public static myJson jsonJokeDe(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }
            try
            {
                // Ignoring null values keeps those defaults when the JSON holds an explicit null;
                // for example, "NewVersion": null leaves NewVersion as an empty string.
                return JsonConvert.DeserializeObject<myJson>(str, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
