/*
 * UI tests drive the configuration dialog inside the test process. Each test opens the dialog,
 * sets controls found by name and clicks buttons. It answers any modal window a click opens, then
 * checks control state and the files written under a per-test app data folder. Kliknout polls the
 * open forms from a timer, so message boxes and file dialogs can be handled on the UI thread.
 * Parallel runs are disabled because the tests share a process environment variable and the list
 * of open forms.
 */
using Pdf_Sign.Dialogs;
using Pdf_Sign.IO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pdf_Sign.Tests
{
    // Každý test má vlastní složku s daty aplikace (XDG_CONFIG_HOME), uživatelova konfigurace zůstává netknutá.
    public class KonfiguraceDialogTests : IDisposable
    {
        /// <summary>
        /// The random folder name means each test starts with no configuration and no password
        /// files.
        /// </summary>
        private readonly string appData = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        /// <summary>
        /// This is where IOManager.Slozka is expected to resolve while the variable points at
        /// appData.
        /// </summary>
        private string Slozka => Path.Combine(appData, "Pdf_Sign");

        public KonfiguraceDialogTests()
        {
            Directory.CreateDirectory(appData);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
        }

        public void Dispose()
        {
            // Setting the variable to null removes it from the process again.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            // The recursive delete also removes the configuration, the .heslo files and any test
            // image.
            Directory.Delete(appData, true);
        }

        private static KonfiguraceDialog Otevrit()
        {
            var dialog = new KonfiguraceDialog();
            // Show followed by DoEvents lets the form load and handle pending messages before its
            // controls are inspected.
            dialog.Show();
            Application.DoEvents();
            return dialog;
        }

        private static T Prvek<T>(Form dialog, string name) where T : Control
        {
            // Searches all nested controls. Single fails the test if the name is missing or used
            // more than once.
            return (T)dialog.Controls.Find(name, true).Single();
        }

        private static IEnumerable<Control> Potomci(Control control)
        {
            // Flattens every descendant depth-first, which reaches the unnamed controls inside
            // system dialogs.
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Potomci(c)));
        }

        // Klikne na tlačítko; modální okno, které klik otevře (message box, výběr souboru), obslouží odpoved.
        private static Form Kliknout(Form dialog, string button, Action<Form> odpoved)
        {
            Form okno = null;
            // PerformClick blocks while a modal window is open. That window's message loop still
            // runs this timer's ticks, so the handler can find the window and answer it.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Any open form other than the dialog under test is taken as the window the click
                // opened.
                okno = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is KonfiguraceDialog));
                if (okno == null) return;
                timer.Stop();
                odpoved(okno);
            };
            timer.Start();
            Prvek<Button>(dialog, button).PerformClick();
            // Stops polling if no window appeared, so the timer cannot fire during later clicks.
            timer.Stop();
            Application.DoEvents();
            // Null means the click opened no other window.
            return okno;
        }

        private static void Vyplnit(Form dialog, string url, string username, string heslo, string heslo2)
        {
            // The check box is set first because the text fields are disabled until it is checked.
            Prvek<CheckBox>(dialog, "casoveRazitkoCheckBox").Checked = true;
            Prvek<TextBox>(dialog, "urlTextBox").Text = url;
            Prvek<TextBox>(dialog, "usernameTextBox").Text = username;
            Prvek<TextBox>(dialog, "hesloTextBox").Text = heslo;
            Prvek<TextBox>(dialog, "heslo2TextBox").Text = heslo2;
        }

        [Fact]
        public void BezKonfigurace_PoleJsouZakazana_ZaskrtavatkaJePovoluji()
        {
            var dialog = Otevrit();
            var pole = new[] { "urlTextBox", "usernameTextBox", "hesloTextBox", "heslo2TextBox" }.Select(n => Prvek<TextBox>(dialog, n)).ToArray();
            var zvolit = Prvek<Button>(dialog, "grafickyPrvekButton");
            Assert.All(pole, p => Assert.False(p.Enabled));
            Assert.False(zvolit.Enabled);

            Prvek<CheckBox>(dialog, "casoveRazitkoCheckBox").Checked = true;
            Assert.All(pole, p => Assert.True(p.Enabled));
            Prvek<CheckBox>(dialog, "grafickyPrvekCheckBox").Checked = true;
            Assert.True(zvolit.Enabled);
            dialog.Close();
        }

        [Fact]
        public void ZvolitSoubor_Ulozit_ZnovuOtevreniObnovi()
        {
            var obrazek = Path.Combine(appData, "podpis.png");
            // A 3x2 PNG has a size that is easy to recognise, which proves the chosen image
            // reaches the preview and survives a reload.
            using (var bitmap = new Bitmap(3, 2))
                bitmap.Save(obrazek, ImageFormat.Png);

            var dialog = Otevrit();
            Vyplnit(dialog, "https://tsa.example/tsr", "jan", "tajne", "tajne");
            Prvek<CheckBox>(dialog, "grafickyPrvekCheckBox").Checked = true;
            Kliknout(dialog, "grafickyPrvekButton", okno =>
            {
                // In the file dialog, the editable combo box is the file name field. The '&'
                // access-key marker is stripped before the button text is compared.
                Potomci(okno).OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = obrazek;
                Potomci(okno).OfType<Button>().First(b => b.Text.Replace("&", "") == "Open").PerformClick();
            });
            Assert.Equal(new Size(3, 2), Prvek<PictureBox>(dialog, "grafickyPrvekImageBox").Image.Size);
            // A valid save must show no window and must close and dispose the dialog.
            Assert.Null(Kliknout(dialog, "ulozitButton", okno => okno.Close()));
            Assert.True(dialog.IsDisposed);

            // The password must stay out of the XML. It must exist only in the single
            // DPAPI-protected file.
            Assert.DoesNotContain("tajne", File.ReadAllText(Path.Combine(Slozka, "Konfigurace.xml")));
            var heslo = File.ReadAllBytes(Directory.GetFiles(Slozka, "*.heslo").Single());
            Assert.Equal("tajne", Encoding.UTF8.GetString(ProtectedData.Unprotect(heslo, null, DataProtectionScope.CurrentUser)));

            // A fresh dialog must restore every saved value from disk.
            dialog = Otevrit();
            Assert.True(Prvek<CheckBox>(dialog, "casoveRazitkoCheckBox").Checked);
            Assert.True(Prvek<TextBox>(dialog, "urlTextBox").Enabled);
            Assert.Equal("https://tsa.example/tsr", Prvek<TextBox>(dialog, "urlTextBox").Text);
            Assert.Equal("jan", Prvek<TextBox>(dialog, "usernameTextBox").Text);
            Assert.True(Prvek<CheckBox>(dialog, "grafickyPrvekCheckBox").Checked);
            var nahled = Prvek<PictureBox>(dialog, "grafickyPrvekImageBox");
            Assert.Equal(new Size(3, 2), nahled.Image.Size);

            // Unchecking the graphic element must disable the choose button and clear the preview.
            Prvek<CheckBox>(dialog, "grafickyPrvekCheckBox").Checked = false;
            Assert.False(Prvek<Button>(dialog, "grafickyPrvekButton").Enabled);
            Assert.Null(nahled.Image);
            dialog.Close();
        }

        [Fact]
        public void Ulozit_SpatneZadani_HlasiChybuAUkladaNic()
        {
            var dialog = Otevrit();
            // Each row gives URL, username, password and confirmation, with one invalid value:
            // empty URL, a non-HTTP scheme, empty username, empty confirmation, or a confirmation
            // that differs.
            var spatne = new[]
            {
                new[] { "", "jan", "a", "a" },
                new[] { "ftp://tsa.example", "jan", "a", "a" },
                new[] { "http://tsa.example", "", "a", "a" },
                new[] { "http://tsa.example", "jan", "a", "" },
                new[] { "http://tsa.example", "jan", "a", "b" },
            };
            foreach (var zadani in spatne)
            {
                Vyplnit(dialog, zadani[0], zadani[1], zadani[2], zadani[3]);
                // The same dialog is refilled each round. An error box titled Error must appear,
                // and the dialog must stay open; ?. turns a missing box into a failed assertion
                // instead of an exception.
                Assert.Equal("Error", Kliknout(dialog, "ulozitButton", okno => okno.Close())?.Text);
                Assert.True(dialog.Visible);
            }

            Vyplnit(dialog, "http://tsa.example", "jan", "a", "a");
            // The time-stamp input is valid, but the graphic element is checked with no image
            // chosen, so the save must still be rejected.
            Prvek<CheckBox>(dialog, "grafickyPrvekCheckBox").Checked = true;
            Assert.Equal("Error", Kliknout(dialog, "ulozitButton", okno => okno.Close())?.Text);
            Assert.True(dialog.Visible);
            // After all the rejected saves, no configuration file may exist.
            Assert.False(IOManager.ExistKonfiguration());
            dialog.Close();
        }

        [Fact]
        public void Zrusit_ZavreBezUlozeni()
        {
            var dialog = Otevrit();
            Vyplnit(dialog, "http://tsa.example", "jan", "a", "a");
            Prvek<Button>(dialog, "zrusitButton").PerformClick();
            Assert.True(dialog.IsDisposed);
            // Cancel must not even create the app data folder.
            Assert.False(Directory.Exists(Slozka));
        }

        [Fact]
        public void UzivatelBezUlozenehoHesla_CasoveRazitkoZustaneVypnute()
        {
            // Saved directly with no password, so no .heslo file is written for jan.
            IOManager.SaveKonfiguration(new ConfigurationStruct { PouzitCasoveRazitko = true, UrlCasovehoRazitka = "http://tsa.example", UsernameCasoveRazitko = "jan" });

            var dialog = Otevrit();
            // With no stored password, the dialog must leave time stamping off and the URL and
            // username fields empty.
            Assert.False(Prvek<CheckBox>(dialog, "casoveRazitkoCheckBox").Checked);
            Assert.False(Prvek<TextBox>(dialog, "urlTextBox").Enabled);
            Assert.Equal("", Prvek<TextBox>(dialog, "urlTextBox").Text);
            Assert.Equal("", Prvek<TextBox>(dialog, "usernameTextBox").Text);
            dialog.Close();
        }
    }
}
