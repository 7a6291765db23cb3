// Stand-in for Rg.Plugins.Popup: popup pages (ContentPages shown over the current page), their
// animation settings, and the popup stack the host shows on top of the page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://rotorgames.com", "Rg.Plugins.Popup.Pages")]
[assembly: XmlnsDefinition("http://rotorgames.com", "Rg.Plugins.Popup.Animations")]

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static Android.Content.Context Context { get; private set; }

        public static void Init(Android.Content.Context context)
        {
            Context = context;
        }

        /// <summary>The back button goes to the top popup first; true when a popup took it.</summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var top = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (top == null)
            {
                backPressedHandler?.Invoke();
                return false;
            }
            if (!top.SendBackButtonPressed())
                PopupNavigation.Instance.RemovePageAsync(top);
            return true;
        }
    }
}

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom,
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public interface IPopupAnimation
    {
    }

    /// <summary>How a popup scales in and out; the host shows popups without animating them.</summary>
    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public Easing EasingIn { get; set; } = Easing.SinOut;
        public Easing EasingOut { get; set; } = Easing.SinIn;
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        public Animations.IPopupAnimation Animation { get; set; }

        /// <summary>The user taps outside the popup.</summary>
        public Task SendBackgroundClick() =>
            CloseWhenBackgroundIsClicked ? PopupNavigation.Instance.RemovePageAsync(this) : Task.CompletedTask;
    }
}

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        class PopupStackNavigation : IPopupNavigation
        {
            readonly List<PopupPage> _stack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack => _stack.ToList();

            public Task PushAsync(PopupPage page, bool animate = true)
            {
                if (_stack.Contains(page)) throw new InvalidOperationException("The page has been pushed already.");
                _stack.Add(page);
                page.Parent = Application.Current?.MainPage;
                page.SendAppearing();
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true) =>
                _stack.Count == 0 ? throw new IndexOutOfRangeException("No popup page to pop.") : RemovePageAsync(_stack[_stack.Count - 1], animate);

            public async Task PopAllAsync(bool animate = true)
            {
                while (_stack.Count > 0) await PopAsync(animate);
            }

            public Task RemovePageAsync(PopupPage page, bool animate = true)
            {
                if (!_stack.Remove(page)) throw new InvalidOperationException("The page has not been pushed yet or has been removed already.");
                page.SendDisappearing();
                page.Parent = null;
                return Task.CompletedTask;
            }
        }
    }
}
