/*
 * Compiled-XAML cell that, when tapped, runs the connect command of the device item view model
 * bound to it.
 */
using System;
using SkillReporter.Core.Infrastructure.Extensions;
using SkillReporter.Core.Presentation.ViewModels.Base.Items;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.Learner.Cell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManikinCell
    {
        public ManikinCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The task from ExecuteAsync is handed to Forget rather than awaited, so the tap handler
        /// returns without waiting for the connection.
        /// </summary>
        private void OnTapGestureRecognizerTapped(object sender, EventArgs e)
        {
            (BindingContext as BaseDeviceItemViewModel).ConnectCommand.ExecuteAsync().Forget();
        }
    }
}
