// Stand-in for BepInEx's TomlTypeConverter (not the real loader): the text form of each supported setting type in a .cfg file.
using System;
using System.Collections.Generic;
using System.Globalization;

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

        /// <summary>
        /// BepInEx also converts strings, enums, more number types and Unity's Color and vector
        /// types; this stub registers only bool, int, float and KeyboardShortcut, and any other
        /// type fails when converted.
        /// </summary>
        static TomlTypeConverter()
        {
            AddConverter(typeof(bool), new TypeConverter { ConvertToString = (o, t) => ((bool)o) ? "true" : "false", ConvertToObject = (s, t) => bool.Parse(s) });
            AddNumber(s => int.Parse(s, NumberStyles.Integer, Inv));
            AddNumber(s => float.Parse(s, NumberStyles.Float, Inv));
            AddConverter(typeof(KeyboardShortcut), new TypeConverter { ConvertToString = (o, t) => ((KeyboardShortcut)o).Serialize(), ConvertToObject = (s, t) => KeyboardShortcut.Deserialize(s) });
        }

        private static void AddNumber<T>(Func<string, T> parse) where T : IFormattable =>
            AddConverter(typeof(T), new TypeConverter { ConvertToString = (o, t) => ((IFormattable)o).ToString(null, Inv), ConvertToObject = (s, t) => parse(s) });

        private static void AddConverter(Type type, TypeConverter converter) => Converters.Add(type, converter);

        public static TypeConverter GetConverter(Type valueType) => Converters.TryGetValue(valueType, out var c) ? c : null;

        public static string ConvertToString(object value, Type valueType) =>
            (GetConverter(valueType) ?? throw new InvalidOperationException("Cannot convert from type " + valueType)).ConvertToString(value, valueType);

        public static object ConvertToValue(string value, Type valueType) =>
            (GetConverter(valueType) ?? throw new InvalidOperationException("Cannot convert to type " + valueType)).ConvertToObject(value, valueType);
    }
}
