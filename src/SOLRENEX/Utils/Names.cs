/*
 * Joins two name parts with a dot and returns the other part alone when one is null or empty:
 * Combine("", "b") gives "b", and Combine("a", "b") gives "a.b".
 */
namespace SOLRENEX.Utils
{
    public static class Names {
        public static string Combine(string a, string b) {
            if (string.IsNullOrEmpty(a)) {
                return b;
            }
            else if (string.IsNullOrEmpty(b)) {
                return a;
            }
            else {
                return a + "." + b;
            }
        }
    }
}
