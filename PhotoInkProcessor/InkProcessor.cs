using System.Linq;
using System.Windows;
using PhotoLib;

namespace PhotoInkProcessor
{
    /// <summary>
    /// The ink and sticker plug-in: AppConfig.LoadExtensions creates it from
    /// Extensions/PhotoInkProcessor.dll, and the photo view opens its InkWindow on the current
    /// photo.
    /// </summary>
    public class InkProcessor : PhotoProcessor
    {
        public const string Name = "PhotoInkProcessor.Ink";

        public InkProcessor() : base(Name, "Ink")
        {
            Init(new InkSettings());
            HasOwnEnhanceWindow = true;
        }

        public override DataTemplate SettingsUI
        {
            get { return (DataTemplate)new InkSettingsUI()["InkSettingsTemplate"]; }
        }

        /// <summary>
        /// Opens InkWindow on the current photo, only while photos may be processed (the terms
        /// box in the photo view).
        /// </summary>
        public override void OpenEnhanceWindow()
        {
            Photo photo = CurrentPhotoSet == null ? null : CurrentPhotoSet.FirstOrDefault();
            if (photo == null || !Settings.CanProcessPhotos)
                return;
            InkWindow window = new InkWindow() { DataContext = photo };
            window.ShowDialog();
        }
    }
}
