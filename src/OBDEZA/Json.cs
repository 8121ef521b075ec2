using Newtonsoft.Json;

namespace OBDEZA
{
    public static class Json
    {
        public static string ToStr(object obj) { return JsonConvert.SerializeObject(obj); }
        public static T ToObj<T>(string str) { return JsonConvert.DeserializeObject<T>(str); }
    }
}
