/*
 * Checks the Software page's version text, the Legal page's licence texts after a firmware is sent
 * straight to the second sensor, and a language switch that applies at once and again after the
 * host is restarted.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using JALTETOR.Helper;
using JALTETOR.Model.Services;
using Xunit;

namespace JALTETOR.Tests.App
{
    public class SoftwareLegalLanguageTests : HostedAppTest
    {
        [Fact]
        public void SoftwarePageShowsTheAppVersion()
        {
            Do("tap SELECT");

            var page = Show(eTaskId.Software);

            Assert.Equal("SoftwarePage", PageName);
            // The expected version is read from the entry assembly's file version info, so the
            // test follows whatever product version the build stamps.
            Assert.Contains(FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly()!.Location).ProductVersion, page);
        }

        [Fact]
        public async Task LegalPageShowsTheLicencesTheSensorDeliversAndTheNoLicenceTextForTheOthers()
        {
            var update = TempFile(".fw");
            File.WriteAllText(update, "LORVINOR-FIRMWARE\nSensorType=SR3D_TOF\nVersion=1.6.2\nLicense.Linux=Linux licence of the ToF\nLicense.Application=Application licence of the ToF\npayload");
            // The firmware reaches the sensor over a connection of the test's own, not through the
            // app.
            using (var driver = await Connect(Tof))
                Assert.True((await driver.SendFirmware(update)).state);
            Do("tap Refresh");
            Do("tap SELECT@2");

            var page = Show(eTaskId.Legal);

            Assert.Contains("connect.quavomex 3D Application License (Application version v1.6.2)\n  Application licence of the ToF", page);
            // The sent file has no bootloader licence entry, so the page shows its fallback text
            // for it.
            Assert.Contains("connect.quavomex 3D Bootloader License\n  Unfortunatelly your device did not deliver the license.", page);
            Assert.Contains("connect.quavomex 3D Linux License\n  Linux licence of the ToF", page);
            File.Delete(update);
        }

        [Fact]
        public void LanguageSwitchRaisesTheTranslationChangeAndIsAppliedAtTheNextStart()
        {
            var changes = 0;
            // Counts every PropertyChanged the translation manager raises while the language is
            // switched.
            PropertyChangedEventHandler counted = (_, _) => changes++;
            TranslateManager.Instance.PropertyChanged += counted;
            Do("tap EN");

            var page = Do("tap Deutsch");

            TranslateManager.Instance.PropertyChanged -= counted;
            Assert.NotEqual(0, changes);
            Assert.Equal("de", TranslateManager.Instance.CurrentCulture.Name);
            Assert.Contains("[DE]", page);
            Assert.Contains("[Gerät hinzufügen]", page);
            Assert.Contains("Spracheinstellungen", page);
            Host.Dispose();
            // The culture is set back to English in memory before the restart, so German
            // afterwards can only come from the app state persisted in the test's own folder.
            TranslateManager.Instance.SetCulture(CultureInfo.GetCultureInfo("en"));
            Start();
            Assert.Equal("de", TranslateManager.Instance.CurrentCulture.Name);
            page = Host.Render();
            Assert.Contains("[DE]", page);
            Assert.Contains("[Gerät hinzufügen]", page);
        }
    }
}
