// Stand-in for Xamarin.Forms' Android renderers: the export attribute, the renderer bases an app
// derives from (ViewRenderer, EntryRenderer, SliderRenderer) and the conversions they use. A renderer
// is the native view of one element: it takes the element (OnElementChanged), follows its property
// changes and, for an entry, hands what the user types back to the element.
using System;
using System.ComponentModel;
using Android.Content;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using AColor = Android.Graphics.Color;
using AView = Android.Views.View;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IDisposable
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    /// <summary>A renderer the platform puts in the window (the element is on screen) or takes out.</summary>
    internal interface IWindowAttached
    {
        void Attach(bool attached);
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer, IWindowAttached
        where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        /// <summary>The element's background colour property, which the renderer follows.</summary>
        protected static readonly BindableProperty BackgroundColorProperty = VisualElement.BackgroundColorProperty;

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChanged;
                oldElement.FocusChangeRequested -= OnFocusChangeRequested;
            }
            Element = element;
            if (element != null)
            {
                element.PropertyChanged += OnElementPropertyChanged;
                element.FocusChangeRequested += OnFocusChangeRequested;
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
        }

        /// <summary>The element asks for the focus (Focus, Unfocus): the view takes it from the one that has it, or gives it up.</summary>
        private void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            Platform.Current?.SetFocus(Element, e.Focus);
            e.Result = true;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        void IWindowAttached.Attach(bool attached)
        {
            if (attached)
                OnAttachedToWindow();
            else
                OnDetachedFromWindow();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>The element is left as it is; the renderer only stops following it.</summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= OnElementPropertyChanged;
                Element.FocusChangeRequested -= OnFocusChangeRequested;
            }
        }
    }

    /// <summary>The renderer of an element the app exports none for.</summary>
    internal sealed class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        public DefaultRenderer(Context context) : base(context)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View
        where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected virtual TNativeView CreateNativeControl() => default(TNativeView);

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
        }
    }

    public class FormsEditText : EditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    /// <summary>An edit text showing the entry's text and placeholder; what the user types becomes the entry's text.</summary>
    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;

            if (Control == null)
            {
                var control = CreateNativeControl();
                control.TextChanged += (sender, args) =>
                    ((IElementController)Element)?.SetValueFromRenderer(Entry.TextProperty, args.Text);
                SetNativeControl(control);
            }
            Control.Text = Element.Text;
            Control.Hint = Element.Placeholder;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Entry.TextProperty.PropertyName)
                Control.Text = Element.Text;
            else if (e.PropertyName == Entry.PlaceholderProperty.PropertyName)
                Control.Hint = Element.Placeholder;
            base.OnElementPropertyChanged(sender, e);
        }
    }

    public class SliderRenderer : ViewRenderer<Slider, SeekBar>
    {
        public SliderRenderer(Context context) : base(context)
        {
        }

        protected override SeekBar CreateNativeControl() => new SeekBar(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Slider> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
                SetNativeControl(CreateNativeControl());
        }
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self)
        {
            int Byte(double component) => (int)Math.Round(Math.Clamp(component, 0, 1) * 255);
            return new AColor(Byte(self.A) << 24 | Byte(self.R) << 16 | Byte(self.G) << 8 | Byte(self.B));
        }
    }

    public static class FontExtensions
    {
        public static global::Android.Graphics.Typeface ToTypeface(this Font self) =>
            global::Android.Graphics.Typeface.Create(self.FontFamily, (global::Android.Graphics.TypefaceStyle)(int)self.FontAttributes);
    }

    public static class ContextExtensions
    {
        /// <summary>Device-independent units to pixels at the phone's density.</summary>
        public static float ToPixels(this double dp, Context context) =>
            (float)(dp * Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density);
    }
}
