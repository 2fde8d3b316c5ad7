using System.IO;
using System.Windows.Data;
using PhotoLib;

namespace PhotoInkProcessor
{
    /// <summary>
    /// The ink plug-in's settings, saved in AppConfig.xml through XmlSerializer.
    /// </summary>
    public class InkSettings : ExtensionSettings
    {
        /// <summary>
        /// These defaults hold until the serializer or the settings UI sets the properties: ink on,
        /// stickers off, no folder.
        /// </summary>
        private bool enableInk = true;
        private bool enableTattoo = false;
        private string tattooFolder = "";

        public InkSettings() : base(InkProcessor.Name)
        {
        }

        public bool EnableInk
        {
            get { return enableInk; }
            set
            {
                enableInk = value;
                Notify("EnableInk");
            }
        }

        /// <summary>
        /// Stickers: the .png files of TattooFolder.
        /// </summary>
        public bool EnableTattoo
        {
            get { return enableTattoo; }
            set
            {
                enableTattoo = value;
                Notify("EnableTattoo");
            }
        }

        public string TattooFolder
        {
            get { return tattooFolder; }
            set
            {
                tattooFolder = value;
                Notify("TattooFolder");
            }
        }

        public override bool Validate(BindingGroup bg, ref string errorMessage)
        {
            // Checks the values entered through bg, not the stored properties.
            return CheckTattooFolder(bg.GetUserValue<bool>(this, "EnableTattoo"), bg.GetUserValue<string>(this, "TattooFolder"), ref errorMessage);
        }

        public override bool ValidateUntouched(ref string errorMessage)
        {
            // Checks the stored values, for when the settings UI has not edited them.
            return CheckTattooFolder(EnableTattoo, TattooFolder, ref errorMessage);
        }

        /// <summary>
        /// Stickers turned on need an existing sticker folder.
        /// </summary>
        private static bool CheckTattooFolder(bool enableTattoo, string tattooFolder, ref string errorMessage)
        {
            // A whitespace-only path fails too. With stickers off, any folder passes, even a
            // missing one.
            if (enableTattoo && (string.IsNullOrWhiteSpace(tattooFolder) || !Directory.Exists(tattooFolder)))
            {
                errorMessage = "Stickers are turned on, but the sticker folder doesn't exist";
                return false;
            }
            return true;
        }
    }
}
