// Stand-in for Xamarin.Forms' Android platform and Forms activity: the activity loads the Forms
// application and drives its start, sleep and resume; the platform shows the application's pages
// and popups on the phone's screen. Like Android it gives every element on screen a renderer (the
// app's exported one, else a plain one; the element's "Renderer" property changes as it is attached
// and detached), lays the shown pages out at the display's size, tells pages as they appear and
// disappear, realises list items through their templates, and takes the back button.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Content;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application application;
        private bool started;
        private bool sleeping;

        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Platform.Current = new Platform(this, application);
            Platform.Current.Update();
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started && application != null)
            {
                started = true;
                application.SendStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (sleeping)
            {
                sleeping = false;
                application?.SendResume();
            }
        }

        protected override void OnPause()
        {
            application?.SendSleep();
            sleeping = application != null;
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            Platform.Current?.Clear();
            Platform.Current = null;
            base.OnDestroy();
        }

        /// <summary>The shown page takes the back button first; when none does, the activity finishes.</summary>
        public override void OnBackPressed()
        {
            if (Platform.Current?.SendBackButtonPressed() != true)
                base.OnBackPressed();
        }
    }

    public class Platform
    {
        public static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null,
            propertyChanged: (bindable, oldValue, newValue) => ((VisualElement)bindable).IsPlatformEnabled = newValue != null);

        private static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> ItemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        private readonly Context context;
        private readonly Application application;
        private readonly List<VisualElement> attached = new List<VisualElement>();
        private List<Page> shown = new List<Page>();
        private VisualElement focused;
        private bool updateQueued;
        private bool updating;

        internal Platform(Context context, Application application)
        {
            this.context = context;
            this.application = application;
            application.DescendantAdded += (sender, e) => QueueUpdate();
            application.DescendantRemoved += (sender, e) => QueueUpdate();
            application.ModalPushed += (sender, e) => QueueUpdate();
            application.ModalPopped += (sender, e) => QueueUpdate();
            application.PropertyChanged += (sender, e) => QueueUpdate();
        }

        /// <summary>The platform of the activity on screen.</summary>
        public static Platform Current { get; internal set; }

        public static IVisualElementRenderer GetRenderer(VisualElement element) => (IVisualElementRenderer)element.GetValue(RendererProperty);

        public static void SetRenderer(VisualElement element, IVisualElementRenderer renderer) => element.SetValue(RendererProperty, renderer);

        /// <summary>The app's exported renderer for the element (by its type or nearest base type), else a plain one.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var type = Registrar.Registered.GetHandlerTypeForObject(element) ?? typeof(DefaultRenderer);
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, context);
            renderer.SetElement(element);
            return renderer;
        }

        /// <summary>The pages on screen, bottom first: the root page or the top modal page, then the popups.</summary>
        public IReadOnlyList<Page> ScreenPages
        {
            get
            {
                var modals = application.MainPage?.Navigation.ModalStack;
                var page = modals?.Count > 0 ? modals[modals.Count - 1] : application.MainPage;
                return new[] { page }.Where(p => p != null).Concat(PopupNavigation.Instance.PopupStack).ToList();
            }
        }

        /// <summary>The pages actually shown inside a page: the page, then the current page of a navigation or tabbed page, or a master-detail page's detail (and its master over it when presented).</summary>
        public static IEnumerable<Page> ShownPages(Page page)
        {
            yield return page;
            var inner = page switch
            {
                MasterDetailPage masterDetail => new[] { masterDetail.Detail }.Concat(masterDetail.IsPresented ? new[] { masterDetail.Master } : new Page[0]),
                IPageContainer<Page> container => new[] { container.CurrentPage },
                _ => new Page[0],
            };
            foreach (var child in inner.Where(p => p != null).SelectMany(ShownPages))
                yield return child;
        }

        /// <summary>
        /// The children Android shows for an element: its logical children (a page's title view
        /// first), a list view's cells and a collection view's items made from its item template (or
        /// its empty view).
        /// </summary>
        public static IEnumerable<Element> Children(Element element)
        {
            switch (element)
            {
                case ListView listView:
                    var items = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
                    if (!listView.IsGroupingEnabled)
                        return items.Cast<Element>();
                    return Enumerable.Range(0, items.Count).SelectMany(i =>
                        new Element[] { items.GetGroup(i).HeaderContent }.Concat(items.GetGroup(i))).Where(c => c != null);
                case ViewCell viewCell:
                    return new Element[] { viewCell.View }.Where(v => v != null);
                case ItemsView itemsView:
                    return RealiseItems(itemsView);
                case Page page when NavigationPage.GetTitleView(page) is View titleView:
                    // The navigation bar above the page shows its title view.
                    return new Element[] { titleView }.Concat(((IElementController)page).LogicalChildren);
                default:
                    return ((IElementController)element).LogicalChildren;
            }
        }

        private static IEnumerable<Element> RealiseItems(ItemsView itemsView)
        {
            var views = ItemViews.GetOrCreateValue(itemsView);
            var items = itemsView.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            foreach (var stale in views.Keys.Except(items).ToList())
            {
                itemsView.RemoveLogicalChild(views[stale]);
                views.Remove(stale);
            }

            if (items.Count == 0)
            {
                var empty = itemsView.EmptyView as View ?? itemsView.EmptyViewTemplate?.CreateContent() as View
                    ?? (itemsView.EmptyView is string text ? new Label { Text = text } : null);
                return new Element[] { empty }.Where(v => v != null);
            }

            foreach (var item in items.Where(i => i != null && !views.ContainsKey(i)))
            {
                var template = itemsView.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, itemsView) : itemsView.ItemTemplate;
                var view = template?.CreateContent() as View ?? new Label { Text = item.ToString() };
                view.BindingContext = item;
                itemsView.AddLogicalChild(view);
                views[item] = view;
            }
            return items.Where(i => i != null).Select(i => views[i]).Distinct();
        }

        private static IEnumerable<VisualElement> Tree(Element element) =>
            new[] { element as VisualElement }.Where(e => e != null).Concat(Children(element).SelectMany(Tree));

        private void QueueUpdate()
        {
            if (updateQueued || updating)
                return;
            updateQueued = true;
            Device.BeginInvokeOnMainThread(Update);
        }

        /// <summary>
        /// Brings the screen up to date: renderers for elements that came, none for those that went,
        /// appearing and disappearing pages, and the layout of the shown pages at the display's size.
        /// </summary>
        public void Update()
        {
            updateQueued = false;
            updating = true;
            try
            {
                UpdateScreen();
            }
            finally
            {
                updating = false;
            }
        }

        private void UpdateScreen()
        {
            var roots = ScreenPages;
            var modals = application.MainPage?.Navigation.ModalStack ?? new Page[0];
            var elements = new[] { application.MainPage }.Concat(modals).Concat(roots).Where(p => p != null).Distinct().SelectMany(Tree).Distinct().ToList();

            foreach (var element in attached.Except(elements).ToList())
            {
                if (element == focused)
                    SetFocus(element, false);
                var renderer = GetRenderer(element);
                (renderer as IWindowAttached)?.Attach(false);
                SetRenderer(element, null);
                renderer?.Dispose();
                attached.Remove(element);
            }
            foreach (var element in elements.Except(attached).ToList())
            {
                var renderer = CreateRendererWithContext(element, context);
                SetRenderer(element, renderer);
                attached.Add(element);
                (renderer as IWindowAttached)?.Attach(true);
            }

            var display = Device.Info.ScaledScreenSize;
            foreach (var page in roots)
                page.Layout(new Rectangle(0, 0, display.Width, display.Height));
            // A master-detail page leaves its pages' layout to its renderer: the detail fills it, the drawer too.
            foreach (var masterDetail in roots.SelectMany(ShownPages).OfType<MasterDetailPage>().ToList())
                foreach (var page in new[] { masterDetail.Detail, masterDetail.Master }.Where(p => p != null))
                    page.Layout(masterDetail.Bounds);
            // A navigation page shows its page's title view in its bar (Android's 56 dp action bar).
            foreach (var page in roots.SelectMany(ShownPages).ToList())
                (NavigationPage.GetTitleView(page) as View)?.Layout(new Rectangle(0, 0, display.Width, 56));

            var nowShown = roots.SelectMany(ShownPages).Distinct().ToList();
            var hidden = shown.Except(nowShown).Reverse().ToList();
            var appearing = nowShown.Except(shown).ToList();
            shown = nowShown;
            foreach (var page in hidden)
                page.SendDisappearing();
            foreach (var page in appearing)
                page.SendAppearing();
        }

        /// <summary>The element with the focus; a picker with the focus shows its dialog of items.</summary>
        public VisualElement Focused => focused;

        /// <summary>One element on screen has the focus: focusing one unfocuses the one before.</summary>
        internal void SetFocus(VisualElement element, bool focus)
        {
            if (focus == (focused == element))
                return;
            var previous = focused;
            focused = focus ? element : null;
            if (previous != null)
                ((IVisualElementController)previous).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            if (focus)
                ((IVisualElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        /// <summary>The activity ends: every page disappears and every renderer goes.</summary>
        internal void Clear()
        {
            foreach (var page in Enumerable.Reverse(shown))
                page.SendDisappearing();
            shown.Clear();
            foreach (var element in attached)
            {
                GetRenderer(element)?.Dispose();
                SetRenderer(element, null);
            }
            attached.Clear();
        }

        /// <summary>
        /// An open drawer (a master-detail page's master) closes on the back button; else the top modal
        /// page (else the root page) takes it, and a modal page that does not is closed.
        /// </summary>
        internal bool SendBackButtonPressed()
        {
            var drawer = shown.OfType<MasterDetailPage>().LastOrDefault(m => m.IsPresented);
            if (drawer != null)
            {
                drawer.IsPresented = false;
                return true;
            }

            var modals = application.MainPage?.Navigation.ModalStack;
            if (modals?.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed())
                    application.MainPage.Navigation.PopModalAsync();
                return true;
            }
            return application.MainPage?.SendBackButtonPressed() == true;
        }
    }
}
