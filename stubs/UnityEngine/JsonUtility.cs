// Stand-in for UnityEngine.JsonUtility (Unity engine): Unity's serialization rules, written and read through Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private const int MaxDepth = 10;

        public static string ToJson(object obj)
        {
            if (obj == null)
            {
                return "";
            }
            var text = new StringWriter(CultureInfo.InvariantCulture);
            using (var writer = new JsonTextWriter(text))
            {
                WriteObject(writer, obj, obj.GetType(), 0);
            }
            return text.ToString();
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }
            JObject data;
            try
            {
                data = JObject.Parse(json);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            // Any type is accepted here; Unity throws an ArgumentException for a MonoBehaviour or
            // ScriptableObject type, which it only fills through FromJsonOverwrite.
            object target = Cloner.NewInstance(typeof(T));
            Populate(target, typeof(T), data, 0);
            return (T)target;
        }

        // Fields Unity serializes: public or [SerializeField], not [NonSerialized], static, const or readonly.
        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            foreach (var t in chain)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsLiteral || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Supported(f.FieldType, true))
                    {
                        yield return f;
                    }
                }
            }
        }

        private static bool IsSimple(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string);
        }

        private static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        private static Type ElementType(Type t)
        {
            return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
        }

        private static bool Supported(Type t, bool allowCollection)
        {
            if (IsSimple(t))
            {
                return t != typeof(IntPtr) && t != typeof(UIntPtr);
            }
            if ((t.IsArray && t.GetArrayRank() == 1) || IsList(t))
            {
                return allowCollection && Supported(ElementType(t), false);
            }
            // Fields holding a UnityEngine.Object are left out of the JSON here; Unity writes such
            // a reference as an object with its instanceID.
            return Cloner.IsSerializableClass(t) && !typeof(Object).IsAssignableFrom(t);
        }

        private static void WriteObject(JsonWriter writer, object obj, Type type, int depth)
        {
            writer.WriteStartObject();
            foreach (var f in Fields(type))
            {
                writer.WritePropertyName(f.Name);
                WriteValue(writer, f.GetValue(obj), f.FieldType, depth + 1);
            }
            writer.WriteEndObject();
        }

        private static void WriteValue(JsonWriter writer, object value, Type type, int depth)
        {
            if (type == typeof(string))
            {
                writer.WriteValue((string)value ?? "");
            }
            else if (type.IsEnum)
            {
                writer.WriteValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            else if (type == typeof(bool))
            {
                writer.WriteValue((bool)value);
            }
            else if (type == typeof(float))
            {
                writer.WriteRawValue(((float)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (type == typeof(double))
            {
                writer.WriteRawValue(((double)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (type == typeof(char))
            {
                writer.WriteValue((int)(char)value);
            }
            else if (type.IsPrimitive)
            {
                writer.WriteValue(value);
            }
            else if (type.IsArray || IsList(type))
            {
                Type element = ElementType(type);
                writer.WriteStartArray();
                if (value is IEnumerable items)
                {
                    foreach (var item in items)
                    {
                        WriteValue(writer, item, element, depth);
                    }
                }
                writer.WriteEndArray();
            }
            else if (value == null && depth > MaxDepth)
            {
                writer.WriteStartObject();
                writer.WriteEndObject();
            }
            else
            {
                WriteObject(writer, value ?? Cloner.NewInstance(type), type, depth);
            }
        }

        private static void Populate(object target, Type type, JObject data, int depth)
        {
            foreach (var f in Fields(type))
            {
                if (data.TryGetValue(f.Name, out JToken token) && TryRead(token, f.FieldType, f.GetValue(target), depth + 1, out object value))
                {
                    f.SetValue(target, value);
                }
            }
        }

        private static bool TryRead(JToken token, Type type, object current, int depth, out object value)
        {
            value = null;
            try
            {
                if (type == typeof(string))
                {
                    value = token.Type == JTokenType.Null ? "" : (string)token;
                    return token.Type != JTokenType.Object && token.Type != JTokenType.Array;
                }
                if (type.IsEnum)
                {
                    if (token.Type != JTokenType.Integer && token.Type != JTokenType.Float)
                    {
                        return false;
                    }
                    value = Enum.ToObject(type, Convert.ToInt64((double)token));
                    return true;
                }
                if (type == typeof(bool))
                {
                    if (token.Type == JTokenType.Boolean)
                    {
                        value = (bool)token;
                        return true;
                    }
                    return false;
                }
                if (type.IsPrimitive)
                {
                    if (token.Type != JTokenType.Integer && token.Type != JTokenType.Float)
                    {
                        return false;
                    }
                    value = type == typeof(char) ? (object)(char)(long)token : Convert.ChangeType(((JValue)token).Value, type, CultureInfo.InvariantCulture);
                    return true;
                }
                if (type.IsArray || IsList(type))
                {
                    Type element = ElementType(type);
                    var items = new List<object>();
                    if (token is JArray array)
                    {
                        foreach (var item in array)
                        {
                            items.Add(TryRead(item, element, null, depth, out object v) ? v : Default(element));
                        }
                    }
                    else if (token.Type != JTokenType.Null)
                    {
                        return false;
                    }
                    if (type.IsArray)
                    {
                        var result = Array.CreateInstance(element, items.Count);
                        for (int i = 0; i < items.Count; i++)
                        {
                            result.SetValue(items[i], i);
                        }
                        value = result;
                    }
                    else
                    {
                        var result = (IList)Activator.CreateInstance(type);
                        foreach (var item in items)
                        {
                            result.Add(item);
                        }
                        value = result;
                    }
                    return true;
                }
                if (depth > MaxDepth)
                {
                    return false;
                }
                object target = current ?? Cloner.NewInstance(type);
                if (token is JObject obj)
                {
                    Populate(target, type, obj, depth);
                }
                else if (token.Type != JTokenType.Null)
                {
                    return false;
                }
                value = target;
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                return false;
            }
        }

        private static object Default(Type t)
        {
            return t.IsValueType ? Activator.CreateInstance(t) : (t == typeof(string) ? "" : null);
        }
    }
}
