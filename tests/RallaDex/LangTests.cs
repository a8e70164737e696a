/*
 * Checks that after InitLanguage, CambiaLingua switches the current language and Messaggio returns
 * each numbered text in it, with an empty string for a number that has no text.
 */
using RallaDex.Cls;
using Xunit;

namespace Tests.RallaDex
{
    public class LangTests
    {
        [Fact]
        public void LoadsTheMessagesOfEachLanguageFromMsgConnect()
        {
            Lang.InitLanguage();
            Lang.CambiaLingua(MyEnum.EnumLingua.Italiano);
            Assert.Equal("Indietro", Lang.Messaggio(10));
            Assert.Equal("Eliminare il file?", Lang.Messaggio(10001));
            Lang.CambiaLingua(MyEnum.EnumLingua.Inglese);
            Assert.Equal((int)MyEnum.EnumLingua.Inglese, Lang.LinguaCorrente);
            Assert.Equal("Back", Lang.Messaggio(10));
            Assert.Equal("", Lang.Messaggio(4242));
        }
    }
}
