// Stand-in for MvvmCross's binding contexts: what a view binds to (its DataContext).
using System;

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext : IDisposable
    {
        object DataContext { get; set; }
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    /// <summary>Handing one to an MvvmCross view makes its data context the view's binding context.</summary>
    public class MvxBindingContext : IMvxBindingContext
    {
        public MvxBindingContext(object dataContext)
        {
            DataContext = dataContext;
        }

        public object DataContext { get; set; }

        public void Dispose() => DataContext = null;
    }

    public class MvxTaskBasedBindingContext : MvxBindingContext
    {
        public MvxTaskBasedBindingContext() : base(null)
        {
        }
    }

    /// <summary>Fluent bindings: 012 declares a method creating a set but never calls it, and binds in XAML.</summary>
    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource> where TOwningTarget : class, IMvxBindingContextOwner
    {
        public MvxFluentBindingDescriptionSet(TOwningTarget bindingContextOwner)
        {
            BindingContextOwner = bindingContextOwner;
        }

        public TOwningTarget BindingContextOwner { get; }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TOwningTarget, TSource> CreateBindingSet<TOwningTarget, TSource>(this TOwningTarget self)
            where TOwningTarget : class, IMvxBindingContextOwner =>
            new MvxFluentBindingDescriptionSet<TOwningTarget, TSource>(self);
    }
}
