/*
 * Lets the user pick an AED language from a list built from the AedLanguagesType values. Choosing
 * a different item applies it through the base class's SetLanguageAsync and then runs GoBack. The
 * setter does not await this work, and any exception is passed to AsyncErrorHandler.
 */
using MvvmCross;
using SkillReporter.Core.Infrastructure;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Helpers;
using SkillReporter.Core.Models.Devices.Aed;
using SkillReporter.Core.Services.Manikins.Aed;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SkillReporter.Core.Presentation.ViewModels.AedControl.Items;
using SkillReporter.Core.Presentation.ViewModels.Base;

namespace SkillReporter.Core.Presentation.ViewModels.AedControl
{
    public class ChangeAedLanguageViewModel : BaseAedLanguageViewModel
    {
        private LanguageItemViewModel selectedLanguage;


        public ChangeAedLanguageViewModel(IAedBroadcasteService aedBroadcasteService) : base(aedBroadcasteService)
        {
        }

        public override string AnalyticsTitle => "Change Aed Language";


        public override LanguageItemViewModel SelectedLanguage
        {
            get => selectedLanguage;
            set
            {
                // Reselecting the current item returns early, so no repeat language change or
                // navigation starts.
                if (Equals(selectedLanguage,value)) return;
                
                // The task is not awaited, so the setter returns before the language is applied.
                if (SetProperty(ref selectedLanguage, value))
                    SelectLangiageAsync().Forget();
            }
        }

        protected override void InitializeItemSources()
        {
            // One item per enum value, in the order EnumHelper yields them.
            ItemSource.AddRange(
                EnumHelper.GetValues<AedLanguagesType>().Select(e => new LanguageItemViewModel(e, false)));
        }

        private async Task SelectLangiageAsync()
        {
            try
            {
                await SetLanguageAsync();
                // Reached only if SetLanguageAsync completes without throwing; a failure skips
                // navigation and leaves this screen open.
                await GoBack.ExecuteAsync();
            }
            catch (Exception e)
            {
                AsyncErrorHandler.HandleException(e);
            }            
        }

      
    }
}
