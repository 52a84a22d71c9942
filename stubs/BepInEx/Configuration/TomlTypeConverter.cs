// Stand-in for BepInEx's TomlTypeConverter (not the real loader): the text form of each supported setting type in a .cfg file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration
{
    public class TypeConverter
    {
        public Func<object, Type, string> ConvertToString { get; set; }
        public Func<string, Type, object> ConvertToObject { get; set; }
    }

    public static class TomlTypeConverter
    {
        private static readonly Dictionary<Type, TypeConverter> Converters = new Dictionary<Type, TypeConverter>();
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        static TomlTypeConverter()
        {
            AddConverter(typeof(string), new TypeConverter { ConvertToString = (o, t) => Escape((string)o), ConvertToObject = (s, t) => Unescape(s) });
            AddConverter(typeof(bool), new TypeConverter { ConvertToString = (o, t) => ((bool)o) ? "true" : "false", ConvertToObject = (s, t) => bool.Parse(s) });
            const NumberStyles I = NumberStyles.Integer, F = NumberStyles.Float;
            AddNumber(s => byte.Parse(s, I, Inv)); AddNumber(s => sbyte.Parse(s, I, Inv));
            AddNumber(s => short.Parse(s, I, Inv)); AddNumber(s => ushort.Parse(s, I, Inv));
            AddNumber(s => int.Parse(s, I, Inv)); AddNumber(s => uint.Parse(s, I, Inv));
            AddNumber(s => long.Parse(s, I, Inv)); AddNumber(s => ulong.Parse(s, I, Inv));
            AddNumber(s => float.Parse(s, F, Inv)); AddNumber(s => double.Parse(s, F, Inv)); AddNumber(s => decimal.Parse(s, F, Inv));
            AddConverter(typeof(Enum), new TypeConverter { ConvertToString = (o, t) => o.ToString(), ConvertToObject = (s, t) => Enum.Parse(t, s, true) });
            AddConverter(typeof(KeyboardShortcut), new TypeConverter { ConvertToString = (o, t) => ((KeyboardShortcut)o).Serialize(), ConvertToObject = (s, t) => KeyboardShortcut.Deserialize(s) });
        }

        private static void AddNumber<T>(Func<string, T> parse) where T : IFormattable =>
            AddConverter(typeof(T), new TypeConverter { ConvertToString = (o, t) => ((IFormattable)o).ToString(null, Inv), ConvertToObject = (s, t) => parse(s) });

        public static bool AddConverter(Type type, TypeConverter converter)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (converter == null) throw new ArgumentNullException(nameof(converter));
            if (Converters.ContainsKey(type)) return false;
            Converters.Add(type, converter);
            return true;
        }

        public static TypeConverter GetConverter(Type valueType)
        {
            if (valueType == null) throw new ArgumentNullException(nameof(valueType));
            if (valueType.IsEnum) return Converters[typeof(Enum)];
            return Converters.TryGetValue(valueType, out var c) ? c : null;
        }

        public static bool CanConvert(Type type) => GetConverter(type) != null;
        public static IEnumerable<Type> GetSupportedTypes() => Converters.Keys;

        public static string ConvertToString(object value, Type valueType) =>
            (GetConverter(valueType) ?? throw new InvalidOperationException("Cannot convert from type " + valueType)).ConvertToString(value, valueType);

        public static object ConvertToValue(string value, Type valueType) =>
            (GetConverter(valueType) ?? throw new InvalidOperationException("Cannot convert to type " + valueType)).ConvertToObject(value, valueType);

        public static T ConvertToValue<T>(string value) => (T)ConvertToValue(value, typeof(T));

        private static string Escape(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            var sb = new StringBuilder(text.Length + 2);
            foreach (char c in text)
                switch (c)
                {
                    case '\\': sb.Append(@"\\"); break;
                    case '\n': sb.Append(@"\n"); break;
                    case '\r': sb.Append(@"\r"); break;
                    case '\t': sb.Append(@"\t"); break;
                    case '"': sb.Append("\\\""); break;
                    default: sb.Append(c); break;
                }
            return sb.ToString();
        }

        private static string Unescape(string text)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf('\\') < 0) return text ?? "";
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c != '\\' || i + 1 == text.Length) { sb.Append(c); continue; }
                char n = text[++i];
                sb.Append(n == 'n' ? '\n' : n == 'r' ? '\r' : n == 't' ? '\t' : n);
            }
            return sb.ToString();
        }
    }
}
