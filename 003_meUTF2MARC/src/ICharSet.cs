/*
 * Single-character lookup contract shared by the Greek, Hebrew, Subscripts and Superscripts
 * tables.
 */
namespace meUTF2MARC {
    internal interface ICharSet {
        bool Character_Lookup(char c, out char f);
    }
}
