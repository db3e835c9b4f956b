using System;
using System.IO;
using Xunit;

namespace MeldaRa.Tests
{
    public class TranslationsTests
    {
        /// <summary>
        /// Looks texts up in an application domain based, as the program's is, on the output
        /// folder with a trailing separator; the test runner's own domain has none.
        /// </summary>
        public class Lookup : MarshalByRefObject
        {
            public string GetTextById(int language, int id, string defaultText)
            {
                Translations.curLangIndex = language;
                return Translations.GetTextById(id, defaultText);
            }
        }

        [Fact]
        public void TextsComeFromTheShippedFileInTheChosenLanguage()
        {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            AppDomain program = AppDomain.CreateDomain("program", null, setup);
            try
            {
                Lookup lookup = (Lookup)program.CreateInstanceAndUnwrap(typeof(Lookup).Assembly.FullName, typeof(Lookup).FullName);

                Assert.Equal("Press the button of your gamepad\nthat corresponds Xbox %", lookup.GetTextById(0, 135, ""));
                Assert.Equal("Drücken Sie die Taste Ihres Gamepads,\ndie Xbox % entspricht", lookup.GetTextById(2, 135, ""));
                Assert.Equal("Textfarbe auswählen", lookup.GetTextById(2, 470, "Select Text Color"));

                // An ID the file lacks gives the caller's default.
                Assert.Equal("Not translated", lookup.GetTextById(2, 9999, "Not translated"));
            }
            finally
            {
                AppDomain.Unload(program);
            }
        }
    }
}
