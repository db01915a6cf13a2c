// Stand-in for Unity's JsonUtility: serialises the fields Unity serialises, handing the JSON work to Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldResolver(),
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            NullValueHandling = NullValueHandling.Include,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            FloatFormatHandling = FloatFormatHandling.String,
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        /// <summary>The object's serialisable fields as JSON; pretty printing indents by four spaces, as Unity does.</summary>
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var serializer = JsonSerializer.Create(Settings);
            var sw = new StringWriter();
            using (var writer = new JsonTextWriter(sw))
            {
                writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                writer.Indentation = 4;
                serializer.Serialize(writer, obj, obj.GetType());
            }
            return sw.ToString();
        }

        /// <summary>A new object of type T with the fields the JSON names; fields it does not name keep their initial values.</summary>
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            try { return JsonConvert.DeserializeObject(json, type, Settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        /// <summary>
        /// Unity's rules: public instance fields, not [NonSerialized], not readonly, of a type Unity
        /// serialises. Properties are left out. A null string, array, list
        /// or [Serializable] class is written as "", [] or a default object, as Unity writes them.
        /// </summary>
        private sealed class UnityFieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                var chain = new Stack<Type>();
                for (Type t = objectType; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType) chain.Push(t);
                foreach (Type t in chain)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsNotSerialized) continue;
                        if (!IsSerializableType(f.FieldType)) continue;
                        members.Add(f);
                    }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                var field = (FieldInfo)member;
                p.Readable = true;
                p.Writable = true;
                p.ValueProvider = new UnityValueProvider(field);
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract c = base.CreateObjectContract(objectType);
                if (c.DefaultCreator == null && objectType.IsValueType) c.DefaultCreator = () => Activator.CreateInstance(objectType);
                return c;
            }

            private static bool IsSerializableType(Type t, bool inCollection = false)
            {
                if (t.IsPrimitive || t == typeof(string) || t.IsEnum) return true;
                // A field holding a UnityEngine.Object is left out entirely. Unity's JsonUtility
                // writes such a reference as an instance ID instead.
                if (typeof(Object).IsAssignableFrom(t)) return false;
                if (t.IsArray) return !inCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), true);
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                    return !inCollection && IsSerializableType(t.GetGenericArguments()[0], true);
                if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
                if (t.IsGenericType && typeof(IDictionary).IsAssignableFrom(t)) return false;
                return t.IsSerializable;
            }
        }

        private sealed class UnityValueProvider : IValueProvider
        {
            private readonly FieldInfo field;
            public UnityValueProvider(FieldInfo field) { this.field = field; }

            public void SetValue(object target, object value) => field.SetValue(target, value);

            public object GetValue(object target)
            {
                object v = field.GetValue(target);
                Type t = field.FieldType;
                if (v is IList list && !(v is Array a && a.Rank != 1)) return WithDefaults(list, t);
                if (v != null) return v;
                return Blank(t);
            }

            /// <summary>Null entries of a list of class objects are written as default objects.</summary>
            private static object WithDefaults(IList list, Type listType)
            {
                Type element = listType.IsArray ? listType.GetElementType() : listType.GetGenericArguments()[0];
                bool hasNull = false;
                foreach (object o in list) if (o == null) { hasNull = true; break; }
                if (!hasNull) return list;
                IList copy = listType.IsArray ? (IList)Array.CreateInstance(element, list.Count) : (IList)Activator.CreateInstance(listType);
                for (int i = 0; i < list.Count; i++)
                {
                    object item = list[i] ?? Blank(element);
                    if (listType.IsArray) copy[i] = item; else copy.Add(item);
                }
                return copy;
            }

            private static object Blank(Type t)
            {
                if (t == typeof(string)) return "";
                if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
                if (t.IsClass && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    return Activator.CreateInstance(t, true);
                return null;
            }
        }
    }
}
