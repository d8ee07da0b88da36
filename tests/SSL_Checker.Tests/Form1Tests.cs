/*
 * Drives the Code_check_SSL Form1 window through its private controls, reached by reflection, and
 * checks what its buttons, domain box double-click, link clicks and domain check leave on screen,
 * on the clipboard or in a file. Each test's form work is queued by OnSta onto one background STA
 * thread fed from a static BlockingCollection, and waits there until that work ends. Most tests go
 * through WithForm, which shows a fresh Form1 and pumps its messages once before the body runs.
 * The domain check tests pump messages until the result box shows the final section header or an
 * error marker, with a 30 second limit.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using Code_check_SSL;
using Xunit;

// WinForms runs on one thread at a time here, so the tests do not run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SSL_Checker.Tests
{
    public class Form1Tests
    {
        // Mono's WinForms posts async continuations to the first thread that used it, so every test
        // body runs on one STA thread, as the program's own UI thread.
        private static readonly BlockingCollection<Action> UiWork = StartUiThread();

        private static BlockingCollection<Action> StartUiThread()
        {
            // The thread takes actions in the order they were added and blocks while the
            // collection is empty. The collection is never completed, so the loop never ends, and
            // IsBackground lets the test process exit anyway.
            var work = new BlockingCollection<Action>();
            var thread = new Thread(() =>
            {
                foreach (var action in work.GetConsumingEnumerable())
                    action();
            });
            // The apartment state must be set before Start, and the clipboard calls below need an
            // STA thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            return work;
        }

        // Runs the test body on that thread and rethrows its failure.
        private static void OnSta(Action body)
        {
            // Written on the UI thread and read only after done.Wait returns, so the caller always
            // sees the body's outcome.
            Exception failure = null;
            using var done = new ManualResetEventSlim();
            UiWork.Add(() =>
            {
                try { body(); }
                catch (Exception ex) { failure = ex; }
                finally { done.Set(); }
            });
            done.Wait();
            // Wrapping keeps the original exception, with its stack trace, as the inner exception.
            if (failure != null)
                throw new Exception(failure.Message, failure);
        }

        // A shown Form1, since Button.PerformClick does nothing on a hidden form.
        private static void WithForm(Action<Form1> body)
        {
            OnSta(() =>
            {
                using var form = new Form1();
                form.Show();
                // Processes the messages queued by Show before the body touches the controls.
                Application.DoEvents();
                body(form);
            });
        }

        private static T Control<T>(Form1 form, string name)
        {
            // Looks up the private field by its designer name. A wrong name makes GetField return
            // null and GetValue throw, and a wrong T throws InvalidCastException.
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        // Raises a control's protected On* method, as a mouse action on it does.
        private static void Raise(Control control, string method, EventArgs args)
        {
            // GetMethod with NonPublic and Instance also finds protected methods declared on base
            // classes of the control's runtime type.
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });
        }

        private static byte[] Save(Icon icon)
        {
            using var stream = new MemoryStream();
            // Icons are compared as the bytes Save writes, since Assert.Equal compares byte arrays
            // element by element.
            icon.Save(stream);
            return stream.ToArray();
        }

        private static void WaitFor(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            // Returns quietly on timeout, so a check that never finishes fails in the caller's
            // assertions on incomplete text.
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        // Types the domain, presses Check and pumps messages until the async handler has finished.
        private static string Check(Form1 form, string domain)
        {
            var result = Control<RichTextBox>(form, "txtResult");
            Control<TextBox>(form, "txtDomain").Text = domain;
            Control<Button>(form, "btnCheck").PerformClick();
            // "Server / Hosting info" heads the last section of a full result, and "Chyba: "
            // starts the error line, so either one means the handler has finished.
            WaitFor(() => result.Text.Contains("Server / Hosting info") || result.Text.Contains("Chyba: "));
            return result.Text;
        }

        [Fact]
        public void StartShowsTheFormWithItsIcon()
        {
            OnSta(() =>
            {
                Form1 form = null;
                bool shown = false;
                EventHandler idle = null;
                idle = (sender, e) =>
                {
                    // Unsubscribing first makes the handler run once. Closing the form ends the
                    // message loop the entry point started, so the Invoke below returns.
                    Application.Idle -= idle;
                    form = Application.OpenForms.OfType<Form1>().Single();
                    shown = form.Visible;
                    form.Close();
                };
                Application.Idle += idle;
                // Passing null arguments works only because the entry point takes no parameters.
                typeof(Form1).Assembly.EntryPoint.Invoke(null, null);
                Assert.True(shown);
                // The form has closed by now, but its Icon property can still be read and compared
                // with the resource icon.
                var icon = (Icon)new System.ComponentModel.ComponentResourceManager(typeof(Form1)).GetObject("$this.Icon");
                Assert.Equal(Save(icon), Save(form.Icon));
            });
        }

        [Fact]
        public void AboutShowsTheMakersTextWithItsLink()
        {
            WithForm(form =>
            {
                Control<Button>(form, "btnAbout").PerformClick();
                var text = Control<RichTextBox>(form, "txtResult").Text;
                Assert.StartsWith("This tool was created by Northbeam Software Ltd.\n", text);
                Assert.Contains("https://DorteLor.com", text);
            });
        }

        [Fact]
        public void CopyPutsTheShownResultOnTheClipboard()
        {
            WithForm(form =>
            {
                Control<Button>(form, "btnAbout").PerformClick();
                // Clipboard text that differs from the result makes a copy that did nothing fail
                // the assertion.
                Clipboard.SetText("old");
                Control<Button>(form, "btnCopy").PerformClick();
                Assert.Equal(Control<RichTextBox>(form, "txtResult").Text, Clipboard.GetText());
            });
        }

        [Fact]
        public void DoubleClickPastesOnlyClipboardText()
        {
            WithForm(form =>
            {
                var domain = Control<TextBox>(form, "txtDomain");
                Clipboard.SetText("https://shop.example.test/login");
                Raise(domain, "OnDoubleClick", EventArgs.Empty);
                Assert.Equal("https://shop.example.test/login", domain.Text);

                // With the clipboard empty, a double-click must keep the text already typed.
                Clipboard.Clear();
                domain.Text = "kept.example.test";
                Raise(domain, "OnDoubleClick", EventArgs.Empty);
                Assert.Equal("kept.example.test", domain.Text);
            });
        }

        [Fact]
        public void LinkClickOpensOnlyHttpLinks()
        {
            // A stand-in xdg-open first on PATH records what Process.Start hands it.
            var bin = Path.Combine(Path.GetTempPath(), "ssl-checker-open-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(bin);
            var opened = Path.Combine(bin, "opened");
            // The script appends each argument it gets as one line, so the file lists every link
            // handed to it, in order.
            File.WriteAllText(Path.Combine(bin, "xdg-open"), $"#!/bin/sh\necho \"$1\" >> '{opened}'\n");
            // WriteAllText creates the file without the execute bit.
            Process.Start("chmod", $"+x {bin}/xdg-open").WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            // Prepending the directory puts this script ahead of any other xdg-open on PATH. The
            // finally block below restores PATH and deletes the directory.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                WithForm(form =>
                {
                    var result = Control<RichTextBox>(form, "txtResult");
                    Raise(result, "OnLinkClicked", new LinkClickedEventArgs("DorteLor.com"));
                    Raise(result, "OnLinkClicked", new LinkClickedEventArgs("file:///etc/hosts"));
                    Raise(result, "OnLinkClicked", new LinkClickedEventArgs("https://DorteLor.com"));
                    // Only the third link has an http scheme. The file must hold just that link,
                    // so the bare domain and the file URL opened nothing.
                    WaitFor(() => File.Exists(opened));
                });
                Assert.Equal("https://DorteLor.com\n", File.ReadAllText(opened));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(bin, true);
            }
        }

        [Fact]
        public void ExitClosesTheWindow()
        {
            WithForm(form =>
            {
                Control<Button>(form, "btnExit").PerformClick();
                // The close is processed only when messages are pumped.
                Application.DoEvents();
                Assert.False(form.Visible);
            });
        }

        [Fact]
        public void CheckRejectsEmptyAndMalformedInputBeforeConnecting()
        {
            WithForm(form =>
            {
                var result = Control<RichTextBox>(form, "txtResult");
                // The domain box starts empty, so this press tests the empty case.
                Control<Button>(form, "btnCheck").PerformClick();
                Assert.Equal("Doména není vyplněna.", result.Text);

                // The underscore and the exclamation mark make the host invalid, and the message
                // appears at once, with no wait for a connection.
                Control<TextBox>(form, "txtDomain").Text = "https://bad_domain!/login";
                Control<Button>(form, "btnCheck").PerformClick();
                Assert.Equal("Neplatný tvar domény.", result.Text);
            });
        }

        // The Check tests below need the stand-ins of stubs/offline.sh.
        [Fact]
        public void CheckShowsCertificateCaaAndServerInfoForAFullUrl()
        {
            WithForm(form =>
            {
                // The full URL is reduced to its host, "shop.example.test", for the Domain line
                // and for all the lookups.
                var text = Check(form, "https://shop.example.test/login");
                Assert.StartsWith("Domain: shop.example.test\n\nSSL certificate:\n"
                    + "(CN): shop.example.test\n(O): Example Shop s.r.o.\n(L): Praha\n(C): CZ\n\n"
                    + "Issuer: CN=SSL Checker Test Intermediate CA\n", text);
                // The serial number differs from one certificate to another, so only its form is
                // checked.
                Assert.Matches("\nSerial Number: [0-9A-F]+\nSignature Algorithm: sha256RSA\n", text);
                Assert.Contains("\nStatus: OK\n", text);
                Assert.Contains("Alternative names:\nshop.example.test\nwww.shop.example.test\nstatic.shop.example.test\n"
                    + "Certificate chain (Root → Leaf CA):\n - SSL Checker Test Intermediate CA\n - SSL Checker Test Root CA\n", text);
                Assert.Contains(" - 0 issue \"ca.example.test\"\n", text);
                Assert.Contains(" - 0 issuewild \";\"\n", text);
                Assert.Contains(" - 128 iodef \"mailto:security@shop.example.test\"\n", text);
                Assert.EndsWith("Server / Hosting info:\nIP address: 127.0.0.2\nReverse DNS: shop.example.test\n"
                    + "ASN: 64500\nISP / AS name: EXAMPLE-SHOP-AS - Example Shop Hosting s.r.o., CZ\nCountry: CZ\n", text);
            });
        }

        [Fact]
        public void CheckMarksShortAndExpiredValidityAndTakesCaaFromTheNearestName()
        {
            WithForm(form =>
            {
                var soon = Check(form, "soon.example.test");
                Assert.Contains("\nStatus: WARNING\n", soon);
                Assert.Contains("\nCAA records:\n - none (any CA allowed)\n", soon);
                Assert.Contains("\nStatus: EXPIRED\n", Check(form, "old.example.test"));
                // www.shop.example.test has no CAA records of its own: shop.example.test's apply.
                Assert.Contains(" - 0 issue \"ca.example.test\"\n", Check(form, "www.shop.example.test"));
            });
        }

        [Fact]
        public void CheckShowsTheErrorBelowTheDomainWhenNothingListens()
        {
            WithForm(form =>
            {
                // On a refused connection, the error line follows the Domain line and replaces
                // every later section.
                Assert.Equal("Domain: down.example.test\n\nChyba: Connection refused", Check(form, "down.example.test"));
            });
        }
    }
}
