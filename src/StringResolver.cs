// Stand-in: the published build keeps these strings encoded. They are not decoded here; each id
// is given back as its own invariant text, so the file option is typed -414875977=PATH.
using System.Globalization;

namespace Resources.Strings {
    internal static class StringResolver {
        internal static string GetString(int id) {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
