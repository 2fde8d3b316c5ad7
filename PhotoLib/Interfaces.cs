using System.Collections.Generic;
using System.Windows.Data;

namespace PhotoLib
{
    /// <summary>
    /// Settings that the settings dialog checks: Validate against what the user typed in the
    /// dialog's BindingGroup, ValidateUntouched against the values already held.
    /// </summary>
    public interface IValidateSettings
    {
        bool Validate(BindingGroup bg, ref string errorMessage);

        bool ValidateUntouched(ref string errorMessage);
    }

    /// <summary>
    /// A processor's own settings, saved inside AppConfig.xml under their ID.
    /// </summary>
    public interface IExtensionSettings : IValidateSettings
    {
        string ID { get; set; }

        bool CanProcessPhotos { get; }

        IAppConfig AppConfig { get; set; }
    }

    /// <summary>
    /// What PhotoLib and the plug-ins read from the program's settings.
    /// </summary>
    public interface IAppConfig
    {
        bool CanProcessPhotos { get; }

        string EventName { get; set; }

        string FacebookEventName { get; set; }

        bool UsePerformance { get; }

        string DetailsFolder { get; }

        int MaxViewableImageSize { get; }

        string FolderToWatch2 { get; }

        int ImageRotation { get; }

        int ImageRotation2 { get; }
    }

    public interface IPhotoProcessor
    {
        /// <summary>
        /// The photos that the processor works on: the one shown in the photo view.
        /// </summary>
        IEnumerable<Photo> CurrentPhotoSet { get; set; }
    }

    /// <summary>
    /// The program's list of photos, as the grid shows them.
    /// </summary>
    public interface IPhotoDatabase
    {
        IEnumerable<Photo> Photos { get; }

        Photo CurrentPhoto { get; set; }

        Photo NextPhoto(bool doSelect = true);

        Photo PreviousPhoto(bool doSelect = true);

        /// <summary>
        /// The photo at this path becomes current as soon as it is added.
        /// </summary>
        void SelectNewlyAddedPhoto(string path);

        bool HasPhotoWithPath(string path);

        int NumberOfPhotos { get; }
    }

    /// <summary>
    /// The overlay that the photo view shows while a processor works.
    /// </summary>
    public interface IUserInterface
    {
        void BeginProcessing(string message1, string message2);

        void EndProcessing(string message1, string message2);
    }
}
