// Stand-in for the obfuscator's hidden-string table. It decodes nothing: every accessor returns the id it is
// given as invariant decimal text, so Module.q<string>(-674184999) is "-674184999".
using System.Globalization;

namespace Speaker.Helpers
{
    public static class Module
    {
        public static T o<T>(int id) => Text<T>(id);

        public static T p<T>(int id) => Text<T>(id);

        public static T q<T>(int id) => Text<T>(id);

        public static T r<T>(int id) => Text<T>(id);

        public static T s<T>(int id) => Text<T>(id);

        private static T Text<T>(int id) => (T)(object)id.ToString(CultureInfo.InvariantCulture);
    }
}
