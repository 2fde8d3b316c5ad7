using System.Windows;

namespace PhotoInkProcessor
{
    public partial class InkSettingsUI : ResourceDictionary
    {
        public InkSettingsUI()
        {
            // Loads the XAML resources, including InkSettingsTemplate for SettingsUI.
            InitializeComponent();
        }
    }
}
