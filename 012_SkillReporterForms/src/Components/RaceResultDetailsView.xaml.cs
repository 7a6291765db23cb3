/*
 * Shows one race player's session results in a grid. Setting Player triggers OnPlayerChanged,
 * which forwards to UpdateOnSessionResultChanged. That method shows or hides the ventilation
 * column by protocol and raises change notifications for the derived read-only properties so
 * bindings re-read them. The derived properties read Player through null-conditional chains, so an
 * unset Player gives null or zero instead of throwing.
 */
using System.Runtime.CompilerServices;
using SkillReporter.Core.Models;
using SkillReporter.Core.Models.Enums;
using SkillReporter.Core.Models.Race;
using SkillReporter.Core.Models.Training;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace SkillReporter.Forms.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RaceResultDetailsView : Grid
	{
		/// <summary>
		/// The propertyChanged callback is the only hook that refreshes the layout and derived
		/// values when a new player is assigned.
		/// </summary>
		public static readonly BindableProperty PlayerProperty =
			BindableProperty.Create( propertyName:nameof(Player),
			                         returnType:typeof(RacePlayer),
			                         declaringType:typeof(RaceResultDetailsView),
			                         defaultValue:default(RacePlayer),
			                         defaultValueCreator:null,
			                         propertyChanged:OnPlayerChanged);

		/// <summary>
		/// Command and CloseCommand have no change callback; they are only stored so bindings can
		/// read them.
		/// </summary>
		public static readonly BindableProperty CommandProperty =
			BindableProperty.Create(propertyName:nameof(Command),
			                        returnType:typeof(System.Windows.Input.ICommand),
			                        declaringType:typeof(RaceResultDetailsView),
			                        defaultValue:default(System.Windows.Input.ICommand));
		
		public static readonly BindableProperty CloseCommandProperty =
			BindableProperty.Create(propertyName:nameof(CloseCommand),
			                        returnType:typeof(System.Windows.Input.ICommand),
			                        declaringType:typeof(RaceResultDetailsView),
			                        defaultValue:default(System.Windows.Input.ICommand));
		
		
		public RacePlayer Player
		{
			get => (RacePlayer)GetValue(PlayerProperty);
			set => SetValue(PlayerProperty,value);
		}
		
		public System.Windows.Input.ICommand Command
		{
			get => (System.Windows.Input.ICommand)GetValue(CommandProperty);
			set => SetValue(CommandProperty,value);
		}
		
		public System.Windows.Input.ICommand CloseCommand
		{
			get => (System.Windows.Input.ICommand)GetValue(CloseCommandProperty);
			set => SetValue(CloseCommandProperty,value);
		}

        public RaceResultDetailsView ()
		{
			InitializeComponent ();
		}

        /// <summary>
        /// These derived properties are not bindable, so bindings see new values only when
        /// UpdateOnSessionResultChanged raises OnPropertyChanged for them.
        /// </summary>
        public string PlayerName => Player?.Manikin?.Name;

        public ResuscitationProtocolType? Protocol => Player?.SessionData?.Protocol;
        
        public SummaryStatisticCompressionModel SummaryStatisticCompression => Player?.SessionData?.SessionStatistic?.SummaryStatisticCompression;
        
        public SummaryStatisticVentilationModel SummaryStatisticVentilation => Player?.SessionData?.SessionStatistic?.SummaryStatisticVentilation;
        
        /// <summary>
        /// Yields 0 when any link in the chain is null, for example a player without CPR data.
        /// </summary>
        public int TotalNumberOfCompressions => Player?.SessionData?.CprData?.GeneralCompressionStatistics?.TotalNumberOfCompressions ?? 0;

        /// <summary>
        /// A null protocol counts as CPR, so on a tablet with no protocol this is false; it is true
        /// only off phones with the Compressions protocol.
        /// </summary>
        public bool IsLargeView => Device.Idiom != TargetIdiom.Phone && (Protocol ?? ResuscitationProtocolType.CPR) == ResuscitationProtocolType.Compressions;


        private static void OnPlayerChanged(BindableObject bindable, object oldValue, object newValue)
        {
	        (bindable as RaceResultDetailsView)?.UpdateOnSessionResultChanged(newValue);
        }

        private void UpdateOnSessionResultChanged(object updated)
        {
	        // Assigning null returns before any notification, so the layout and bound values are
	        // left as they were for the previous player.
	        if(!(updated is RacePlayer player))  return;
	        
	        OnPropertyChanged(nameof(IsLargeView));
	        
	        if (player.SessionData?.Protocol == ResuscitationProtocolType.Compressions)
	        {
		        // Indexes column 1, so ContentGrid must have at least two column definitions.
		        // Compressions-only sessions collapse that column to zero width; other protocols
		        // give it a star share.
		        ContentGrid.ColumnDefinitions[1].Width = new GridLength(0,GridUnitType.Absolute);
		        VentilationsView.IsVisible = false;
	        }
	        else
	        {
		        ContentGrid.ColumnDefinitions[1].Width = new GridLength(1,GridUnitType.Star);
		        VentilationsView.IsVisible = true;
	        }
	        
	        OnPropertyChanged(nameof(SummaryStatisticCompression));
	        OnPropertyChanged(nameof(SummaryStatisticVentilation));
	        OnPropertyChanged(nameof(Protocol));
	        OnPropertyChanged(nameof(TotalNumberOfCompressions));
	        OnPropertyChanged(nameof(PlayerName));
        }
	}
}
