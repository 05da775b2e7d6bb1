// Stand-in for the phone platform's part in running the app: it starts App on the main thread, makes
// every page platform-enabled, raises Appearing and Disappearing as pages are shown and hidden, moves
// the focus between controls, shows alerts (printed, and answered by AlertAnswer), and puts the app to
// sleep. Each page it shows and each alert is printed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Galdelin.RemoteConsumption.App.Core;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Galdelin.Host
{
    public class Phone
    {
        private static readonly UiThread Ui = new UiThread();
        private static Phone _current;
        private static bool _initialized;
        private VisualElement _focused;

        private Phone()
        {
        }

        public App App { get; private set; }

        /// <summary>Every alert shown, as "title: message".</summary>
        public List<string> Alerts { get; } = new List<string>();

        /// <summary>The button an alert with two buttons is answered with: true for the accept button.</summary>
        public bool AlertAnswer { get; set; } = true;

        public List<Exception> Errors => Ui.Errors;

        /// <summary>The page on top: the last modal page, else the main page, down to the shown tab and the top of its stack.</summary>
        public Page CurrentPage => Ui.Invoke(() => Visible(Top));

        public VisualElement Focused => _focused;

        /// <summary>The last modal page, else the main page.</summary>
        private Page Top => App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;

        /// <summary>
        /// Starts the app with its properties in the given file, as a phone's launcher does.
        /// </summary>
        public static Phone Start(string propertiesFile)
        {
            var phone = _current = new Phone();
            Ui.Errors.Clear();
            PropertiesStore.PropertiesFile = propertiesFile;
            Ui.Invoke(() =>
            {
                if (!_initialized)
                {
                    _initialized = true;
                    Device.PlatformServices = new Platform(Ui);
                    Device.Info = new HostDeviceInfo();
                    DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                    DependencyService.Register<IDeserializer, PropertiesStore>();
                    MessagingCenter.Subscribe<Page, AlertArguments>(Ui, Page.AlertSignalName, (page, args) => _current.ShowAlert(args));
                }

                phone.App = new App();
                phone.App.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(Application.MainPage))
                        phone.Show(phone.App.MainPage);
                };
                phone.App.ModalPushing += (s, e) => phone.Top.SendDisappearing();
                phone.App.ModalPushed += (s, e) => phone.Show(e.Modal);
                phone.App.ModalPopped += (s, e) =>
                {
                    e.Modal.SendDisappearing();
                    phone.Show(phone.Top);
                };
                phone.Show(phone.App.MainPage);
                phone.App.SendStart();
            });
            return phone;
        }

        /// <summary>Runs the action on the main thread and waits for it.</summary>
        public void Run(Action action) => Ui.Invoke(action);

        public T Run<T>(Func<T> func) => Ui.Invoke(func);

        /// <summary>Waits until the condition, checked on the main thread, holds; false after the timeout.</summary>
        public bool WaitUntil(Func<bool> condition, int timeoutMilliseconds = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMilliseconds);
            while (!Run(condition))
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>Puts the app to sleep, which saves its properties.</summary>
        public void Sleep() => Ui.Invoke(() => App.SendSleepAsync().Wait());

        private void ShowAlert(AlertArguments args)
        {
            var text = $"{args.Title}: {args.Message}";
            Console.WriteLine($"alert: {text}");
            lock (Alerts)
                Alerts.Add(text);
            args.SetResult(args.Cancel == null || AlertAnswer);
        }

        private void Show(Page page)
        {
            if (page == null)
                return;
            Enable(page);
            page.SendAppearing();
        }

        private void Enable(Element element)
        {
            if (element is VisualElement visual)
            {
                if (visual.IsPlatformEnabled)
                    return;
                visual.IsPlatformEnabled = true;
                visual.FocusChangeRequested += OnFocusChangeRequested;
            }
            if (element is Page root)
                root.DescendantAdded += (s, e) => Enable(e.Element);

            switch (element)
            {
                case Page page when !(page is IPageContainer<Page>):
                    page.Appearing += (s, e) => Console.WriteLine($"page: {page.GetType().Name}");
                    break;
                case NavigationPage navigation:
                    navigation.Pushed += (s, e) => Swap(navigation, navigation.Navigation.NavigationStack.Reverse().Skip(1).FirstOrDefault(), e.Page);
                    navigation.Popped += (s, e) => Swap(navigation, e.Page, navigation.CurrentPage);
                    navigation.PoppedToRoot += (s, e) => Swap(navigation, ((PoppedToRootEventArgs)e).PoppedPages.LastOrDefault(), navigation.CurrentPage);
                    break;
                case TabbedPage tabs:
                    Page shownTab = tabs.CurrentPage;
                    tabs.CurrentPageChanged += (s, e) =>
                    {
                        Swap(tabs, shownTab, tabs.CurrentPage);
                        shownTab = tabs.CurrentPage;
                    };
                    break;
            }

            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Enable(child);
        }

        /// <summary>Within a shown container, hides the page that was on top and shows the new one.</summary>
        private static void Swap(Page container, Page hidden, Page shown)
        {
            if (!IsShown(container))
                return;
            hidden?.SendDisappearing();
            shown?.SendAppearing();
        }

        private static bool IsShown(Page page)
        {
            var app = _current.App;
            for (Element e = page; ; e = e.Parent)
            {
                if (e.Parent is IPageContainer<Page> container && container.CurrentPage != e)
                    return false;
                if (!(e.Parent is Page))
                    return e == app.MainPage || app.MainPage.Navigation.ModalStack.Contains(e);
            }
        }

        private void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs args)
        {
            var element = (VisualElement)sender;
            if (args.Focus && _focused != element)
            {
                var old = _focused;
                _focused = element;
                old?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                element.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            }
            else if (!args.Focus && _focused == element)
            {
                _focused = null;
                element.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            }
            args.Result = true;
        }

        private static Page Visible(Page page)
        {
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
                page = container.CurrentPage;
            return page;
        }
    }
}
