using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Forms.Platforms.Android.Core;
using MvvmCross.Forms.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Rg.Plugins.Popup.Services;
using SkillReporter.Core.Models.Devices.Aed;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Race;
using SkillReporter.Core.Presentation.Navigation.Parameters;
using SkillReporter.Core.Services.ApplicationServices;
using SkillReporter.Core.Services.ApplicationServices.PhoneAction;
using SkillReporter.Core.Services.EnvironmentConfiguration;
using SkillReporter.Core.Services.Files;
using SkillReporter.Forms.Presenters;
using Xamarin.Forms;
using Xunit;
using Dialogs = SkillReporter.Core.Presentation.Dialogs;
using ViewModels = SkillReporter.Core.Presentation.ViewModels;

namespace SkillReporter.Tests.Forms
{
    /// <summary>Every page the navigation opens is created with its view model and bound to it.</summary>
    [Collection("Forms")]
    public class PageTests
    {
        /// <summary>
        /// The view models the navigation and dialog services open, with the parameters they give; the
        /// menu's detail pages while the main page is the root.
        /// </summary>
        private static readonly (Type, object)[] NavigationTable =
        {
            (typeof(ViewModels.Main.MainViewModel), null), (typeof(ViewModels.Main.MenuViewModel), null),
            (typeof(ViewModels.Training.ChooseTrainingViewModel), null), (typeof(ViewModels.SessionHistory.SessionHistoryViewModel), null),
            (typeof(ViewModels.SettingsViewModel), null), (typeof(ViewModels.Devices.DeviceManagementViewModel), null),
            (typeof(ViewModels.HelpViewModel), null), (typeof(ViewModels.DeveloperViewModel), null),
            (typeof(ViewModels.Devices.TrainingDevicesViewModel), new TrainingDevicesParameter(TrainingNavigationType.CPR)),
            (typeof(ViewModels.ArrangeManikins.ArrangeManikinsViewModel), new TrainingDevicesParameter(TrainingNavigationType.CPR)),
            (typeof(ViewModels.Training.TrainingViewModel), new BaseTrainingParameter(ResuscitationProtocolType.CPR)),
            (typeof(ViewModels.Training.AutoTrainingViewModel), new BaseTrainingParameter(ResuscitationProtocolType.CPR)),
            (typeof(ViewModels.Training.ChokingBabyViewModel), null), (typeof(ViewModels.Race.PlayersViewModel), null),
            (typeof(ViewModels.Race.RaceTrainingViewModel), new RaceTrainingParameter(new RacePlayer[0], ResuscitationProtocolType.CPR)),
            (typeof(ViewModels.Race.RaceDetailsViewModel), new RaceDetailsParameter(new RacePlayer[0])),
            (typeof(ViewModels.SessionDetailsViewModel), new SessionDetailsParameter(ParsingTests.Session(), "Results", true)),
            (typeof(ViewModels.MultiSessionResultsViewModel), new SessionResultParameter(new[] { ParsingTests.Session() })),
            (typeof(ViewModels.CompareViewModel), new CompareParameter(ParsingTests.Session(), ParsingTests.Session())),
            (typeof(ViewModels.AedControl.AedControlViewModel), new AedControlParameter(false, false)),
            (typeof(ViewModels.AedControl.SetupAedViewModel), new SetupAedParameter(false)),
            (typeof(ViewModels.AedControl.ChangeAedLanguageViewModel), new LanguageConfigParameter(new AedDevice[0])),
            (typeof(Dialogs.DialogViewModel), new DialogParameter("Title", "Message", "Okay", "Cancel", AlertType.Confirm, AlertObjectViewType.Manikin)),
            (typeof(Dialogs.EntryTextViewModel), new EntryTextParameter("Title", "Message", "Value", "Placeholder", AlertObjectViewType.RenameSession)),
            (typeof(Dialogs.LoadingSessionViewModel), new LoadingSessionParameter(LoadingSessionType.Starting)),
            (typeof(Dialogs.ToastViewModel), new ToastParameter("Saved")), (typeof(Dialogs.UserDetailsViewModel), null),
            (typeof(Dialogs.ScenarioConfigViewModel), new ScenarioConfigParameter(true, new AedDevice[0])),
            (typeof(ViewModels.AedControl.Setup.StartSetupAedViewModel), new SetupAedParameter(false)),
            (typeof(ViewModels.Shared.OutdatedSoftwareViewModel), new FirmwareDialogParameter("Little Anne", FirmwareRestrictionType.Limited)),
            (typeof(ViewModels.Shared.UpdateAvailableViewModel), new FirmwareDialogParameter("Little Anne", FirmwareRestrictionType.Restricted)),
            (typeof(ViewModels.SignIn.SignInViewModel), new SignInParameter(false)),
            (typeof(ViewModels.SignIn.RegistrationViewModel), new RegistrationParameter(RegistrationPhase.SetupEmail)),
            (typeof(ViewModels.SignIn.ResetPasswordViewModel), new ResetPasswordParameter("Sign in")),
            (typeof(ViewModels.Learner.LearnerDevicesViewModel), null), (typeof(ViewModels.Learner.SessionConfigurationViewModel), null),
            (typeof(ViewModels.WhatsNewViewModel), null), (typeof(ViewModels.BetaInfoViewModel), null),
            (typeof(ViewModels.SignIn.WelcomeViewModel), null),
        };

        [Fact]
        public async Task EveryPageOfTheNavigationTableOpensBoundToItsViewModel()
        {
            Xamarin.Essentials.FileSystem.HostFolder = Directory.CreateTempSubdirectory().FullName;
            Xamarin.Forms.Forms.Init(null, null);
            var setup = new Setup();
            setup.Initialize(null);
            setup.FormsApplication.MainPage = new ContentPage();
            var presenter = Mvx.IoCProvider.Resolve<IMvxFormsPagePresenter>();

            var failures = new List<string>();
            foreach (var (viewModelType, parameter) in NavigationTable)
            {
                try
                {
                    // As the navigation service does: the parameter, then Initialize, then the view.
                    var viewModel = (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(viewModelType);
                    if (parameter != null)
                        viewModelType.GetMethod("Prepare", new[] { parameter.GetType() }).Invoke(viewModel, new[] { parameter });
                    await viewModel.Initialize();
                    await presenter.Show(new MvxViewModelRequest(viewModelType) { ViewModelInstance = viewModel });
                    var view = Shown(setup.FormsApplication).Single(v => (v as IMvxView)?.ViewModel == viewModel);
                    var unbound = NamedElements(view).Where(e => e.BindingContext == null).Select(e => e.StyleId);
                    if (view.BindingContext != viewModel || unbound.Any())
                        failures.Add($"{viewModelType.Name}: {view.GetType().Name} not bound ({string.Join(", ", unbound)})");
                }
                catch (Exception e)
                {
                    failures.Add($"{viewModelType.Name}: {e.InnerException ?? e}");
                }
            }
            Assert.True(failures.Count == 0, string.Join("\n", failures));
        }

        /// <summary>The views on screen: the popups, the modal pages, the root and its master and detail, each with what a page wraps.</summary>
        private static IEnumerable<Element> Shown(Application application)
        {
            var pages = PopupNavigation.Instance.PopupStack.Cast<Page>().Concat(application.MainPage.Navigation.ModalStack).Append(application.MainPage)
                .SelectMany(p => p is MasterDetailPage m ? new[] { p, m.Master, m.Detail } : new[] { p })
                .SelectMany(p => p is NavigationPage n ? n.Navigation.NavigationStack : (IEnumerable<Page>)new[] { p });
            return pages.SelectMany(p => p is ContentPage c && c.Content != null ? new Element[] { p, c.Content } : new Element[] { p });
        }

        /// <summary>The elements the view's XAML names (its x:Name fields).</summary>
        private static IEnumerable<Element> NamedElements(Element view) =>
            view.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(f => f.IsDefined(typeof(System.CodeDom.Compiler.GeneratedCodeAttribute)) && typeof(Element).IsAssignableFrom(f.FieldType))
                .Select(f => (Element)f.GetValue(view));

        private class Setup : MvxFormsAndroidSetup<SkillReporter.Core.App, SkillReporter.Forms.App>
        {
            protected override void InitializeFirstChance()
            {
                base.InitializeFirstChance();
                Mvx.IoCProvider.ConstructAndRegisterSingleton<IEnvironmentConfigurationService, EnvironmentConfigurationService>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IFileService, BaseFileService>();
                Mvx.IoCProvider.RegisterSingleton(DispatchProxy.Create<ISuspendingService, Quiet>());
                Mvx.IoCProvider.RegisterSingleton(DispatchProxy.Create<IPhoneActionService, Quiet>());
            }

            protected override IMvxFormsPagePresenter CreateFormsPagePresenter(IMvxFormsViewPresenter viewPresenter)
            {
                var presenter = new SkillReporterMvxFormsPagePresenter(viewPresenter);
                Mvx.IoCProvider.RegisterSingleton<IMvxFormsPagePresenter>(presenter);
                return presenter;
            }
        }

        private class EnvironmentConfigurationService : BaseEnvironmentConfigurationService
        {
            public override string ConfigurationJsonName => "appsettings.json";
        }

        /// <summary>The phone services the pages do not reach: every call does nothing.</summary>
        public class Quiet : DispatchProxy
        {
            protected override object Invoke(MethodInfo method, object[] args) =>
                method.ReturnType == typeof(Task) ? Task.CompletedTask
                : method.ReturnType.IsGenericType && method.ReturnType.GetGenericTypeDefinition() == typeof(Task<>)
                    ? typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(method.ReturnType.GenericTypeArguments[0]).Invoke(null, new object[] { null })
                    : method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}
