// Stand-in for UnityEngine.JsonUtility (Unity engine): JSON of serialized fields; SerializedFields holds the field rules shared with the asset loader (Resources.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            StringBuilder builder = new StringBuilder();
            SerializedFields.WriteObject(builder, obj, prettyPrint, 0);
            return builder.ToString();
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                // Unity's FromJson throws for types derived from UnityEngine.Object, such as
                // MonoBehaviour or ScriptableObject; this stub creates them with Activator and
                // fills them.
                return SerializedFields.Fill(Activator.CreateInstance(type, true), document.RootElement, null, 0);
            }
        }
    }

    // Unity's serializer rules: public or [SerializeField] instance fields (base classes first), not
    // [NonSerialized] or readonly, of a serializable type. resolveAsset is null for JsonUtility, where
    // UnityEngine.Object fields are left alone; the asset loader passes a path resolver.
    internal static class SerializedFields
    {
        private const int maxDepth = 10;
        private static readonly string[] builtinMembers = { "x", "y", "z", "w", "r", "g", "b", "a", "width", "height" };
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        private static readonly JsonSerializerOptions stringOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static FieldInfo[] Of(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] cached))
            {
                return cached;
            }
            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && !IsEngineBase(t); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            List<FieldInfo> fields = new List<FieldInfo>();
            foreach (Type t in chain)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsDefined(typeof(NonSerializedAttribute), false) && !field.IsInitOnly
                        && (field.IsPublic || field.IsDefined(typeof(SerializeField), true))
                        && IsSerializableType(field.FieldType))
                    {
                        fields.Add(field);
                    }
                }
            }
            FieldInfo[] result = fields.ToArray();
            fieldCache[type] = result;
            return result;
        }

        // The engine's own Object classes (Object, ScriptableObject, MonoBehaviour...) add no fields;
        // a package's asset (the input actions) does.
        private static bool IsEngineBase(Type type)
        {
            return type.Namespace == "UnityEngine" && typeof(Object).IsAssignableFrom(type);
        }

        private static bool IsBuiltinStruct(Type type)
        {
            return type.IsValueType && !type.IsEnum && type.Namespace == "UnityEngine" && type.Assembly == typeof(Object).Assembly;
        }

        private static Type ElementType(Type type)
        {
            if (type.IsArray && type.GetArrayRank() == 1)
            {
                return type.GetElementType();
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return type.GetGenericArguments()[0];
            }
            return null;
        }

        private static bool IsSerializableType(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || IsBuiltinStruct(type))
            {
                return true;
            }
            Type element = ElementType(type);
            if (element != null)
            {
                return ElementType(element) == null && IsSerializableType(element);
            }
            return type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract && !type.IsArray
                && type.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(type);
        }

        // Sets the fields found in the JSON object; returns the target (boxed again for structs).
        public static object Fill(object target, JsonElement json, Func<string, Type, Object> resolveAsset, int depth)
        {
            foreach (FieldInfo field in Of(target.GetType()))
            {
                bool isAsset = typeof(Object).IsAssignableFrom(field.FieldType);
                if (isAsset && resolveAsset == null)
                {
                    continue;
                }
                if (json.ValueKind == JsonValueKind.Object && json.TryGetProperty(field.Name, out JsonElement value))
                {
                    field.SetValue(target, Read(value, field.FieldType, resolveAsset, depth + 1));
                }
                if (field.GetValue(target) == null && depth < maxDepth)
                {
                    if (isAsset)
                    {
                        if (field.FieldType == typeof(Sprite))
                        {
                            // A Sprite field left null is given Sprite.blank here, while Unity
                            // leaves a missing object reference null.
                            field.SetValue(target, Sprite.blank);
                        }
                    }
                    else if (field.FieldType != typeof(string))
                    {
                        field.SetValue(target, CreateDefault(field.FieldType));
                    }
                }
            }
            return target;
        }

        // Unity's serializer never leaves an array, list or serializable class field null.
        private static object CreateDefault(Type type)
        {
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            return Activator.CreateInstance(type, true);
        }

        private static object Read(JsonElement json, Type type, Func<string, Type, Object> resolveAsset, int depth)
        {
            if (json.ValueKind == JsonValueKind.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(string))
            {
                return json.ValueKind == JsonValueKind.String ? json.GetString() : json.GetRawText();
            }
            if (type == typeof(bool))
            {
                return json.GetBoolean();
            }
            if (type.IsEnum)
            {
                return json.ValueKind == JsonValueKind.String ? Enum.Parse(type, json.GetString()) : Enum.ToObject(type, json.GetInt64());
            }
            if (type == typeof(float) || type == typeof(double))
            {
                return Convert.ChangeType(json.GetDouble(), type, CultureInfo.InvariantCulture);
            }
            if (type.IsPrimitive)
            {
                return Convert.ChangeType(json.TryGetInt64(out long whole) ? whole : (long)json.GetDouble(), type, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return resolveAsset(json.GetString(), type);
            }
            Type element = ElementType(type);
            if (element != null)
            {
                IList list;
                int count = json.GetArrayLength();
                if (type.IsArray)
                {
                    list = Array.CreateInstance(element, count);
                    int i = 0;
                    foreach (JsonElement item in json.EnumerateArray())
                    {
                        list[i++] = Read(item, element, resolveAsset, depth);
                    }
                }
                else
                {
                    list = (IList)Activator.CreateInstance(type);
                    foreach (JsonElement item in json.EnumerateArray())
                    {
                        list.Add(Read(item, element, resolveAsset, depth));
                    }
                }
                return list;
            }
            object result = Activator.CreateInstance(type, true);
            if (IsBuiltinStruct(type))
            {
                foreach (JsonProperty property in json.EnumerateObject())
                {
                    FieldInfo field = type.GetField(property.Name);
                    PropertyInfo member = field == null ? type.GetProperty(property.Name) : null;
                    if (field != null)
                    {
                        field.SetValue(result, Read(property.Value, field.FieldType, resolveAsset, depth));
                    }
                    else if (member != null && member.CanWrite)
                    {
                        member.SetValue(result, Read(property.Value, member.PropertyType, resolveAsset, depth));
                    }
                }
                return result;
            }
            return Fill(result, json, resolveAsset, depth);
        }

        public static void WriteObject(StringBuilder builder, object obj, bool pretty, int depth)
        {
            builder.Append('{');
            bool first = true;
            Type type = obj.GetType();
            if (IsBuiltinStruct(type))
            {
                foreach (string name in builtinMembers)
                {
                    FieldInfo field = type.GetField(name);
                    PropertyInfo property = field == null ? type.GetProperty(name) : null;
                    if (field != null || property != null)
                    {
                        WriteName(builder, name, pretty, depth, ref first);
                        object value = field != null ? field.GetValue(obj) : property.GetValue(obj);
                        WriteValue(builder, value, field != null ? field.FieldType : property.PropertyType, pretty, depth + 1);
                    }
                }
            }
            else
            {
                foreach (FieldInfo field in Of(type))
                {
                    // Fields of UnityEngine.Object types are left out of the JSON entirely here,
                    // whereas Unity writes each one as an object holding its instance ID.
                    if (!typeof(Object).IsAssignableFrom(field.FieldType))
                    {
                        WriteName(builder, field.Name, pretty, depth, ref first);
                        WriteValue(builder, field.GetValue(obj), field.FieldType, pretty, depth + 1);
                    }
                }
            }
            if (!first)
            {
                NewLine(builder, pretty, depth);
            }
            builder.Append('}');
        }

        private static void WriteName(StringBuilder builder, string name, bool pretty, int depth, ref bool first)
        {
            if (!first)
            {
                builder.Append(',');
            }
            first = false;
            NewLine(builder, pretty, depth + 1);
            builder.Append(JsonSerializer.Serialize(name, stringOptions)).Append(pretty ? ": " : ":");
        }

        private static void NewLine(StringBuilder builder, bool pretty, int depth)
        {
            if (pretty)
            {
                builder.Append('\n').Append(' ', depth * 4);
            }
        }

        private static void WriteValue(StringBuilder builder, object value, Type type, bool pretty, int depth)
        {
            if (type == typeof(string))
            {
                builder.Append(JsonSerializer.Serialize((string)value ?? "", stringOptions));
            }
            else if (type == typeof(bool))
            {
                builder.Append((bool)value ? "true" : "false");
            }
            else if (type.IsEnum)
            {
                builder.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            }
            else if (type == typeof(float))
            {
                builder.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (type == typeof(double))
            {
                builder.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (type.IsPrimitive)
            {
                builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (ElementType(type) != null)
            {
                Type element = ElementType(type);
                builder.Append('[');
                bool first = true;
                foreach (object item in (IEnumerable)value ?? Array.Empty<object>())
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    first = false;
                    NewLine(builder, pretty, depth + 1);
                    WriteValue(builder, item, element, pretty, depth + 1);
                }
                if (!first)
                {
                    NewLine(builder, pretty, depth);
                }
                builder.Append(']');
            }
            else if (value != null)
            {
                WriteObject(builder, value, pretty, depth);
            }
            else if (depth < maxDepth)
            {
                WriteObject(builder, Activator.CreateInstance(type, true), pretty, depth);
            }
            else
            {
                builder.Append("{}");
            }
        }
    }
}
