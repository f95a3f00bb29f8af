/*
 * Holds the active translation and resolves keys through it; T returns the key unchanged until
 * Load has created a Lang.
 */
namespace fs
{
    public sealed class Tr : Singleton<Tr>
    {
        public Tr()
        { }

        public static bool Load()
        {
            // Rebuilds only when nothing is loaded yet or Game.language has changed. An unknown
            // language is replaced by the system language before a second lookup.
            if (s_lang == null || s_lang.info.id != Game.language)
            {
                LangInfo linfo = InfoManager.GetLangInfo(Game.language);
                if (linfo == null)
                {
                    Game.language = Game.GetSystemLang();
                    linfo = InfoManager.GetLangInfo(Game.language);
                }

                s_lang = new Lang(linfo);
                InfoManager.instance.InitTranslatable();
            }

            return true;
        }

        public static string T(string key)
        {
            if(s_lang != null)
            {
                return s_lang.Translate(key);
            }
            return key;
        }

        public static Lang lang
        {
            get { return s_lang; }
        }

        private static Lang s_lang = null;
    }
}
