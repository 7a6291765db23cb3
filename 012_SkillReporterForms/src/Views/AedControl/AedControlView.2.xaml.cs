using MvvmCross.Forms.Presenters.Attributes;
using SkillReporter.Forms.Views.AedControl.Items;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace SkillReporter.Forms.Views.AedControl
{
    public partial class AedControlView
    {
        /// <summary>
        /// Portrait tablet layout: one star column and three rows, with the selection header on
        /// top, devices in the middle and action controls at the bottom.
        /// </summary>
        private void InitializeTabletPortrait()
        {
            MainContainer.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star),
                }
            };

            MainContainer.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition
                {
                    // The header row sizes to its content, and the two star rows split the
                    // remaining height equally between devices and action controls.
                    Height = new GridLength(1, GridUnitType.Auto),
                },
                new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Star),
                },
                new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Star),
                }
            };

            Grid.SetRow(SelectionContainer, 0);
            Grid.SetColumn(SelectionContainer, 0);

            Grid.SetRow(DevicesContainer, 1);
            Grid.SetColumn(DevicesContainer, 0);

            Grid.SetRow(ActionControlContainer, 2);
            Grid.SetColumn(ActionControlContainer, 0);
            Grid.SetRowSpan(ActionControlContainer, 1);

            // The loading and empty overlays span all three rows so they cover the whole screen
            // area.
            Grid.SetRow(LoadingContainer, 0);
            Grid.SetColumn(LoadingContainer, 0);
            Grid.SetColumnSpan(LoadingContainer, 1);
            Grid.SetRowSpan(LoadingContainer, 3);

            Grid.SetRow(EmptyDevicesContainer, 0);
            Grid.SetColumn(EmptyDevicesContainer, 0);
            Grid.SetColumnSpan(EmptyDevicesContainer, 1);
            Grid.SetRowSpan(EmptyDevicesContainer, 3);



            // "== true" lets a null IsOnlyAed take the non-AED branch.
            if (ViewModel.IsOnlyAed == true)
            {
                // A relative basis of 0.33 fits three cells per FlexLayout line and 0.5 fits two,
                // before margins.
                cellFlexBasis = 0.33f;

                SoundImage.HeightRequest = 32;
                SoundImage.WidthRequest = 32;

                SelectionContainer.Margin = new Thickness(42, 57, 42, 24);

                DevicesContainer.Margin = new Thickness(42, 0, 42, 0);

                ActionControlContainer.Margin = new Thickness(42, 0, 42, 0);
                ActionControlContainer.CornerRadius = new CornerRadius(24, 24, 0, 0);

                TitleLabel.Margin = new Thickness(0, 24, 0, 0);

                FirstLineContainer.Padding = new Thickness(80, 40, 80, 60);
                FirstLineContainer.Orientation = StackOrientation.Horizontal;

                SecondLineContainer.Padding = new Thickness(24, 0, 24, 0);
                SecondLineContainer.RowSpacing = 28;

                ScenarioAndPadsContainer.ColumnSpacing = 40;

                // -1 clears any width request so the containers size from layout again.
                ScenarioContainer.WidthRequest = -1;
                PadsContainer.WidthRequest = -1;

                StopScenarioButton.WidthRequest = 48;
                StopScenarioButton.HeightRequest = 48;
                // Half the 48 width gives a corner radius of 24, which makes the button a circle.
                StopScenarioButton.CornerRadius = 48 * 0.5f;
                StopScenarioButton.ImageHeightRequest = 32;
                StopScenarioButton.ImageWidthRequest = 32;

                PadsButton.WidthRequest = 48;
                PadsButton.HeightRequest = 48;
                PadsButton.CornerRadius = 48 * 0.5f;
                PadsButton.ImageHeightRequest = 32;
                PadsButton.ImageWidthRequest = 32;
            }
            else
            {
                cellFlexBasis = 0.5f;

                SoundImage.HeightRequest = 24;
                SoundImage.WidthRequest = 24;

                SelectionContainer.Margin = new Thickness(16, 8, 16, 6);

                DevicesContainer.Margin = new Thickness(8, 0, 8, 0);

                ActionControlContainer.Margin = new Thickness(0, 0, 0, 0);
                ActionControlContainer.CornerRadius = new CornerRadius(24);

                TitleLabel.Margin = new Thickness(0, 8, 0, 0);

                FirstLineContainer.Padding = new Thickness(24, 30, 24, 24);
                FirstLineContainer.Orientation = StackOrientation.Vertical;
                FirstLineContainer.Spacing = 24;

                SecondLineContainer.RowSpacing = 8;

                ScenarioAndPadsContainer.ColumnSpacing = 22;

                {
                    // Puts the label in column 2 of its parent grid, spanning one column only.
                    Grid.SetColumn(SelectedAedLabel, 2);
                    Grid.SetColumnSpan(SelectedAedLabel, 1);

                    SelectedAedLabel.Margin = new Thickness(8, 0, 0, 0);
                    SelectedAedLabel.HorizontalOptions = LayoutOptions.Start;
                }

                StopScenarioButton.WidthRequest = 36;
                StopScenarioButton.HeightRequest = 36;
                // 18 is half of 36, which keeps the button circular.
                StopScenarioButton.CornerRadius = 18;
                StopScenarioButton.ImageHeightRequest = 24;
                StopScenarioButton.ImageWidthRequest = 24;

                PadsButton.WidthRequest = 36;
                PadsButton.HeightRequest = 36;
                PadsButton.CornerRadius = 18;
                PadsButton.ImageHeightRequest = 24;
                PadsButton.ImageWidthRequest = 24;
            }

            // Existing cells get the basis chosen above; cells added later get it in the
            // ChildAdded handler. This step assumes every child is an AedControlItemCell, because
            // the "as" casts are not null-checked.
            DevicesCollectionLayout.Children.ForEach(i =>
            {
                (i as AedControlItemCell).Margin = CellMargin;
                FlexLayout.SetBasis(i as AedControlItemCell, new FlexBasis(cellFlexBasis, true));
            });
        }

        /// <summary>
        /// The basis comes from the cellFlexBasis set by the last layout pass, so new cells match
        /// cells already in the list.
        /// </summary>
        private void OnDevicesCollectionLayoutChildAdded(object sender, ElementEventArgs e)
        {
            // The "as" cast returns null for a non-AedControlItemCell child, and the lines below
            // do not guard against it.
            var newChild = e.Element as AedControlItemCell;
            FlexLayout.SetBasis(newChild, new FlexBasis(cellFlexBasis, true));
            newChild.Margin = CellMargin;
        }
    }
}
