// Stand-in for the Forms renderer: draws the app's screen as text and carries out what the user
// types (tap, type, pick, toggle, refresh, back, answer, tab), and what the Android head sends for
// a push and a tapped notification (push, open).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Bribeto.Shared;
using Bribeto.Shared.Events;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Bribeto.Host
{
    public class Screen
    {
        class Target
        {
            public string Kind;
            public string Label;
            public Action<string> Act;
        }

        class Pending
        {
            public string Text;
            public string[] Buttons;
            public Action<string> Answer;
        }

        static readonly PropertyInfo IsPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        static readonly ConditionalWeakTable<WebView, object> Attached = new ConditionalWeakTable<WebView, object>();

        readonly List<Target> _targets = new List<Target>();
        readonly List<Pending> _pending = new List<Pending>();
        readonly List<string> _toasts = new List<string>();
        Page _shown;
        StringBuilder _out;

        public Screen()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, a) => _pending.Add(new Pending
            {
                Text = $"ALERT {a.Title}: {a.Message}",
                Buttons = new[] { a.Accept, a.Cancel }.Where(b => b != null).ToArray(),
                Answer = b => a.SetResult(b.Equals(a.Accept, StringComparison.OrdinalIgnoreCase))
            }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, a) => _pending.Add(new Pending
            {
                Text = $"ACTION SHEET {a.Title}",
                Buttons = a.Buttons.Concat(new[] { a.Destruction, a.Cancel }).Where(b => b != null).ToArray(),
                Answer = b => a.SetResult(a.Buttons.Concat(new[] { a.Destruction, a.Cancel }).FirstOrDefault(x => x != null && x.Equals(b, StringComparison.OrdinalIgnoreCase)))
            }));
            MessagingCenter.Subscribe<Toaster>(this, Toaster.ToastSignalName, t => _toasts.Add($"TOAST {t.Title}: {t.Description}"));
        }

        /// <summary>
        /// Closes every open alert and action sheet with its last button (Cancel, No).
        /// </summary>
        public void DismissDialogs()
        {
            foreach (var dialog in _pending.ToList())
            {
                _pending.Remove(dialog);
                dialog.Answer(dialog.Buttons.LastOrDefault() ?? "");
            }
        }

        public static Page CurrentPage()
        {
            var shell = Shell.Current;
            if (shell == null)
            {
                return Application.Current?.MainPage;
            }
            var modal = shell.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                return modal is NavigationPage nav ? nav.CurrentPage : modal;
            }
            // Shell's Android renderer builds a tab's page when it shows that tab. Here the page
            // is built the first time it is looked up, so that shell.CurrentPage can return it.
            var content = shell.CurrentItem?.CurrentItem?.CurrentItem;
            if (content != null)
            {
                ((IShellContentController)content).GetOrCreateContent();
            }
            return shell.CurrentPage;
        }

        /// <summary>
        /// Makes the shown page current for the app: platform-enabled, and appearing when it has
        /// just come on screen.
        /// </summary>
        void Present()
        {
            // The real Android renderers mark each element platform-enabled and send Appearing and
            // Disappearing as views attach and detach. Here Present does both, through reflection,
            // for the one page CurrentPage picks. A page that is never drawn by Render never
            // appears.
            var shell = Shell.Current;
            if (shell != null)
            {
                IsPlatformEnabled.SetValue(shell, true);
            }
            var page = CurrentPage();
            if (page is TabbedPage tabbed && tabbed.CurrentPage != null)
            {
                IsPlatformEnabled.SetValue(tabbed, true);
                page = tabbed.CurrentPage;
            }
            if (page != null)
            {
                IsPlatformEnabled.SetValue(page, true);
            }
            if (page != _shown)
            {
                _shown?.SendDisappearing();
                if (_shown?.Parent is TabbedPage oldTabs && oldTabs != page?.Parent)
                {
                    oldTabs.SendDisappearing();
                }
                if (page?.Parent is TabbedPage newTabs)
                {
                    newTabs.SendAppearing();
                }
                _shown = page;
                page?.SendAppearing();
            }
        }

        /// <summary>
        /// Draws the screen: tabs, title, toolbar, the page's views, dialogs and toasts.
        /// </summary>
        public string Render()
        {
            Present();
            _targets.Clear();
            _out = new StringBuilder();
            var shell = Shell.Current;
            if (shell?.CurrentItem != null)
            {
                var tabs = shell.CurrentItem.Items.Where(t => t.IsVisible).Select(t => t == shell.CurrentItem.CurrentItem ? $"[{t.Title}]" : t.Title);
                _out.AppendLine("Tabs: " + string.Join(" | ", tabs));
                foreach (var tab in shell.CurrentItem.Items.Where(t => t.IsVisible))
                {
                    AddTarget("tab", tab.Title, _ => shell.CurrentItem = tab);
                }
            }
            var page = CurrentPage();
            if (page is TabbedPage tabbed)
            {
                _out.AppendLine($"== {tabbed.Title} ==");
                Toolbar(tabbed);
                _out.AppendLine("Pages: " + string.Join(" | ", tabbed.Children.Select(c => c == tabbed.CurrentPage ? $"[{c.Title}]" : c.Title)));
                foreach (var child in tabbed.Children)
                {
                    AddTarget("tab", child.Title, _ => tabbed.CurrentPage = child);
                }
                page = tabbed.CurrentPage;
            }
            if (page != null)
            {
                _out.AppendLine($"== {page.Title} ==");
                Toolbar(page);
                if (page is ContentPage cp && cp.Content != null)
                {
                    Walk(cp.Content, 0, null);
                }
            }
            foreach (var p in _pending)
            {
                _out.AppendLine($"{p.Text} [{string.Join("] [", p.Buttons)}]");
            }
            foreach (var t in _toasts)
            {
                _out.AppendLine(t);
            }
            // A toast is printed by one Render only and then dropped. It does not stay up for a
            // set time the way an Android toast does.
            _toasts.Clear();
            return _out.ToString();
        }

        void Toolbar(Page page)
        {
            var items = page.ToolbarItems.Where(i => !(i is BindableToolbarItem b) || b.IsVisible).ToList();
            if (items.Count > 0)
            {
                _out.AppendLine("Toolbar: " + string.Join(" ", items.Select(i => $"[{i.Text}]")));
                foreach (var item in items)
                {
                    AddTarget("tap", item.Text, _ => ((IMenuItemController)item).Activate());
                }
            }
        }

        void Line(int depth, string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                _out.Append(' ', depth * 2).AppendLine(text.Trim());
            }
        }

        void AddTarget(string kind, string label, Action<string> act)
        {
            if (!string.IsNullOrWhiteSpace(label))
            {
                _targets.Add(new Target { Kind = kind, Label = label.Trim(), Act = act });
            }
        }

        static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource f: return f.File;
                case UriImageSource u: return u.Uri?.ToString();
                default: return null;
            }
        }

        static string Marked(VisualElement field) => field.BackgroundColor == Color.Yellow ? " (highlighted)" : "";

        static string WebText(WebViewSource source)
        {
            switch (source)
            {
                case UrlWebViewSource u: return "web page " + u.Url;
                case HtmlWebViewSource h:
                    var body = Regex.Replace(h.Html ?? "", "<head>.*?</head>", "", RegexOptions.Singleline);
                    return "web text: " + System.Net.WebUtility.HtmlDecode(Regex.Replace(body, "<[^>]+>", " ")).Trim();
                default: return null;
            }
        }

        /// <summary>
        /// The renderer's part of EvaluateJavaScriptAsync: loads the page from the server the way
        /// the app's requests reach it, runs its scripts and then the script asked for, and answers
        /// with the result as JSON, as Android's web view does.
        /// </summary>
        static void Attach(WebView web)
        {
            if (Attached.TryGetValue(web, out _))
            {
                return;
            }
            Attached.Add(web, null);
            ((IWebViewController)web).EvaluateJavaScriptRequested += async script =>
            {
                // Each evaluation starts a new Jint engine and fetches the page again. Unlike
                // Android's web view, which keeps one loaded page, globals set by one call are
                // gone in the next. Only the bodies of inline script tags run, and there is no
                // DOM. An HTML source runs no page scripts at all.
                var engine = new Jint.Engine();
                if (web.Source is UrlWebViewSource page)
                {
                    var html = await new HttpClient(DependencyService.Get<HttpMessageHandler>(), false).GetStringAsync(page.Url);
                    foreach (Match tag in Regex.Matches(html, "<script[^>]*>(.*?)</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
                    {
                        engine.Execute(tag.Groups[1].Value);
                    }
                }
                try
                {
                    var result = engine.Evaluate(script);
                    return result.Type == Jint.Runtime.Types.Undefined ? "null" : new Jint.Native.Json.JsonSerializer(engine).Serialize(result).ToString();
                }
                catch (Jint.Runtime.JavaScriptException ex)
                {
                    Console.WriteLine($"[web] {ex.Message}");
                    return "null";
                }
            };
        }

        /// <summary>
        /// Draws a view and what it holds; tap is the tap gesture of the nearest view around it.
        /// </summary>
        void Walk(Element element, int depth, Action tap)
        {
            if (element is VisualElement ve && !ve.IsVisible)
            {
                return;
            }
            if (element is View view)
            {
                var gesture = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (gesture != null)
                {
                    tap = () => SendTapped.Invoke(gesture, new object[] { view });
                }
            }
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    Line(depth, text);
                    if (tap != null)
                    {
                        var t = tap;
                        AddTarget("tap", text, _ => t());
                    }
                    return;
                case Button button:
                    var caption = string.IsNullOrEmpty(button.Text) ? ImageName(button.ImageSource) : button.Text;
                    Line(depth, $"[{caption}]{(button.IsEnabled ? "" : " (disabled)")}");
                    AddTarget("tap", caption, _ => { if (button.IsEnabled) ((IButtonController)button).SendClicked(); });
                    return;
                case Entry entry:
                    Line(depth, $"<{entry.Placeholder}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}>{(entry.IsEnabled ? "" : " (locked)")}{Marked(entry)}");
                    if (entry.IsEnabled)
                    {
                        AddTarget("type", entry.Placeholder, s => entry.Text = s);
                    }
                    return;
                case Editor editor:
                    Line(depth, $"<{editor.Placeholder ?? "text"}: {editor.Text}>{Marked(editor)}");
                    AddTarget("type", editor.Placeholder ?? "text", s => editor.Text = s);
                    return;
                case SearchBar search:
                    Line(depth, $"<{search.Placeholder ?? "search"}: {search.Text}>");
                    AddTarget("type", search.Placeholder ?? "search", s => search.Text = s);
                    return;
                case Picker picker:
                    var items = picker.Items.Count > 0 ? picker.Items.Cast<string>().ToList() : (picker.ItemsSource?.Cast<object>().Select(o => o?.ToString()).ToList() ?? new List<string>());
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < items.Count ? items[picker.SelectedIndex] : "(none)";
                    Line(depth, $"{picker.Title}: {selected}  ({string.Join(", ", items)})");
                    // Picking a name that is not in the list makes FindIndex give -1, which clears
                    // the selection. The Android picker only offers its own items.
                    Action<string> pick = s => picker.SelectedIndex = items.FindIndex(i => string.Equals(i, s, StringComparison.OrdinalIgnoreCase));
                    AddTarget("pick", picker.Title, pick);
                    AddTarget("pick", selected, pick);
                    return;
                case Switch sw:
                    // A switch gets no target of its own. It can be toggled only through the
                    // layout holding it, under that layout's first label. The Android switch is
                    // tapped directly.
                    Line(depth, sw.IsToggled ? "(on)" : "(off)");
                    return;
                case WebView web:
                    Line(depth, WebText(web.Source));
                    Attach(web);
                    return;
                case Image image:
                    var name = ImageName(image.Source);
                    // An image is drawn only when it can be tapped or comes from a Uri. Android
                    // draws every visible image.
                    if (tap != null || image.Source is UriImageSource)
                    {
                        Line(depth, $"[image {name}]");
                    }
                    if (tap != null)
                    {
                        var t = tap;
                        AddTarget("tap", name, _ => t());
                    }
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                    {
                        Line(depth, "(loading...)");
                    }
                    return;
                case ListView list:
                    WalkList(list, depth);
                    return;
                case TableView table:
                    foreach (var section in table.Root)
                    {
                        Line(depth, $"-- {section.Title} --");
                        foreach (var cell in section)
                        {
                            WalkCell(cell, depth + 1, null);
                        }
                    }
                    return;
            }
            if (element is Grid grid && grid.Children.Count > 0 && grid.Children.All(c => c is Button))
            {
                foreach (var row in grid.Children.GroupBy(Grid.GetRow))
                {
                    Line(depth, string.Join(" ", row.Select(c => $"[{((Button)c).Text}]")));
                    foreach (Button button in row)
                    {
                        AddTarget("tap", button.Text, _ => ((IButtonController)button).SendClicked());
                    }
                }
                return;
            }
            if (element is Layout<View> layout && layout.Children.OfType<Switch>().Any())
            {
                var switchLabel = layout.Children.OfType<Label>().FirstOrDefault()?.Text;
                foreach (var sw in layout.Children.OfType<Switch>())
                {
                    AddTarget("toggle", switchLabel, _ => sw.IsToggled = !sw.IsToggled);
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Walk(child, depth + (element is ContentView ? 0 : 1), tap);
            }
        }

        void WalkCell(Cell cell, int depth, Action tapRow)
        {
            switch (cell)
            {
                case SwitchCell sc:
                    Line(depth, $"{sc.Text} {(sc.On ? "(on)" : "(off)")}");
                    AddTarget("toggle", sc.Text, _ => sc.On = !sc.On);
                    return;
                case EntryCell ec:
                    Line(depth, $"<{ec.Label ?? ec.Placeholder}: {ec.Text}>");
                    AddTarget("type", ec.Label ?? ec.Placeholder, s => ec.Text = s);
                    return;
                case TextCell tc:
                    Line(depth, tc.Text);
                    Line(depth + 1, tc.Detail);
                    Action tapText = tapRow ?? (() => { tc.Command?.Execute(tc.CommandParameter); ((ICellController)tc).SendAppearing(); });
                    AddTarget("tap", tc.Text, _ => tapText());
                    return;
                case ViewCell vc when vc.View != null:
                    Walk(vc.View, depth, null);
                    if (tapRow != null)
                    {
                        foreach (var text in CellTexts(vc.View))
                        {
                            AddTarget("row", text, _ => tapRow());
                        }
                    }
                    return;
            }
        }

        static IEnumerable<string> CellTexts(Element element)
        {
            if (element is Label label)
            {
                yield return label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                foreach (var text in CellTexts(child))
                {
                    yield return text;
                }
            }
        }

        Cell MakeCell(ListView list, object item)
        {
            var template = list.ItemTemplate;
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, list);
            }
            var cell = template?.CreateContent() as Cell ?? new TextCell { Text = item?.ToString() };
            cell.BindingContext = item;
            return cell;
        }

        void WalkList(ListView list, int depth)
        {
            if (list.IsRefreshing)
            {
                Line(depth, "(refreshing...)");
            }
            if (list.Header is string header)
            {
                Line(depth, header);
            }
            else if (list.Header is View headerView)
            {
                Walk(headerView, depth, null);
            }
            if (list.ItemsSource == null)
            {
                return;
            }
            int shown = 0;
            if (list.IsGroupingEnabled)
            {
                int g = 0;
                foreach (var group in list.ItemsSource)
                {
                    var key = group.GetType().GetProperty("Key")?.GetValue(group) ?? group.GetType().GetProperty("Title")?.GetValue(group);
                    Line(depth, $"-- {key} --");
                    int i = 0;
                    foreach (var item in (IEnumerable)group)
                    {
                        // Only the first 60 rows become cells and targets. Android's list view
                        // lets the user scroll to every row.
                        if (shown++ < 60)
                        {
                            var cell = MakeCell(list, item);
                            int gi = g, ii = i;
                            WalkCell(cell, depth + 1, () => list.NotifyRowTapped(gi, ii, cell));
                        }
                        i++;
                    }
                    g++;
                }
            }
            else
            {
                int i = 0;
                foreach (var item in list.ItemsSource)
                {
                    if (shown++ < 60)
                    {
                        var cell = MakeCell(list, item);
                        int ii = i;
                        WalkCell(cell, depth + 1, () => list.NotifyRowTapped(ii, cell));
                    }
                    i++;
                }
            }
            if (shown > 60)
            {
                Line(depth, $"... {shown - 60} more");
            }
        }

        /// <summary>
        /// Carries out one typed command on the main thread. Returns an error text, or null.
        /// </summary>
        public string Execute(string command)
        {
            command = command.Trim();
            var space = command.IndexOf(' ');
            var verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : command.Substring(space + 1).Trim();
            string arg = rest, value = null;
            var eq = rest.IndexOf(" = ", StringComparison.Ordinal);
            if (eq >= 0)
            {
                arg = rest.Substring(0, eq).Trim();
                value = rest.Substring(eq + 3);
            }
            switch (verb)
            {
                case "show":
                case "":
                    return null;
                case "answer":
                    var dialog = _pending.LastOrDefault();
                    if (dialog == null)
                    {
                        return "No alert is open.";
                    }
                    if (!dialog.Buttons.Any(b => b.Equals(rest, StringComparison.OrdinalIgnoreCase)))
                    {
                        return $"The alert has no button \"{rest}\".";
                    }
                    _pending.Remove(dialog);
                    dialog.Answer(rest);
                    return null;
                case "back":
                    var shell = Shell.Current;
                    if (shell.Navigation.ModalStack.Count > 0)
                    {
                        // The Android back button first calls the page's OnBackButtonPressed,
                        // which can refuse it. This pops the modal or the Shell stack without
                        // asking, and on a root page it does nothing rather than leave the app.
                        shell.Navigation.PopModalAsync().FireAndForgetSafeAsync();
                    }
                    else if (shell.Navigation.NavigationStack.Count > 1)
                    {
                        shell.GoToAsync("..").FireAndForgetSafeAsync();
                    }
                    return null;
                case "refresh":
                    Render();
                    var list = FindLists(CurrentContent()).FirstOrDefault(l => l.IsPullToRefreshEnabled);
                    if (list == null)
                    {
                        return "Nothing to refresh here.";
                    }
                    list.BeginRefresh();
                    return null;
                case "resume":
                    Application.Current.SendResume();
                    return null;
                case "link":
                    Application.Current.SendOnAppLinkRequestReceived(new Uri(rest));
                    return null;
                case "push":
                    var words = arg.Split(' ', 2);
                    if (!uint.TryParse(words[0], out var sid))
                    {
                        return "Usage: push <id> <title> = <text>";
                    }
                    MessageBus.Current.SendMessage(new PushEvent { Sid = sid, Title = words.Length > 1 ? words[1] : "", Message = value ?? "" });
                    return null;
                case "open":
                    if (!long.TryParse(rest, out var msgId))
                    {
                        return "Usage: open <id>";
                    }
                    MessageBus.Current.SendMessage(new OpenNewsEvent { MsgId = msgId });
                    return null;
                case "tab":
                case "tap":
                case "type":
                case "pick":
                case "toggle":
                    Render();
                    var kinds = verb == "tap" ? new[] { "tap", "row" } : new[] { verb };
                    var candidates = _targets.Where(t => kinds.Contains(t.Kind)).ToList();
                    var target = candidates.FirstOrDefault(t => t.Label.Equals(arg, StringComparison.OrdinalIgnoreCase))
                        ?? candidates.FirstOrDefault(t => t.Label.StartsWith(arg, StringComparison.OrdinalIgnoreCase))
                        ?? candidates.FirstOrDefault(t => t.Label.IndexOf(arg, StringComparison.OrdinalIgnoreCase) >= 0);
                    if (target == null)
                    {
                        return $"Nothing to {verb} named \"{arg}\".";
                    }
                    target.Act(value);
                    return null;
                default:
                    return $"Unknown command \"{verb}\".";
            }
        }

        static Element CurrentContent()
        {
            var page = CurrentPage();
            if (page is TabbedPage tabbed)
            {
                page = tabbed.CurrentPage;
            }
            return (page as ContentPage)?.Content;
        }

        static IEnumerable<ListView> FindLists(Element element)
        {
            if (element == null)
            {
                yield break;
            }
            if (element is ListView list)
            {
                yield return list;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                foreach (var found in FindLists(child))
                {
                    yield return found;
                }
            }
        }
    }
}
