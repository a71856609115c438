// Stand-in for UnityEngine.Localization.Locale and LocaleIdentifier (Unity Localization package): one language, named by its code.
namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public string Code { get; private set; }

        public LocaleIdentifier(string code)
        {
            Code = code;
        }

        public override string ToString()
        {
            return Code;
        }
    }

    public class Locale
    {
        public LocaleIdentifier Identifier { get; private set; }

        public Locale(string code)
        {
            Identifier = new LocaleIdentifier(code);
        }

        public override string ToString()
        {
            return Identifier.Code;
        }
    }
}
