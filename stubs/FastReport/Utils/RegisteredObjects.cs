// Stand-in for FastReport's registry of report functions and its UI language (not the vendor's code).
using System.Collections.Generic;
using System.Reflection;

namespace FastReport.Utils
{
    public static class RegisteredObjects
    {
        public static List<KeyValuePair<string, MethodInfo>> Functions { get; } = new List<KeyValuePair<string, MethodInfo>>();

        public static void AddFunction(MethodInfo function, string category)
        {
            Functions.Add(new KeyValuePair<string, MethodInfo>(category, function));
        }
    }

    public static class Res
    {
        public static string LocaleName { get; set; } = "English";
    }
}
