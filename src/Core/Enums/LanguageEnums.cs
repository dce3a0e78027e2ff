/*
 * Declares an enum with two members, pt then en, so pt has the value 0.
 */
namespace JalviFen.Core.Enums
{
    public enum LanguageEnums
    {
        pt,
        en,
    }
}
