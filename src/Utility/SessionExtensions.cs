/*
 * Extension methods that store any object in the ASP.NET Core session as a Newtonsoft JSON string
 * and read it back by key.
 */
using Newtonsoft.Json;

namespace SOLRITRA.Web
{
    /// <summary>
    /// Session values stored as JSON; a missing key reads as null.
    /// </summary>
    public static class SessionExtensions
    {
        public static void SetObject(this ISession session, string key, object value)
        {
            session.SetString(key, JsonConvert.SerializeObject(value));
        }

        public static object GetObject(this ISession session, string key)
        {
            // Reads with T set to object, so Newtonsoft returns a JObject or a primitive, not the
            // type that was stored.
            return session.GetObject<object>(key);
        }

        public static T GetObject<T>(this ISession session, string key)
        {
            string value = session.GetString(key);
            return value == null ? default : JsonConvert.DeserializeObject<T>(value);
        }
    }
}
