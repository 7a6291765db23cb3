/*
 * Wraps one training session record as a list item, exposing display values read from the record,
 * a selection flag flipped by a command, and a title update written back to the record. Each
 * actual selection change publishes a message carrying this item through the messenger.
 */
using System;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using SkillReporter.Core.Converters;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Infrastructure.Messages;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Training;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;

namespace SkillReporter.Core.Presentation.ViewModels.SessionHistory.Items
{
    public class SessionItemViewModel : BaseItemViewModel
    {
        private readonly IMvxMessenger _mvxMessenger;
        private bool _isSelected;

        public TraningSessionDataModel SessionResultData { get; }

        public CprType CprType => SessionResultData.CprType;

        public string Title => SessionResultData.Title;

        /// <summary>
        /// True at a current score of 80 or above, so 80 gives true and 79.9 gives false.
        /// </summary>
        public bool IsGoodScoreConverter => SessionResultData.CurrentScore >= 80f;

        public DateTime LocalDateCreatedAt => SessionResultData.CreatedAt.ToLocalTime();

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Returning early on an unchanged value means setting true twice publishes the
                // message only once.
                if (_isSelected == value)
                    return;

                var changed = SetProperty(ref _isSelected, value);

                if (changed)
                    _mvxMessenger.Publish(new SelectedResultItemMessage(this));
            }
        }

        public string Description
        {
            get
            {
                var protocol = new ResuscitationProtocolToStringConverter()
                    .Convert(SessionResultData.Protocol, SessionResultData.Protocol.GetType(), CprType, null);

                // Only the CPR protocol gets the CPR type text plus a trailing space as a prefix.
                // Other protocols begin with the protocol text.
                var cprType = SessionResultData.Protocol == ResuscitationProtocolType.CPR
                    ? $"{SessionResultData.CprType.ToResources()} "
                    : string.Empty;

                // Uses local time with a 24-hour clock, for example "05 Mar 2021 · 14:30".
                return $"{cprType}{protocol} · {SessionResultData.CreatedAt.ToLocalTime():dd MMM yyyy · HH:mm}";
            }
        }

        public MvxCommand ToggleSelectedItemCommand { get; }


        public SessionItemViewModel(IMvxMessenger mvxMessenger, TraningSessionDataModel result)
        {
            _mvxMessenger = mvxMessenger;
            SessionResultData = result;

            ToggleSelectedItemCommand = new MvxCommand(OnSelectedItem);
        }

        public void UpdateTitle(string title)
        {
            // Changes the shared record itself, then raises Title because Title reads straight
            // from the record.
            SessionResultData.Title = title;
            RaisePropertyChanged(nameof(Title));
        }

        private void OnSelectedItem()
        {
            IsSelected = !IsSelected;
        }
    }
}
