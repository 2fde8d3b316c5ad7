using System.Windows.Data;

namespace PhotoLib
{
    public static class SettingsExtensions
    {
        /// <summary>
        /// The value that the user entered for the item's property in the group, or the item's
        /// current value when the group holds none for it.
        /// </summary>
        public static T GetUserValue<T>(this BindingGroup bg, object item, string propertyName)
        {
            object value;
            if (bg.TryGetValue(item, propertyName, out value) && value is T)
                return (T)value;
            return (T)item.GetType().GetProperty(propertyName).GetValue(item, null);
        }

        /// <summary>
        /// The rotation that the settings' AppConfig gives the photo's folder: ImageRotation2 for
        /// a photo in FolderToWatch2, else ImageRotation.
        /// </summary>
        public static int GetRotation(this IExtensionSettings settings, Photo photo)
        {
            IAppConfig config = settings.AppConfig;
            string secondary = config.FolderToWatch2.Trim().ToLower();
            if (!string.IsNullOrEmpty(secondary) && photo != null && photo.FullPath.ToLower().Contains(secondary))
                return config.ImageRotation2;
            return config.ImageRotation;
        }
    }
}
