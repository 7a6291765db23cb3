/*
 * Writes each top-level property of a JSON object to the console as "key: value".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace JsonEvents.Utils
{
    public static class PrintJson
    {
        public static void Print(string result)
        {
            // Parse throws for arrays or invalid JSON; nested values print as indented JSON text.
            foreach (KeyValuePair<string, JToken> item in JObject.Parse(result))
            {
                Console.WriteLine("{0}: {1}", item.Key, item.Value);
            }
        }
    }
}
