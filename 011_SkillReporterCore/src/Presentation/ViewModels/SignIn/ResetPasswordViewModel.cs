/*
 * Drives a password-reset screen: the user enters an email, format validation enables sending, and
 * the send command asks the API service for a recovery link, then sets flags the view binds to for
 * success or failure. Prepare supplies the back-button text from the navigation parameter. Email
 * changes re-raise CanResetPassword and SuccessfullyTest, which are computed from Email on each
 * read. The support command tracks an analytics click and opens a support page in the browser.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Zalrevel.Events.Models.Enums;
using MvvmCross.Commands;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Presentation.ViewModels.Base;
using SkillReporter.Core.Services.Analytics;
using SkillReporter.Core.Services.Network;

namespace SkillReporter.Core.Presentation.ViewModels.SignIn
{
  public class ResetPasswordViewModel : BaseViewModel<ResetPasswordParameter>
  {
    private readonly IApiService apiService;
    private string title = Localization.Resources.ResetPasswordView_Reset_Password;
    private string email;
    private bool isInvalidEmail;
    private bool isResetEmailSuccessfuly;
    private string backText;

    public override string Title
    {
      get => this.title;
      set
      {
        // Ignores case, so a change only in letter case raises no notification.
        if (string.Equals(this.title, value, StringComparison.OrdinalIgnoreCase)) return;

        this.title = value;
        this.RaisePropertyChanged(() => this.Title);
      }
    }

    public override string AnalyticsTitle => "Reset Password View";

    /// <summary>
    /// Not cached, so the Email setter must raise its change.
    /// </summary>
    public bool CanResetPassword => this.Email.ValidateEmail();

    public string Email
    {
      get => this.email;
      set
      {
        // Retyping the same address in different casing keeps the old value and skips all three
        // notifications.
        if(string.Equals(this.email, value, StringComparison.OrdinalIgnoreCase)) return;

        this.SetProperty(ref this.email, value);
        this.RaisePropertyChanged(() => this.CanResetPassword);
        this.RaisePropertyChanged(() => this.SuccessfullyTest);
      }
    }

    public bool IsInvalidEmail
    {
      get => this.isInvalidEmail;
      set
      {
        if (this.isInvalidEmail == value) return;
        this.SetProperty(ref this.isInvalidEmail, value);
      }
    }

    public bool IsResetEmailSuccessfully
    {
      get => this.isResetEmailSuccessfuly;
      set
      {
        if (this.isResetEmailSuccessfuly == value) return;
        this.SetProperty(ref this.isResetEmailSuccessfuly, value);
      }
    }

    public string SuccessfullyTest => string.Format(Localization.Resources.ResetPasswordView_Sent_To_Email_Mask, Email);
    public string BackText
    {
      get => this.backText;
      private set
      {
        if (string.Equals(this.backText, value, StringComparison.OrdinalIgnoreCase)) return;

        this.backText = value;
        this.RaisePropertyChanged(() => BackText);
      }
    }

    public MvxAsyncCommand SendRecoveryLinkCommand { get; }

    public MvxAsyncCommand ContactSupportCommand { get; }

    public ResetPasswordViewModel(IApiService apiService)
    {
      this.apiService = apiService;

      SendRecoveryLinkCommand = new MvxAsyncCommand(OnSendRecoveryLinkAsync);
      ContactSupportCommand =  new MvxAsyncCommand(OnContactSupportAsync);
    }

    /// <summary>
    /// Runs with the navigation parameter before the view shows; the parameter must not be null.
    /// </summary>
    public override void Prepare(ResetPasswordParameter parameter)
    {
      BackText = parameter.BackText;
    }

    private Task OnContactSupportAsync()
    {
      AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, "Contact Support Button");
      return Xamarin.Essentials.Browser.OpenAsync("https://support.example/customer-service/contact-us/");
    }

    private async Task OnSendRecoveryLinkAsync()
    {
      AnalyticProvider.TrackEvent(AnalyticsTitle, InteractionType.Click, "Send Recovery Link Button");

      try
      {
        IsBusy = true;
        // Cleared first so a failure message from an earlier attempt disappears on retry.
        IsInvalidEmail = false;

        await this.apiService.SendRecoveryLinkAsync(Email);

        // Refreshes the message with the address just sent before the success flag reveals it.
        await RaisePropertyChanged(() => this.SuccessfullyTest);

        IsResetEmailSuccessfully = true;
      }
      catch (Exception)
      {
        // Any exception from the call is shown as an invalid email, and the success flag keeps its
        // previous value.
        IsInvalidEmail = true;
      }
      finally
      {
        // Runs on success and failure alike, so the busy state is always cleared.
        IsBusy = false;
      }
    }
  }
}
