// Stand-in for the Xamarin.Forms platform head's window (the WPF head's MainWindow / FormsApplicationPage):
// shows the application's pages as text, makes pages appear and disappear as a platform does, shows alerts and
// action sheets, and reads the user's commands (tap, type, point, save, show, quit) and answers from a text reader.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace HeadlessHost
{
    public class HeadlessSession : IDisposable
    {
        private static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(20);
        private static readonly Rectangle Window = new Rectangle(0, 0, 1920, 1080);

        private readonly TextWriter _output;
        private readonly ConcurrentQueue<Question> _questions = new ConcurrentQueue<Question>();
        private readonly HashSet<NavigationPage> _watchedNavigationPages = new HashSet<NavigationPage>();
        private readonly AutoResetEvent _worked = new AutoResetEvent(false);
        private readonly TaskCompletionSource<bool> _completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly Pointer _pointer = new Pointer();
        private Page _shownMainPage;
        private Page _printedPage;
        private string _printedText;

        protected HeadlessSession(TextWriter output)
        {
            _output = output;
            MainThread = new MainThread();
            MainThread.IsWaitingForUser = () => !_questions.IsEmpty;
            MainThread.Faulted += exception =>
            {
                var inner = exception.GetBaseException();
                Print($"! {exception.GetType().Name}: {exception.Message}" + (inner == exception ? "" : $"\n!   {inner.GetType().Name}: {inner.Message}"));
            };
            MainThread.Worked += () => _worked.Set();
            HeadlessPlatform.Init(MainThread, uri => Print($"(opens {uri})"), () => Task.Run(Quit));
        }

        public MainThread MainThread { get; }

        public Application Application { get; private set; }

        /// <summary>Completes when the session has ended (quit, end of input, or the app quit).</summary>
        public Task Completion => _completion.Task;

        /// <summary>The page the user sees: the current page inside the main page.</summary>
        public Page CurrentPage => MainThread.Invoke(() => Top(Application?.MainPage));

        public void RunOnMainThread(Action action) => MainThread.Invoke(action);

        public T RunOnMainThread<T>(Func<T> function) => MainThread.Invoke(function);

        /// <summary>
        /// Waits until the UI has nothing left to do (or waits for the user) and the page's view model is not busy
        /// (e.g. still searching for devices) unless the app asks the user something; false on timeout.
        /// </summary>
        public bool WaitIdle(TimeSpan? timeout = null)
        {
            var end = DateTime.UtcNow + (timeout ?? IdleTimeout);
            while (MainThread.WaitIdle(end - DateTime.UtcNow))
            {
                if (!_questions.IsEmpty || !MainThread.Invoke(() => Top(Application?.MainPage)?.BindingContext?.GetType().GetProperty("IsBusy")
                        ?.GetValue(Top(Application.MainPage).BindingContext) is true)) return true;
                Thread.Sleep(50);
            }
            return false;
        }

        /// <summary>The current page as the text the renderer prints.</summary>
        public string Render() => MainThread.Invoke(() => PageText.Render(Top(Application?.MainPage)));

        /// <summary>
        /// Starts the application as a platform head does (LoadApplication): creates it on the main thread,
        /// sends Start, and shows its main page.
        /// </summary>
        protected void Load(Func<Application> createApplication)
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (_, arguments) => ShowAlert(arguments));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (_, arguments) => ShowActionSheet(arguments));
            MainThread.Invoke(() =>
            {
                Application = createApplication();
                Application.SetCurrentApplication(Application);
                // Each element gets its renderer on a platform: it is enabled (dialogs and layout work on it).
                Application.DescendantAdded += (_, args) => EnablePlatform(args.Element);
                EnablePlatform(Application.MainPage);
                Application.PageAppearing += (_, page) => OnPageAppearing(page);
                Application.PropertyChanged += (_, args) =>
                {
                    if (args.PropertyName == nameof(Application.MainPage)) ShowMainPage();
                };
            });
            MainThread.BeginInvoke(() =>
            {
                Application.SendStart();
                ShowMainPage();
            });
            new Thread(WatchForChanges) { IsBackground = true, Name = "Page printer" }.Start();
        }

        /// <summary>Reads commands (and answers) line by line until quit or the end of the input.</summary>
        public void RunInput(TextReader input)
        {
            string line;
            while (!Completion.IsCompleted && (line = input.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                WaitIdle();
                PrintChanges();
                Execute(line);
            }
            if (!Completion.IsCompleted) Quit();
        }

        /// <summary>
        /// Runs one line from the user: the answer to a pending question (alert, action sheet, path),
        /// or one of the commands tap TEXT[@N], type ENTRY VALUE, point X Y, save PATH, show, quit.
        /// </summary>
        public void Execute(string line)
        {
            line = line.Trim();
            if (_questions.TryPeek(out var question))
            {
                if (question.Answer(line)) _questions.TryDequeue(out _);
                else Print(question.Prompt);
                return;
            }

            var space = line.IndexOf(' ');
            var command = space < 0 ? line : line.Substring(0, space);
            var argument = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
            switch (command.ToLowerInvariant())
            {
                case "show":
                    PrintPage(CurrentPage, "shown");
                    break;
                case "tap":
                    Print(MainThread.Invoke(() => PageText.Tap(Top(Application.MainPage), argument, _pointer)));
                    break;
                case "type":
                    Print(MainThread.Invoke(() => PageText.Type(Top(Application.MainPage), argument)));
                    break;
                case "point":
                    Print(MainThread.Invoke(() => PageText.Point(Top(Application.MainPage), argument, _pointer)));
                    break;
                case "save":
                    Print(MainThread.Invoke(() => PageText.Save(Top(Application.MainPage), argument)));
                    break;
                case "quit":
                case "exit":
                    Quit();
                    break;
                default:
                    Print("? commands: tap TEXT[@N] | type ENTRY VALUE | point X Y | save PATH | show | quit");
                    break;
            }
        }

        /// <summary>Asks the user for a line through the same input as the commands, again until isValid accepts it.</summary>
        public Task<string> Ask(string prompt, Func<string, bool> isValid = null)
        {
            var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            AskUntil(prompt, line =>
            {
                if (isValid != null && !isValid(line)) return false;
                answer.SetResult(line);
                return true;
            });
            return answer.Task;
        }

        /// <summary>Ends the session as closing the window does: the app goes to sleep, then the host stops.</summary>
        public void Quit()
        {
            if (Completion.IsCompleted) return;
            if (Application != null)
            {
                MainThread.BeginInvoke(() => Application.SendSleep());
                WaitIdle(TimeSpan.FromSeconds(10));
            }
            Print("(quit)");
            _completion.TrySetResult(true);
            _worked.Set();
        }

        public virtual void Dispose()
        {
            Quit();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
        }

        private void AskUntil(string prompt, Func<string, bool> answer)
        {
            _questions.Enqueue(new Question(prompt, answer));
            Print(prompt);
        }

        private void ShowAlert(AlertArguments alert)
        {
            var buttons = alert.Accept == null ? $"[{alert.Cancel}]" : $"[{alert.Accept}] / [{alert.Cancel}]";
            AskUntil($"ALERT {alert.Title}\n  {alert.Message}\n  answer: {buttons}", line =>
            {
                bool? accepted = alert.Accept == null ? false
                    : Is(line, alert.Accept, "yes", "y", "ok", "1") ? true
                    : Is(line, alert.Cancel, "no", "n", "cancel", "2") ? false : (bool?)null;
                if (accepted == null) return false;
                MainThread.BeginInvoke(() => alert.SetResult(accepted.Value));
                return true;
            });
        }

        private void ShowActionSheet(ActionSheetArguments sheet)
        {
            var choices = new[] { sheet.Destruction }.Concat(sheet.Buttons ?? Enumerable.Empty<string>())
                .Concat(new[] { sheet.Cancel }).Where(choice => choice != null).ToList();
            var listed = string.Join("\n", choices.Select((choice, index) => $"  {index + 1}. [{choice}]"));
            AskUntil($"ACTION SHEET {sheet.Title}\n{listed}\n  answer: number or text", line =>
            {
                var chosen = int.TryParse(line, out var number) && number >= 1 && number <= choices.Count
                    ? choices[number - 1]
                    : choices.FirstOrDefault(choice => Is(line, choice));
                if (chosen == null) return false;
                MainThread.BeginInvoke(() => sheet.SetResult(chosen));
                return true;
            });
        }

        private static bool Is(string line, params string[] candidates) =>
            candidates.Any(candidate => candidate != null && string.Equals(line, candidate, StringComparison.OrdinalIgnoreCase));

        private static Page Top(Page page) =>
            page is NavigationPage { CurrentPage: { } current } ? Top(current) : page;

        // The platform shows the main page: the one shown before disappears, the new one (and the
        // current page inside it) appears.
        private void ShowMainPage()
        {
            var mainPage = Application.MainPage;
            if (ReferenceEquals(mainPage, _shownMainPage)) return;
            _shownMainPage?.SendDisappearing();
            _shownMainPage = mainPage;
            mainPage?.SendAppearing();
        }

        private void SwapShown(Page leaving, Page coming)
        {
            leaving?.SendDisappearing();
            coming?.SendAppearing();
        }

        private static void EnablePlatform(Element element)
        {
            if (element is VisualElement visual) visual.IsPlatformEnabled = true;
            foreach (var child in element?.LogicalChildren ?? Enumerable.Empty<Element>()) EnablePlatform(child);
        }

        private void OnPageAppearing(Page page)
        {
            // The page fills the window.
            if (page.Bounds != Window) page.Layout(Window);

            if (page is NavigationPage navigationPage && _watchedNavigationPages.Add(navigationPage))
            {
                var current = navigationPage.CurrentPage;
                navigationPage.PropertyChanged += (_, args) =>
                {
                    if (args.PropertyName != nameof(NavigationPage.CurrentPage)) return;
                    var previous = current;
                    current = navigationPage.CurrentPage;
                    if (!IsShown(navigationPage)) return;
                    SwapShown(previous, current);
                };
            }
            if (ReferenceEquals(page, Top(Application.MainPage))) PrintPage(page, "appeared");
        }

        private bool IsShown(Page page)
        {
            for (Element element = Top(Application.MainPage); element != null; element = element.Parent)
                if (ReferenceEquals(element, page)) return true;
            return false;
        }

        // Prints the current page again once the UI is idle after the app has worked, if its text changed.
        private void WatchForChanges()
        {
            while (!Completion.IsCompleted)
            {
                _worked.WaitOne();
                if (Completion.IsCompleted) break;
                WaitIdle(TimeSpan.FromSeconds(3));
                PrintChanges();
                // At most one update a second, however often the page changes.
                Thread.Sleep(1000);
            }
        }

        private void PrintChanges()
        {
            if (Completion.IsCompleted) return;
            var (page, text) = MainThread.Invoke(() =>
            {
                var top = Top(Application?.MainPage);
                return (top, PageText.Render(top));
            });
            if (page == null) return;
            lock (_output)
            {
                if (!ReferenceEquals(page, _printedPage) || text != _printedText)
                    Print(Header(page, "updated") + text, page, text);
            }
        }

        private void PrintPage(Page page, string how)
        {
            var text = MainThread.Invoke(() => PageText.Render(page));
            Print(Header(page, how) + text, page, text);
        }

        private static string Header(Page page, string how) =>
            page == null ? string.Empty : $"=== {page.GetType().Name}{(string.IsNullOrEmpty(page.Title) ? "" : $" \"{page.Title}\"")} ({how}) ===\n";

        private void Print(string text, Page page, string pageText)
        {
            lock (_output)
            {
                if (page != null) (_printedPage, _printedText) = (page, pageText);
                Print(text);
            }
        }

        private void Print(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            lock (_output)
            {
                _output.WriteLine(text.TrimEnd('\n'));
                _output.Flush();
            }
        }

        private class Question
        {
            public Question(string prompt, Func<string, bool> answer)
            {
                Prompt = prompt;
                Answer = answer;
            }

            public string Prompt { get; }
            public Func<string, bool> Answer { get; }
        }
    }
}
