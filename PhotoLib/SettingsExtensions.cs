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
        /// The rotation that the settings' AppConfig gives the photo's folder.
        /// </summary>
        public static int GetRotation(this IExtensionSettings settings, Photo photo)
        {
            return settings.AppConfig.GetRotation(photo);
        }

        /// <summary>
        /// The rotation of the photo's folder: ImageRotation2 for a photo whose path contains
        /// FolderToWatch2, compared without regard to case, else ImageRotation. A blank
        /// FolderToWatch2 or no photo gives ImageRotation.
        /// </summary>
        public static int GetRotation(this IAppConfig config, Photo photo)
        {
            string secondary = config.FolderToWatch2.Trim().ToLower();
            if (!string.IsNullOrEmpty(secondary) && photo != null && photo.FullPath.ToLower().Contains(secondary))
                return config.ImageRotation2;
            return config.ImageRotation;
        }
    }
}
