/*
 * Implements an abstract SkiaSharp view that turns pan and pinch gestures into calls on a shared
 * synchronisation context and wraps the subclass's painting with clearing, timing and an optional
 * debug label. The constructor builds both gesture recognizers, but each one is attached to
 * GestureRecognizers only when its enable property becomes true. Assigning
 * CanvasSynchronisationContext removes the view from the old context and registers it with the new
 * one, so the default context set in the constructor already holds this view. Subclasses draw in
 * OnPaint, and Refresh can be called from any thread to schedule a repaint on the main thread.
 */
using System;
using System.Diagnostics;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Zalrevel.Helpers;
using Zalrevel.Helpers.Logging;
using Zalrevel.Life.Charts.Abstractions;
using BindableObject = Xamarin.Forms.BindableObject;

namespace Zalrevel.Life.Charts
{
    public abstract class Canvas : SKCanvasView , ICanvas, ILoggableObject
    {
        /// <summary>
        /// Picked at random once per instance with alpha 0.2, so each canvas in debug mode clears
        /// to its own translucent tint and neighbouring views can be told apart.
        /// </summary>
        public Xamarin.Forms.Color DebugColor { get; } = new Xamarin.Forms.Color(MathHelper.Random.NextDouble(), MathHelper.Random.NextDouble(), MathHelper.Random.NextDouble(), 0.2);

        /// <summary>
        /// Holds the id of the pan currently followed; -1 means no pan is in progress.
        /// </summary>
        private int PanGestureId { get; set; } = -1;

        protected Canvas()
        {
            // Assigning the property runs OnSynchronisationContextChanged (null to new), which
            // registers this view with the new context.
            CanvasSynchronisationContext = new FixedCanvasSynchronisationContext();
            
            PinchGestureRecognizer = new PinchGestureRecognizer();
            PinchGestureRecognizer.PinchUpdated += PinchGestureRecognizerOnPinchUpdated;

            PanGestureRecognizer = new PanGestureRecognizer();
            PanGestureRecognizer.PanUpdated += PanGestureRecognizerOnPanUpdated;
        }

        protected T GetValue<T>(BindableProperty property) => (T)GetValue(property);

        #region IsDebug
        public static readonly BindableProperty IsDebugProperty = BindableProperty.Create(nameof(IsDebug), typeof(bool), typeof(Canvas), false);
        public bool IsDebug
        {
            get => GetValue<bool>(IsDebugProperty);
            set => SetValue(IsDebugProperty, value);
        }
        #endregion

        #region PanGesture
        public static readonly BindableProperty IsPanGestureEnabledProperty = BindableProperty.Create(nameof(IsPanGestureEnabled), typeof(bool), typeof(Canvas), false, propertyChanged: IsPanGestureEnabledChanged);

        /// <summary>
        /// BindableProperty calls this only when the value actually changes, so setting true twice
        /// does not add the recognizer twice; with the default false no pan recognizer is attached.
        /// </summary>
        private static void IsPanGestureEnabledChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is Canvas canvas && newvalue is bool isEnabled)
            {
                if (isEnabled)
                    canvas.GestureRecognizers.Add(canvas.PanGestureRecognizer);
                else
                    canvas.GestureRecognizers.Remove(canvas.PanGestureRecognizer);
            }
        }

        public bool IsPanGestureEnabled
        {
            get => GetValue<bool>(IsPanGestureEnabledProperty);
            set => SetValue(IsPanGestureEnabledProperty, value);
        }

        public PanGestureRecognizer PanGestureRecognizer { get; }

        private void PanGestureRecognizerOnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (!(sender is Canvas canvasView))
                return;

            // A Started event is always accepted and adopts its gesture id; later events whose id
            // differs from the tracked one are dropped, so a second concurrent pan cannot disturb
            // the first.
            if ((e.StatusType != GestureStatus.Started) && (PanGestureId != e.GestureId))
                return;

            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    CanvasSynchronisationContext.PanStarted();
                    PanGestureId = e.GestureId;
                    break;

                case GestureStatus.Running:
                    // TotalX is turned into a fraction of the view width, e.g. a 150 px drag on a
                    // 300 px wide view sends 0.5; a zero width is skipped to avoid dividing by
                    // zero before layout.
                    if (canvasView.Width != 0.0d)
                    {
                        CanvasSynchronisationContext.PanRunning(e.TotalX / canvasView.Width);
                    }
                    break;

                case GestureStatus.Completed:
                    CanvasSynchronisationContext.PanCompleted();
                    // Resetting to -1 makes any late Running events of the finished pan fail the
                    // id check above.
                    PanGestureId = -1;
                    break;

                case GestureStatus.Canceled:
                    CanvasSynchronisationContext.PanCanceled();
                    PanGestureId = -1;
                    break;

                default:
                    // Any status other than the four handled ones throws here, unlike the pinch
                    // handler, which ignores them.
                    throw new ArgumentOutOfRangeException();
            }
        }
        #endregion

        #region PinchGesture
        public static readonly BindableProperty IsPinchGestureEnabledProperty = BindableProperty.Create(nameof(IsPinchGestureEnabled), typeof(bool), typeof(Canvas), false, propertyChanged: IsPinchGestureEnabledChanged);

        private static void IsPinchGestureEnabledChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is Canvas canvas && newvalue is bool isEnabled)
            {
                if (isEnabled)
                    canvas.GestureRecognizers.Add(canvas.PinchGestureRecognizer);
                else
                    canvas.GestureRecognizers.Remove(canvas.PinchGestureRecognizer);
            }
        }

        public bool IsPinchGestureEnabled
        {
            get => GetValue<bool>(IsPinchGestureEnabledProperty);
            set => SetValue(IsPinchGestureEnabledProperty, value);
        }

        private PinchGestureRecognizer PinchGestureRecognizer { get; }
        private void PinchGestureRecognizerOnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (!(sender is Canvas canvasView))
                return;

            switch (e.Status)
            {
                case GestureStatus.Started:
                    CanvasSynchronisationContext.PinchStarted();
                    break;

                case GestureStatus.Running:
                    double pinchScaleFactor;

                    // Natural mirrors the platform scale around 1: spreading the fingers to 1.2
                    // sends 0.8, pinching to 0.9 sends 1.1; Inverted forwards the scale unchanged.
                    switch (PinchDirection)
                    {
                        case PinchDirection.Natural:
                            pinchScaleFactor = 1d - (e.Scale - 1d);
                            break;
                        
                        case PinchDirection.Inverted:
                            pinchScaleFactor = e.Scale;
                            break;
                        
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    CanvasSynchronisationContext.PinchRunning(pinchScaleFactor);
                    break;

                case GestureStatus.Canceled:
                    CanvasSynchronisationContext.PinchCanceled();
                    break;

                case GestureStatus.Completed:
                    CanvasSynchronisationContext.PinchCompleted();
                    break;
            }
        }

        /// <summary>
        /// Read once when the static PinchDirectionProperty is created, so later changes to this
        /// default do not alter the property's default value.
        /// </summary>
        public static PinchDirection DefaultPinchDirection { get; set; } = PinchDirection.Natural;
        public static readonly BindableProperty PinchDirectionProperty = BindableProperty.Create(nameof(PinchDirection), typeof(PinchDirection), typeof(FixedCanvasSynchronisationContext), DefaultPinchDirection);
        public PinchDirection PinchDirection
        {
            get => GetValue< PinchDirection>(PinchDirectionProperty);
            // The CLR setter is private, so outside code can only change the direction through
            // SetValue or a binding on PinchDirectionProperty.
            private set => SetValue(PinchDirectionProperty, value);
        }
        #endregion

        #region Synchronisation
        public static readonly BindableProperty CanvasSynchronisationContextProperty = BindableProperty.Create(nameof(CanvasSynchronisationContext), typeof(ICanvasSynchronisationContext), typeof(Canvas), null, BindingMode.OneWay, null, OnSynchronisationContextChanged);
        public ICanvasSynchronisationContext CanvasSynchronisationContext
        {
            get => GetValue<ICanvasSynchronisationContext>(CanvasSynchronisationContextProperty);
            set => SetValue(CanvasSynchronisationContextProperty, value);
        }
        
        /// <summary>
        /// Keeps each view registered with exactly the context it currently holds; setting null
        /// only unregisters it from the old context.
        /// </summary>
        private static void OnSynchronisationContextChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is Canvas canvasView)
            {
                if (oldvalue is ICanvasSynchronisationContext oldSynchronisationContext)
                    oldSynchronisationContext.RemoveSynchronizedView(canvasView);

                if (newvalue is ICanvasSynchronisationContext newSynchronisationContext)
                    newSynchronisationContext.AddSynchronizedView(canvasView);
            }
        }
        #endregion
        
        /// <summary>
        /// Sealed so every subclass paints through this sequence: clear, OnPaint, debug label,
        /// flush.
        /// </summary>
        protected sealed override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            var sw = Stopwatch.StartNew();
            
            // SKColor.Empty clears to fully transparent when not debugging.
            e.Surface.Canvas.Clear(IsDebug ? DebugColor.ToSKColor() : SKColor.Empty);

            OnPaint(e);

            // Drawn after OnPaint so it sits on top; the elapsed time is taken before the call, so
            // the label's own drawing is not counted.
            PaintDebugLabel(sw.Elapsed, e);

            sw.Stop();
            e.Surface.Canvas.Flush();
        }
        
        protected abstract void OnPaint(SKPaintSurfaceEventArgs e);

        /// <summary>
        /// Draws the box at (8,8) with the measured text size plus 16 px of padding in the
        /// background colour, then reuses the same paint in white for the centred text.
        /// </summary>
        private void PaintDebugLabel(String text , Color backgroundColor , SKPaintSurfaceEventArgs e)
        {
            if(!IsDebug)
                return;
            
            using (var paint = new SKPaint { Color = backgroundColor.ToSKColor(), TextSize = 20, TextAlign = SKTextAlign.Center, IsAntialias = true })
            {
                var bounds = new SKRect();
                paint.MeasureText(text, ref bounds);

                e.Surface.Canvas.DrawRect(8, 8,16+bounds.Width,16+bounds.Height, paint);
                paint.Color = SKColors.White;
                e.Surface.Canvas.DrawText(text, 16 + bounds.MidX, 16 + bounds.Height, paint);
            }
        }
        /// <summary>
        /// For a live context the label shows paint time against the refresh interval, e.g. "20/16"
        /// in red when 20 ms exceeds a 16 ms refresh; "00" pads to two digits, so 5.3 ms shows as
        /// "05". Any other context type draws no label.
        /// </summary>
        private void PaintDebugLabel(TimeSpan swElapsed , SKPaintSurfaceEventArgs e)
        {
            switch (CanvasSynchronisationContext)
            {
                case LiveCanvasSynchronisationContext liveCanvasSynchronisationContext:
                    PaintDebugLabel($"{swElapsed.TotalMilliseconds:00}/{liveCanvasSynchronisationContext.RefreshRate.TotalMilliseconds:00}", swElapsed.TotalMilliseconds > liveCanvasSynchronisationContext.RefreshRate.TotalMilliseconds ? Color.Red : Color.Black, e);
                    break;
                
                case FixedCanvasSynchronisationContext fixedCanvasSynchronisationContext:
                    PaintDebugLabel($"{swElapsed.TotalMilliseconds:00}", Color.Black, e);
                    break;
                
                default:
                    return;
            }
        }
        
        public void Refresh()
        {
            // Posting to the main thread lets background code request a repaint; the returned task
            // is not awaited, so Refresh returns before the surface is invalidated.
            Device.InvokeOnMainThreadAsync(InvalidateSurface);
        }
    }
}
