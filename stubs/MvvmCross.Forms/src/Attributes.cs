// Stand-in for MvvmCross.Forms' presentation attributes: how the page presenter shows a view.
using MvvmCross.Presenters.Attributes;

namespace MvvmCross.Forms.Presenters.Attributes
{
    public enum MasterDetailPosition
    {
        Master,
        Detail,
    }

    public class MvxPagePresentationAttribute : MvxBasePresentationAttribute
    {
        /// <summary>Shown inside a NavigationPage where it starts one.</summary>
        public bool WrapInNavigationPage { get; set; } = true;

        /// <summary>Replaces what was shown instead of going on top of it.</summary>
        public bool NoHistory { get; set; }

        public bool Animated { get; set; } = true;

        public string Icon { get; set; }
    }

    /// <summary>Pushed onto the open NavigationPage; with none (or NoHistory) it becomes the root.</summary>
    public class MvxContentPagePresentationAttribute : MvxPagePresentationAttribute
    {
    }

    /// <summary>Pushed onto the open NavigationPage; with none (or NoHistory) it becomes the root.</summary>
    public class MvxNavigationPagePresentationAttribute : MvxPagePresentationAttribute
    {
    }

    public class MvxModalPresentationAttribute : MvxPagePresentationAttribute
    {
    }

    /// <summary>A MasterDetailPage becomes the root; another page its master or detail.</summary>
    public class MvxMasterDetailPagePresentationAttribute : MvxPagePresentationAttribute
    {
        public MvxMasterDetailPagePresentationAttribute(MasterDetailPosition position = MasterDetailPosition.Detail)
        {
            Position = position;
        }

        public MasterDetailPosition Position { get; set; }
    }
}
