// The phone's stand-in for its display and touch screen (what Xamarin.Forms' renderers draw and the user
// touches): the page on top, its popups and dialogs as text, in layout order, with a number on each element
// that takes a tap; taps, long presses, typing, the back button, sleep and resume. Tests use it in-process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using JalviFen.Devices;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.CommunityToolkit.UI.Views;
using ToolkitPopup = Xamarin.CommunityToolkit.UI.Views.Popup;

namespace JalviFen.Phone
{
    public sealed class Screen
    {
        readonly List<Prompt> prompts = new List<Prompt>();
        readonly ConditionalWeakTable<Element, Dictionary<object, Element>> itemViews = new ConditionalWeakTable<Element, Dictionary<object, Element>>();
        readonly ConditionalWeakTable<ItemsView, object> centred = new ConditionalWeakTable<ItemsView, object>();
        List<Item> items = new List<Item>();
        UiThread ui;
        Application app;
        Page onTop;
        bool asleep;

        /// <summary>What the app threw and nothing caught (on a phone, a crash).</summary>
        public List<Exception> Errors { get; } = new List<Exception>();

        /// <summary>Each line the phone shows outside the app, and each crash, as it happens.</summary>
        public event Action<string> Print;

        /// <summary>Called when the app asks to quit.</summary>
        public event Action Quit;

        /// <summary>
        /// Turns the phone on and starts the app as a phone's head does: platform, toolkit, services, the devices
        /// nearby (from devicesFile, else JALVIFEN_DEVICES), then the App, then start. It does not wait for the
        /// app to settle.
        /// </summary>
        public void Start(string dataFolder = null, string devicesFile = null)
        {
            if (dataFolder != null)
            {
                PhoneBridge.DataFolder = dataFolder;
            }
            PhoneBridge.Ask = Ask;
            PhoneBridge.Show = Show;
            ui = new UiThread();
            ui.AfterWork = ShowPages;
            ui.Crashed = e =>
            {
                lock (Errors)
                {
                    Errors.Add(e);
                }
                Print?.Invoke("[crash] " + e);
            };
            var services = new PlatformServices(ui);
            services.Quit = () => Quit?.Invoke();
            Device.PlatformServices = services;
            Device.SetIdiom(TargetIdiom.Phone);
            XCT.Init();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.RegisterSingleton<IAudioDetector>(new Microphone());
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => Alert(alert));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, sheet) => ActionSheet(sheet));
            Room.Load(devicesFile);
            ui.Invoke(() => app = new App(new PhoneInitializer()));
            ui.Invoke(() => app.SendStart());
        }

        /// <summary>Closes the app as the phone does (it sleeps first), then turns the phone off.</summary>
        public void Stop()
        {
            if (ui == null)
            {
                return;
            }
            Sleep();
            // What the app had open goes with it.
            ui.Invoke(() =>
            {
                PopupNavigation.Instance.PopAllAsync();
                foreach (var popup in ToolkitPopups())
                {
                    popup.Dismiss(null);
                }
            });
            lock (prompts)
            {
                prompts.Clear();
            }
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            ui.Stop();
            ui = null;
        }

        /// <summary>Waits until the main thread has had nothing to do for a moment (at most maxMilliseconds).</summary>
        public void Settle(int quietMilliseconds = 200, int maxMilliseconds = 3000)
        {
            var deadline = Environment.TickCount64 + maxMilliseconds;
            while (!ui.IsIdle(quietMilliseconds) && Environment.TickCount64 < deadline)
            {
                Thread.Sleep(20);
            }
        }

        /// <summary>What the screen shows now; the numbers it shows are the ones Tap, Hold and Type take.</summary>
        public string Render() => Render(true);

        // keep: the numbers shown become the ones Tap, Hold and Type take.
        internal string Render(bool keep)
        {
            return ui.Invoke(() =>
            {
                List<Line> lines;
                for (int attempt = 1; ; attempt++)
                {
                    try
                    {
                        lines = Draw();
                        break;
                    }
                    catch (InvalidOperationException) when (attempt < 3)
                    {
                        // A collection changed under the drawing (from a Bluetooth thread): draw again.
                    }
                }
                var text = new StringBuilder();
                var numbered = new List<Item>();
                foreach (var line in lines)
                {
                    if (line.Item != null && line.Live)
                    {
                        numbered.Add(line.Item);
                        line.Item.Text = line.Text;
                        text.Append('[').Append(numbered.Count).Append("] ");
                    }
                    text.AppendLine(line.Text);
                }
                if (keep)
                {
                    items = numbered;
                }
                return text.ToString();
            }, true);
        }

        /// <summary>Waits until the screen shows the text; gives the screen, or throws with it at the deadline.</summary>
        public string WaitFor(string text, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            while (true)
            {
                var screen = Render();
                if (screen.Contains(text))
                {
                    return screen;
                }
                if (DateTime.UtcNow > deadline)
                {
                    throw new TimeoutException($"\"{text}\" not shown within {timeout.TotalSeconds} s. The screen:\n{screen}");
                }
                Thread.Sleep(50);
            }
        }

        public void Tap(int number) => Touch(Find(number), false);

        public void Tap(string text) => Touch(Find(text), false);

        public void Hold(int number) => Touch(Find(number), true);

        public void Hold(string text) => Touch(Find(text), true);

        /// <summary>Answers the dialog on top with the choice that has this text.</summary>
        public void Answer(string choice)
        {
            Render();
            Touch(items.FirstOrDefault(i => i.Prompt != null && i.Text == choice) ?? throw new InvalidOperationException($"No dialog offers \"{choice}\"."), false);
        }

        /// <summary>
        /// Types into an entry, editor or time picker (a time as HH:mm): focus, the text, focus leaves. On a wheel,
        /// scrolls the row that shows the text to its centre.
        /// </summary>
        public void Type(int number, string text)
        {
            var item = Find(number);
            if (item.Element is ItemsView wheel && IsWheel(wheel))
            {
                Act(() => Scroll(wheel, text));
                return;
            }
            if (!(item.Element is InputView || item.Element is TimePicker))
            {
                throw new InvalidOperationException($"[{number}] takes no typing.");
            }
            Act(() =>
            {
                var view = (VisualElement)item.Element;
                var controller = (IElementController)view;
                controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                if (view is TimePicker picker)
                {
                    // The time is set at once from the text, where Android's picker takes it from
                    // a clock dialog. "22:30" gives 22:30:00, and text that TimeSpan.Parse cannot
                    // read throws instead of being set.
                    controller.SetValueFromRenderer(TimePicker.TimeProperty, TimeSpan.Parse(text));
                }
                else
                {
                    // The whole text goes in as one change, so TextChanged fires once rather than
                    // once per keystroke. Completed is never raised, where the keyboard's return
                    // key would raise it.
                    controller.SetValueFromRenderer(InputView.TextProperty, text);
                }
                controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            });
        }

        /// <summary>
        /// The phone's back button: closes the dialog or popup on top, else the page on top handles it; on the
        /// first page the app goes to the background.
        /// </summary>
        public void Back()
        {
            Act(() =>
            {
                if (asleep)
                {
                    return;
                }
                var prompt = TopPrompt();
                if (prompt != null)
                {
                    Answered(prompt, prompt.BackChoice);
                    return;
                }
                var toolkitPopup = ToolkitPopups().LastOrDefault();
                if (toolkitPopup != null)
                {
                    toolkitPopup.LightDismiss();
                    return;
                }
                var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
                if (popup != null)
                {
                    if (!popup.SendBackButtonPressed())
                    {
                        PopupNavigation.Instance.PopAsync();
                    }
                    return;
                }
                if (!TopPage().SendBackButtonPressed())
                {
                    GoToSleep();
                }
            });
        }

        /// <summary>The app goes to the background (OnSleep).</summary>
        public void Sleep() => Act(GoToSleep);

        /// <summary>The app comes back to the foreground (OnResume).</summary>
        public void Resume()
        {
            Act(() =>
            {
                if (asleep)
                {
                    asleep = false;
                    app.SendResume();
                }
            });
        }

        /// <summary>Runs on the main thread, then waits for the app to settle.</summary>
        public void Act(Action action)
        {
            ui.Invoke(action);
            Settle();
        }

        void GoToSleep()
        {
            if (!asleep && app != null)
            {
                asleep = true;
                app.SendSleep();
            }
        }

        Item Find(int number)
        {
            if (number < 1 || number > items.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(number), $"The screen shows no [{number}].");
            }
            return items[number - 1];
        }

        Item Find(string text)
        {
            var screen = Render();
            return items.FirstOrDefault(i => i.Text == text)
                ?? items.FirstOrDefault(i => i.Text.Contains(text))
                ?? throw new InvalidOperationException($"Nothing to touch shows \"{text}\". The screen:\n{screen}");
        }

        void Touch(Item item, bool hold)
        {
            if (item.Prompt != null)
            {
                Act(() => Answered(item.Prompt, item.Choice));
                return;
            }
            if (item.Element is VisualElement visual && !visual.IsEnabled)
            {
                throw new InvalidOperationException($"\"{item.Text}\" is disabled.");
            }
            var action = hold ? item.Hold : item.Tap;
            if (action == null)
            {
                throw new InvalidOperationException($"\"{item.Text}\" takes no {(hold ? "long press" : "tap")}.");
            }
            Act(action);
        }

        #region Drawing

        sealed class Item
        {
            public Element Element;
            public Action Tap;
            public Action Hold;
            public object Parameter;
            public Prompt Prompt;
            public int Choice;
            public string Text;
        }

        sealed class Line
        {
            public string Text;
            public Item Item;
            public bool Live;
            public bool Blank;

            public Line(string text, Item item = null, bool live = true)
            {
                Text = text;
                Item = item;
                Live = live;
            }
        }

        List<Line> Draw()
        {
            var lines = new List<Line>();
            if (app?.MainPage == null)
            {
                lines.Add(new Line("== (starting) =="));
                return lines;
            }
            if (asleep)
            {
                lines.Add(new Line("== (home screen: the app is in the background) =="));
                return lines;
            }
            var page = TopPage();
            var popups = PopupNavigation.Instance.PopupStack.Cast<Element>().Concat(ToolkitPopups()).ToList();
            var prompt = TopPrompt();
            lines.Add(new Line($"== {page.GetType().Name} =="));
            Visit(page, prompt == null && popups.Count == 0, lines);
            for (int i = 0; i < popups.Count; i++)
            {
                lines.Add(new Line($"-- popup {popups[i].GetType().Name} --"));
                Visit(popups[i], prompt == null && i == popups.Count - 1, lines);
            }
            if (prompt != null)
            {
                lines.Add(new Line("-- dialog --"));
                lines.AddRange(prompt.Text.Split('\n').Where(l => l.Length > 0).Select(l => new Line(l)));
                for (int i = 0; i < prompt.Choices.Length; i++)
                {
                    lines.Add(new Line(prompt.Choices[i], new Item { Prompt = prompt, Choice = i }));
                }
            }
            return lines;
        }

        Page TopPage()
        {
            // Only one layer of a flyout page is drawn: the flyout while IsPresented, otherwise
            // the detail. A phone slides the flyout over part of the detail instead.
            Page page = app.NavigationProxy.ModalStack.LastOrDefault() ?? app.MainPage;
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
            {
                page = container.CurrentPage;
            }
            while (page is FlyoutPage flyout)
            {
                page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
            }
            return page;
        }

        // Each element in layout order; live: the layer the user can touch, numbered.
        void Visit(Element element, bool live, List<Line> lines)
        {
            if (element is VisualElement visual && (!visual.IsVisible || visual.HeightRequest == 0))
            {
                return;
            }
            if (element is ItemsView wheel && IsWheel(wheel))
            {
                var shown = centred.TryGetValue(wheel, out var row) ? RowText(wheel, row) : "(not scrolled)";
                // A wheel is drawn as its centred row alone, and shows "(not scrolled)" until Type
                // centres a row through Scroll. A real list shows every row that is in view.
                lines.Add(new Line($"wheel: {shown}", new Item { Element = wheel }, live));
                return;
            }
            var item = Touchable(element);
            var text = Describe(element);
            var lit = Highlighted(element);
            if (text != null)
            {
                if (item != null && element is VisualElement v && !v.IsEnabled)
                {
                    text += " (disabled)";
                }
                if (lit && text.Length > 0)
                {
                    text += " (on)";
                }
                if (text.Length > 0 || item != null)
                {
                    lines.Add(text.Length > 0 ? new Line(text, item, live) : Blank(item, live));
                }
                return;
            }
            var inner = new List<Line>();
            if (element is Grid grid)
            {
                VisitGrid(grid, live, inner);
            }
            foreach (var child in Children(element))
            {
                Visit(child, live, inner);
            }
            if (lit && inner.Count == 1)
            {
                inner[0].Text += " (on)";
            }
            if (item != null)
            {
                if (inner.Any(l => l.Item != null))
                {
                    lines.Add(new Line("(area)", item, live));
                }
                else
                {
                    lines.Add(inner.Count > 0 ? new Line(Join(inner), item, live) : Blank(item, live));
                    return;
                }
            }
            lines.AddRange(inner);
        }

        // A grid's cells row by row; a blank touch area laid over cells (a transparent box, say) takes their text.
        void VisitGrid(Grid grid, bool live, List<Line> lines)
        {
            var children = grid.Children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn).ToList();
            var drawn = children.Select(child =>
            {
                var childLines = new List<Line>();
                Visit(child, live, childLines);
                return childLines;
            }).ToList();
            for (int i = 0; i < children.Count; i++)
            {
                if (children[i] is ItemsView wheel && IsWheel(wheel))
                {
                    // The wheel shows its centre; the scroll views under it only mirror its offset.
                    Enumerable.Range(0, i).Where(j => children[j] is ScrollView && Covers(wheel, children[j])).ToList().ForEach(j => drawn[j].Clear());
                }
                if (drawn[i].Count != 1 || !drawn[i][0].Blank)
                {
                    continue;
                }
                // A switch under the area takes no touch of its own: the area's does.
                var covered = Enumerable.Range(0, children.Count)
                    .Where(j => j != i && Covers(children[i], children[j]) && drawn[j].Count > 0 && drawn[j].All(l => l.Item == null || (j < i && l.Item.Element is Switch)))
                    .ToList();
                if (covered.Count > 0)
                {
                    drawn[i][0].Text = Join(covered.SelectMany(j => drawn[j]));
                    drawn[i][0].Blank = false;
                    covered.ForEach(j => drawn[j].Clear());
                    drawn[covered[0]] = drawn[i];
                    drawn[i] = new List<Line>();
                }
            }
            lines.AddRange(drawn.SelectMany(l => l));
        }

        // One line for an area's texts; a run of the same text (a level's bars, say) is counted.
        static string Join(IEnumerable<Line> lines)
        {
            var parts = new List<(string Text, int Count)>();
            foreach (var line in lines)
            {
                if (parts.Count > 0 && parts[parts.Count - 1].Text == line.Text)
                {
                    parts[parts.Count - 1] = (line.Text, parts[parts.Count - 1].Count + 1);
                }
                else
                {
                    parts.Add((line.Text, 1));
                }
            }
            return string.Join(" · ", parts.Select(p => p.Count > 1 ? $"{p.Text} x{p.Count}" : p.Text));
        }

        // A touch area with nothing to show: what its touch sends, if anything.
        static Line Blank(Item item, bool live)
        {
            var shown = item.Parameter is string || item.Parameter is Enum || item.Parameter?.GetType().IsPrimitive == true;
            return new Line(shown ? $"(tap: {item.Parameter})" : "(tap)", item, live) { Blank = true };
        }

        // The cell starts in the area (or, aligned to its end, ends in it) and ends within its rows.
        static bool Covers(View area, View cell)
        {
            int row = Grid.GetRow(cell), column = Grid.GetColumn(cell), last = column + Grid.GetColumnSpan(cell) - 1;
            bool InArea(int c) => c >= Grid.GetColumn(area) && c < Grid.GetColumn(area) + Grid.GetColumnSpan(area);
            return row >= Grid.GetRow(area) && row + Grid.GetRowSpan(cell) <= Grid.GetRow(area) + Grid.GetRowSpan(area)
                && (InArea(column) || (cell.HorizontalOptions.Alignment == LayoutAlignment.End && InArea(last)));
        }

        // A background a trigger sets (a chosen day, say) shows the view, if it shows one text, as on.
        static bool Highlighted(Element element)
        {
            return element is VisualElement view && view.Triggers.OfType<DataTrigger>().SelectMany(t => t.Setters)
                .Any(s => s.Property == VisualElement.BackgroundColorProperty && Equals(s.Value, view.BackgroundColor));
        }

        // A list that snaps row by row is a picker wheel: it shows the row at its centre.
        static bool IsWheel(ItemsView view)
        {
            return view is StructuredItemsView list && list.ItemsLayout is LinearItemsLayout layout && layout.SnapPointsType == SnapPointsType.Mandatory;
        }

        string RowText(ItemsView wheel, object row)
        {
            return ItemView(wheel, wheel.ItemTemplate, row) is Label label ? Readable(label.Text) : row.ToString();
        }

        // As the renderer does when the user scrolls: the row that shows the text stops at the centre.
        void Scroll(ItemsView wheel, string text)
        {
            var rows = wheel.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var index = rows.FindIndex(r => RowText(wheel, r) == text);
            if (index < 0)
            {
                throw new InvalidOperationException($"The wheel has no row \"{text}\".");
            }
            // Rows are measured only by HeightRequest, and an unset one (-1) counts as 0; a
            // renderer uses laid-out heights instead. With rows of HeightRequest 40, centring row
            // 3 gives an offset of 120.
            var offset = rows.Take(index).Sum(r => Math.Max(0, (ItemView(wheel, wheel.ItemTemplate, r) as VisualElement)?.HeightRequest ?? 0));
            centred.AddOrUpdate(wheel, rows[index]);
            // The event carries the whole offset as the delta, and the same index as the first,
            // last and centre row. A renderer's delta is the change since its last event, and its
            // visible range spans all the rows on screen.
            wheel.SendScrolled(new ItemsViewScrolledEventArgs { VerticalOffset = offset, VerticalDelta = offset, CenterItemIndex = index, FirstVisibleItemIndex = index, LastVisibleItemIndex = index });
        }

        // The element's own text, "" for a leaf that shows none; null for a container.
        static string Describe(Element element)
        {
            switch (element)
            {
                case Label label:
                    return label.TextColor.A == 0 ? "" : Readable(label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text);
                case Button button:
                    return !string.IsNullOrEmpty(button.Text) ? Readable(button.Text) : Picture(button.ImageSource);
                case ImageButton imageButton:
                    return Picture(imageButton.Source);
                case Image image:
                    return Picture(image.Source);
                case Entry entry:
                    return Field("entry", entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text, entry.Placeholder, entry);
                case Editor editor:
                    return Field("editor", editor.Text, editor.Placeholder, editor);
                case Switch toggle:
                    return toggle.IsToggled ? "switch: on" : "switch: off";
                case TimePicker picker:
                    return Field("time", DateTime.Today.Add(picker.Time).ToString(string.IsNullOrEmpty(picker.Format) ? "t" : picker.Format), null, picker);
                case ActivityIndicator indicator:
                    return indicator.IsRunning ? "(busy)" : "";
                case BoxView bar when bar.Color != Color.Default && bar.WidthRequest > 0 && bar.HeightRequest > 0:
                    // A small coloured shape (a signal bar, say): lit, or faded.
                    return bar.Opacity < 0.5 ? "▯" : "▮";
                case BoxView _:
                case ProgressBar _:
                    return "";
                default:
                    return null;
            }
        }

        static string Field(string kind, string text, string placeholder, VisualElement view)
        {
            var shown = string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(placeholder) ? $"({placeholder})" : $"\"{text}\"";
            return $"{kind}: {shown}{(view.IsFocused ? " (focused)" : "")}";
        }

        static string Picture(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return $"<{file.File}>";
                case UriImageSource uri:
                    return $"<{uri.Uri}>";
                case null:
                    return "";
                default:
                    return "<image>";
            }
        }

        // Icon-font glyphs (private use characters) are shown by their code.
        static string Readable(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return "";
            }
            var result = new StringBuilder();
            foreach (var c in text.Trim())
            {
                if (c >= '\uE000' && c <= '\uF8FF')
                {
                    result.Append($"{{{(int)c:x4}}}");
                }
                else
                {
                    result.Append(c == '\n' || c == '\r' ? ' ' : c);
                }
            }
            return result.ToString();
        }

        // What touching the element does, as the platform's renderers and the toolkit's effects do it.
        Item Touchable(Element element)
        {
            Action tap = null, hold = null;
            object parameter = null;
            switch (element)
            {
                case Button button:
                    // A tap raises only Clicked and the command. It does not raise the Pressed and
                    // Released that a touch on Android's button raises around Clicked.
                    tap = button.SendClicked;
                    parameter = button.CommandParameter;
                    break;
                case ImageButton imageButton:
                    tap = imageButton.SendClicked;
                    parameter = imageButton.CommandParameter;
                    break;
                case SwipeItemView swipeItem:
                    tap = swipeItem.OnInvoked;
                    parameter = swipeItem.CommandParameter;
                    break;
                case Switch toggle:
                    tap = () => ((IElementController)toggle).SetValueFromRenderer(Switch.IsToggledProperty, !toggle.IsToggled);
                    break;
                case InputView _:
                case TimePicker _:
                    tap = () => ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                    break;
            }
            if (element is View view)
            {
                var tapped = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap == null && tapped != null)
                {
                    // Only the first tap recognizer fires, whatever its NumberOfTapsRequired, and
                    // only on an element that has no tap of its own. Forms fires each recognizer
                    // whose tap count is met.
                    tap = () => tapped.SendTapped(view);
                    parameter = tapped.CommandParameter;
                }
                if (TouchEffect.GetCommand(view) != null)
                {
                    tap = () => Execute(TouchEffect.GetCommand(view), TouchEffect.GetCommandParameter(view));
                    parameter = TouchEffect.GetCommandParameter(view);
                }
                if (TouchEffect.GetLongPressCommand(view) != null)
                {
                    hold = () => Execute(TouchEffect.GetLongPressCommand(view), TouchEffect.GetLongPressCommandParameter(view));
                }
                else if (TouchEffect.GetCommand(view) != null || element is Button || element is ImageButton)
                {
                    hold = tap;
                }
            }
            return tap == null && hold == null ? null : new Item { Element = element, Tap = tap, Hold = hold, Parameter = parameter };
        }

        static void Execute(ICommand command, object parameter)
        {
            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        IEnumerable<Element> Children(Element element)
        {
            switch (element)
            {
                case CarouselView carousel:
                    var current = carousel.CurrentItem ?? carousel.ItemsSource?.Cast<object>().FirstOrDefault();
                    // A carousel gets a view for the current item only, or for the first item
                    // while CurrentItem is null, and no view for an empty source. The real
                    // carousel makes views for the other items as they are swiped in.
                    return current == null ? Enumerable.Empty<Element>() : new[] { ItemView(carousel, carousel.ItemTemplate, current) };
                case ItemsView itemsView:
                    return ItemViews(itemsView, itemsView.ItemsSource, itemsView.ItemTemplate, itemsView.EmptyView);
                case ListView list:
                    return ItemViews(list, list.ItemsSource, list.ItemTemplate, null);
                case Grid _:
                    return Enumerable.Empty<Element>();
                case SwipeView swipe:
                    // The swipe items show beside the content, each taking a tap.
                    return new Element[] { swipe.Content }.Concat(swipe.RightItems.Cast<Element>());
                case Page _ when element is IPageContainer<Page> container:
                    return new[] { container.CurrentPage };
                default:
                    return ((IElementController)element).LogicalChildren;
            }
        }

        // No renderer makes a collection's item views here, so the phone makes them: the item template with the item.
        IEnumerable<Element> ItemViews(Element owner, IEnumerable source, DataTemplate template, object emptyView)
        {
            var views = source?.Cast<object>().Select(item => ItemView(owner, template, item)).ToList() ?? new List<Element>();
            if (views.Count == 0 && emptyView != null)
            {
                views.Add(emptyView as View ?? new Label { Text = emptyView.ToString() });
            }
            return views;
        }

        Element ItemView(Element owner, DataTemplate template, object item)
        {
            // Item views are made once per owner and item, then reused on every draw, so state set
            // on them lasts between renders. Items that are equal by Equals share one view, where
            // a renderer makes a view for each position.
            var made = itemViews.GetOrCreateValue(owner);
            if (!made.TryGetValue(item, out var view))
            {
                if (template is DataTemplateSelector selector)
                {
                    template = selector.SelectTemplate(item, owner);
                }
                var content = template?.CreateContent();
                view = (content as ViewCell)?.View ?? content as View ?? new Label { Text = item.ToString() };
                if (content is Cell cell)
                {
                    cell.BindingContext = item;
                    cell.Parent = owner;
                }
                else
                {
                    view.BindingContext = item;
                    view.Parent = owner;
                }
                made[item] = view;
            }
            return view;
        }

        // The toolkit's popups the app has open, oldest first.
        static IEnumerable<ToolkitPopup> ToolkitPopups()
        {
            return PopupHost.Shown;
        }

        // Each page shown gets a platform, so its alerts reach the screen; as the page on top changes, the old one
        // disappears and the new one appears.
        void ShowPages()
        {
            if (app?.MainPage == null)
            {
                return;
            }
            foreach (var page in new[] { app.MainPage }.Concat(app.NavigationProxy.ModalStack).Concat(PopupNavigation.Instance.PopupStack))
            {
                for (var shown = page; shown != null && !shown.IsPlatformEnabled; shown = (shown as IPageContainer<Page>)?.CurrentPage)
                {
                    shown.IsPlatformEnabled = true;
                }
            }
            var top = TopPage();
            if (top != onTop)
            {
                onTop?.SendDisappearing();
                onTop = top;
                // Appearing and Disappearing go only to the innermost page on top, not to the
                // navigation or tabbed page holding it. Forms also sends them to the containing
                // page.
                top.SendAppearing();
            }
        }

        #endregion

        #region Dialogs

        sealed class Prompt
        {
            public string Text;
            public string[] Choices;
            public int BackChoice;
            public Action<int> Answer;
        }

        Prompt TopPrompt()
        {
            lock (prompts)
            {
                return prompts.LastOrDefault();
            }
        }

        void Open(Prompt prompt)
        {
            lock (prompts)
            {
                prompts.Add(prompt);
            }
        }

        void Answered(Prompt prompt, int choice)
        {
            lock (prompts)
            {
                prompts.Remove(prompt);
            }
            prompt.Answer(choice);
        }

        void Alert(AlertArguments alert)
        {
            var choices = new[] { alert.Accept, alert.Cancel }.Where(c => c != null).ToArray();
            Open(new Prompt
            {
                Text = alert.Title + "\n" + alert.Message,
                Choices = choices,
                BackChoice = choices.Length - 1,
                Answer = i => alert.SetResult(alert.Accept != null && i == 0)
            });
        }

        void ActionSheet(ActionSheetArguments sheet)
        {
            var choices = new[] { sheet.Destruction }.Concat(sheet.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { sheet.Cancel }).Where(c => c != null).ToArray();
            Open(new Prompt
            {
                Text = sheet.Title ?? "",
                Choices = choices,
                BackChoice = Array.IndexOf(choices, sheet.Cancel),
                Answer = i => sheet.SetResult(i < 0 ? null : choices[i])
            });
        }

        // The phone asks the user (a permission, say); back takes the last choice.
        Task<int> Ask(string text, string[] choices)
        {
            var answer = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
            Open(new Prompt { Text = text, Choices = choices, BackChoice = choices.Length - 1, Answer = answer.SetResult });
            return answer.Task;
        }

        void Show(string line) => Print?.Invoke(line);

        #endregion
    }
}
