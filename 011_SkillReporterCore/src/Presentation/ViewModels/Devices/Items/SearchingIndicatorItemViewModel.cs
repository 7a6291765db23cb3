/*
 * A list entry that shows a searching spinner with a caption. It starts in the running state, and
 * TrainingDevicesViewModel turns the spinner on or off through IsRuning as its view appears and
 * disappears.
 */
using Xamarin.Essentials;
using MvvmCross.Commands;

using Zalrevel.Ble;
using Zalrevel.Ble.Firmware;

using Zalrevel.Dfu;

using Zxcvbn;

using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Devices;
using SkillReporter.Core.Models.Devices.Manikins;

using SkillReporter.Core.Infrastructure.Extensions;

using SkillReporter.Core.Services.Analytics;

using Resources = SkillReporter.Core.Presentation.Localization.Resources;

using SkillReporter.Core.Presentation.ViewModels.Base.Items;

namespace SkillReporter.Core.Presentation.ViewModels.Devices.Items
{
	public class SearchingIndicatorItemViewModel : BaseItemViewModel
	{
		#region Fields
		private bool _isRuning;
		private string _text;
		#endregion

		#region Properties
		public string Text
		{
			get => _text;
			set
			{
				// Equal values return early, so bindings are not notified when nothing changed.
				if (string.Equals(_text, value)) return;
				SetProperty(ref _text, value);
			}
		}

		public bool IsRuning
		{
			get => _isRuning;
			set
			{
				if (_isRuning == value) return;
				SetProperty(ref _isRuning, value);
			}
		}
		#endregion

		#region Constructor
		public SearchingIndicatorItemViewModel(string text)
		{
			Text = text;
			// New indicators spin at once, before any view lifecycle call reaches them.
			IsRuning = true;
		}
		#endregion
	}
}
