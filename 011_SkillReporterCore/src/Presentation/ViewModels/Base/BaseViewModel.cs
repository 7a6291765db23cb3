/*
 * Base view models for the app's MvvmCross screens. The non-generic class resolves shared services
 * from the IoC container in its constructor and builds the back and sign-out commands. It
 * subscribes to the sign-out message in Initialize and releases that subscription in ViewDestroy,
 * while suspend and resume handlers are attached on each ViewAppeared and detached on
 * ViewDisappeared. Signing out clears the stored user settings, starts a server sign-out without
 * awaiting it, broadcasts a message that by default makes each subscribed view model close itself,
 * then closes this view and opens the welcome screen. The generic variants add a typed Prepare and
 * a close completion source that is cancelled on destroy while still pending.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Presentation.Localization;
using SkillReporter.Core.Presentation.Navigation;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.Navigation.Results;
using SkillReporter.Core.Services.ApplicationServices;
using SkillReporter.Core.Services.Network;
using SkillReporter.Core.Services.Settings;

namespace SkillReporter.Core.Presentation.ViewModels.Base
{
    public abstract class BaseViewModel : MvxViewModel
    {
        #region Variables

        private bool isBusy;

        /// <summary>
        /// Stored so ViewDestroy can unsubscribe; it is null before Initialize and after destroy.
        /// </summary>
        private MvxSubscriptionToken singOutMessageToken;

        private string title;

        /// <summary>
        /// Read by Subscribe on each ViewAppeared, so a delegate assigned after the view has
        /// appeared is only handed to the suspending service on the next appearance.
        /// </summary>
        public System.Action OnSuspend;

        public System.Action OnResume;

        #endregion

        #region Properties

        public abstract string AnalyticsTitle { get; }

        public virtual string Title
        {
            get => title;
            set
            {
                // Ordinal comparison means assigning identical text raises no PropertyChanged.
                if (string.Equals(title, value, StringComparison.Ordinal))
                    return;

                title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public string AppName => AppInfo.Name;

        public virtual bool IsBusy
        {
            get => isBusy;
            set
            {
                if (isBusy == value)
                    return;

                SetProperty(ref isBusy, value);
            }
        }

        public bool IsDebug => false;
        /// <summary>
        /// Looks up a localized string by resource key, so a view can bind to an entry by its key;
        /// a key missing from the resources yields null.
        /// </summary>
        public string this[string index] => Resources.ResourceManager.GetString(index);
        public string AedTrainerLabel => "AED Trainer";

        protected INavigationService NavigationService { get; }

        protected ISuspendingService SuspendingService { get; }

        protected ISettingService SettingService { get; }

        protected IMvxMessenger Messenger { get; }

        protected IApiService ApiService { get; }

        public MvxAsyncCommand GoBack { get; }

        public MvxAsyncCommand SingOutCommand { get; }

        /// <summary>
        /// Determines whether the user can go back or not.
        /// </summary>
        public virtual bool CanBackCommand => true;

        #endregion

        #region Constructor

        public BaseViewModel()
        {
            NavigationService = Mvx.IoCProvider.Resolve<INavigationService>();
            SuspendingService = Mvx.IoCProvider.Resolve<ISuspendingService>();
            Messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            ApiService = Mvx.IoCProvider.Resolve<IApiService>();
            SettingService = Mvx.IoCProvider.Resolve<ISettingService>();
            // The predicate reads CanBackCommand each time the command is queried, so a subclass
            // overriding it to false disables the back command.
            GoBack = new MvxAsyncCommand(OnGoBackAsync, () => CanBackCommand);
            // With no predicate the sign-out command can always execute.
            SingOutCommand = new MvxAsyncCommand(OnSingOutAsync, null);
        }

        #endregion

        #region Methods

        public override Task Initialize()
        {
            // Subscribed once per view model lifetime rather than per appearance, so a view that
            // is hidden but not destroyed still closes on sign-out.
            singOutMessageToken = Messenger.Subscribe<SingOutMessage>(OnSingOutMessage);

            return base.Initialize();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Handlers are attached after the base call and detached again in ViewDisappeared, so
            // only a visible view model receives suspend and resume callbacks.
            Subscribe();
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();

            Unsubscribe();
        }

        /// <summary>
        /// Наследовать, если нужно изменить стандартное поведении команды назад.
        /// </summary>
        protected virtual Task OnGoBackAsync()
        {
            return NavigationService.CloseViewAsync(this);
        }

        protected virtual void Subscribe()
        {
            SuspendingService.SubscribeSuspendingEventHandler(OnSuspend);
            SuspendingService.SubscribeResumingEventHandler(OnResume);
        }

        protected virtual void Unsubscribe()
        {
            SuspendingService.UnsubscribeSuspendingEventHandler();
            SuspendingService.UnsubscribeResumingEventHandler();
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);

            // The null check makes a second ViewDestroy call harmless, because the token is
            // cleared after disposal.
            if (singOutMessageToken != null)
            {
                Messenger.Unsubscribe<SingOutMessage>(singOutMessageToken);
                singOutMessageToken.Dispose();
                singOutMessageToken = null;
            }
        }

        protected virtual void OnSingOutMessage(SingOutMessage obj)
        {
            // The close is not awaited, so the message handler returns before the view has closed.
            NavigationService.CloseViewAsync(this).Forget();
        }

        /// <summary>
        /// Settings are cleared first, so anything that reacts to the published message already
        /// sees a logged-out user; the server call runs in the background and its outcome does not
        /// hold up navigation.
        /// </summary>
        private async Task OnSingOutAsync()
        {
            SettingService.IsFreeUser = null;
            SettingService.IsUserLogIn = false;
            SettingService.SetUserSetting(null, null);

            ApiService.SignOutAsync().Forget();
            Messenger.Publish(new SingOutMessage(this));

            // The view closes through GoBack, which runs OnGoBackAsync, before the welcome screen
            // is shown.
            await GoBack.ExecuteAsync();
            await NavigationService.NavigateWelcomeAsync();
        }

        #endregion
    }

    /// <summary>
    /// Each subclass must implement Prepare to receive the navigation parameter of type TParameter.
    /// </summary>
    public abstract class BaseViewModel<TParameter> : BaseViewModel, IMvxViewModel<TParameter>
        where TParameter : IParameter
    {
        #region Constructor

        public BaseViewModel()
        { }

        #endregion

        #region Methods

        public abstract void Prepare(TParameter parameter);

        #endregion
    }

    /// <summary>
    /// Adds a result to the typed parameter; Prepare is a no-op by default, and
    /// CloseCompletionSource is the source through which MvvmCross navigation hands the result back
    /// to whoever awaits this view model.
    /// </summary>
    public abstract class BaseViewModel<TParameter, TResult> : BaseViewModel, IMvxViewModel<TParameter, TResult>, IMvxViewModelResult<TResult>
        where TParameter : IParameter
        where TResult : IResult
    {
        #region Variables

        private TaskCompletionSource<object> closeCompletionSource;

        #endregion

        #region Properties

        public virtual bool IsAutoCanceledEnabled => true;
        public TaskCompletionSource<object> CloseCompletionSource
        {
            get => closeCompletionSource;
            set
            {
                if (Equals(closeCompletionSource, value))
                    return;

                closeCompletionSource = value;
                RaisePropertyChanged(nameof(CloseCompletionSource));
            }
        }

        #endregion

        #region Constructor

        public BaseViewModel()
        { }

        #endregion

        #region Methods

        public virtual void Prepare(TParameter parameter)
        { }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Cancelling before the base destroy means a caller still awaiting a result sees a
            // cancelled task instead of waiting indefinitely; subclasses turn this off by
            // overriding IsAutoCanceledEnabled to false.
            if (CloseCompletionSource?.Task != null
                && !CloseCompletionSource.Task.IsCompleted
                && !CloseCompletionSource.Task.IsFaulted
                && IsAutoCanceledEnabled)
                CloseCompletionSource?.TrySetCanceled();

            base.ViewDestroy(viewFinishing);
        }

        #endregion
    }

    /// <summary>
    /// Result-only variant with the same cancellation on destroy, switched off by overriding
    /// IsCanceledWhenDestroy.
    /// </summary>
    public abstract class BaseViewModelResult<TResult> : BaseViewModel, IMvxViewModelResult<TResult>
        where TResult : IResult
    {
        #region Variables

        private TaskCompletionSource<object> closeCompletionSource;

        #endregion

        #region Properties

        public virtual bool IsCanceledWhenDestroy => true;

        public TaskCompletionSource<object> CloseCompletionSource
        {
            get => closeCompletionSource;
            set
            {
                if (Equals(closeCompletionSource, value))
                    return;

                closeCompletionSource = value;
                RaisePropertyChanged(nameof(CloseCompletionSource));
            }
        }

        #endregion

        #region Constructor

        public BaseViewModelResult()
        { }

        #endregion

        #region Methods

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // A source that has already completed or faulted is left as it is, and TrySetCanceled
            // does not throw if the source completes at the same moment.
            if (CloseCompletionSource?.Task != null
                && !CloseCompletionSource.Task.IsCompleted
                && !CloseCompletionSource.Task.IsFaulted
                && IsCanceledWhenDestroy)
                CloseCompletionSource?.TrySetCanceled();

            base.ViewDestroy(viewFinishing);
        }

        #endregion
    }
}
