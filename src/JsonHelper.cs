/*
 * Wraps Newtonsoft.Json for turning objects into JSON strings and back, into a given class, a list
 * of it, or the shape of an anonymous template object.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;

namespace Selvofen.Paint.Core
{
    public class JsonHelper
    {
        public static string SerializeObject(object o)
        {
            return JsonConvert.SerializeObject(o);
        }
        public static T DeserializeJsonToObject<T>(string json) where T : class
        {
            JsonSerializer serializer = new JsonSerializer();
            StringReader sr = new StringReader(json);
            // Because of the as cast, a JSON null or a result of another type returns null rather
            // than throwing.
            return serializer.Deserialize(new JsonTextReader(sr), typeof(T)) as T;
        }
        public static List<T> DeserializeJsonToList<T>(string json) where T: class
        {
            JsonSerializer serializer = new JsonSerializer();
            StringReader sr = new StringReader(json);
            return serializer.Deserialize(new JsonTextReader(sr), typeof(List<T>)) as List<T>;
        }
        /// <summary>
        /// 反序列化匿名Json
        /// </summary>
        public static T DeserializeAnonymousType<T>(string json, T anonymousTypeObject)
        {
            // anonymousTypeObject serves only to let the compiler infer the anonymous type T. Its
            // values are not used.
            return JsonConvert.DeserializeAnonymousType(json, anonymousTypeObject);
        }
    }
}
