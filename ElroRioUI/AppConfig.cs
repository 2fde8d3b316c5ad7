/*
 * Holds the application's settings as bindable properties, saves them as XML, and carries each
 * photo processor extension's settings inside that XML. Every property setter stores its value and
 * raises PropertyChanged through Notify, so bound WPF controls refresh. The static Settings field
 * is filled by Load, which either reads AppConfig.xml from the app data folder or builds defaults,
 * loads the extension DLLs and gives each processor's settings a reference to the new object. When
 * an XML serializer reads or writes the object, ExtensionSettingsData turns
 * PhotoProcessor.AllProcessors settings into nested XML and back. Validate checks the folder
 * fields a bound form is about to commit and offers to create missing folders.
 */
using PhotoLib;
using System;
using System.Linq;
using System.Windows.Media;

namespace ElroRioUI
{
    public class AppConfig : System.ComponentModel.INotifyPropertyChanged, IAppConfig, IValidateSettings
    {
        private string detailsFolder = "";
        private int maxViewableImageSize = 1800;
        private string folderToWatch = "";
        private string folderToWatch2 = "";
        private int textboxFontsize = 12;
        private string selectText = "CLICK TO SELECT YOUR PHOTO";
        public bool thumbnailGenerator = true;
        public int thumbnailDelay = 0;
        public int thumbnailIndex = 1;
        private int rotation = 0;
        private int rotation2 = 0;
        private int maxPhotoWidth = 1800;
        private int maxPhotoHeight = 1800;
        public string agreementLocation = "";
        private string albumDescription = "";
        /// <summary>
        /// The colour is kept as the string form of the WPF color, which is ARGB hex ("#FFFFFFFF"
        /// for white), so it can be saved as plain text in the XML.
        /// </summary>
        private string promptTextColor = System.Windows.Media.Colors.White.ToString();
        private string buttonBackColor = System.Windows.Media.Colors.White.ToString();
        private string facebookEventName = "";
        private string eventName = "";
        private bool useTerms = true;
        public string password = "unlock";
        private bool usePerformance = false;

        public bool UsePerformance
        {
            get { return usePerformance; }
            set
            {
                usePerformance = value;
                Notify("UsePerformance");
            }
        }


        //image details folder
        public string DetailsFolder
        {
            get { return detailsFolder; }
            set
            {
                detailsFolder = value;
                Notify("DetailsFolder");
            }
        }

        public int MaxViewableImageSize
        {
            get { return maxViewableImageSize; }
            set
            {
                maxViewableImageSize = value;
                Notify("MaxViewableImageSize");
            }
        }

        //image folder to watch
        public string FolderToWatch
        {
            get { return folderToWatch; }
            set
            {
                folderToWatch = value;
                Notify("FolderToWatch");
            }
        }

        public string FolderToWatch2
        {
            get { return folderToWatch2; }
            set
            {
                folderToWatch2 = value;
                Notify("FolderToWatch2");
            }
        }

        public int TextboxFontsize
        {
            get { return textboxFontsize; }
            set
            {
                textboxFontsize = value;
                Notify("TextboxFontsize");
            }
        }

        public string SelectText
        {
            get { return selectText; }
            set
            {
                selectText = value;
                Notify("SelectText");
            }
        }

        public bool ThumbnailGenerator
        {
            get { return thumbnailGenerator; }
            set
            {
                thumbnailGenerator = value;
                Notify("ThumbnailGenerator");
            }
        }

        public int ThumbnailDelay
        {
            get { return thumbnailDelay; }
            set
            {
                thumbnailDelay = value;
                Notify("ThumbnailDelay");
            }
        }

        public int ThumbnailIndex
        {
            get { return thumbnailIndex; }
            set
            {
                thumbnailIndex = value;
                Notify("ThumbnailIndex");
            }
        }

        public int ImageRotation
        {
            get { return rotation; }
            set
            {
                rotation = value;
                Notify("ImageRotation");
            }
        }

        public int ImageRotation2
        {
            get { return rotation2; }
            set
            {
                rotation2 = value;
                Notify("ImageRotation2");
            }
        }

        //width
        public int MaxPhotoWidth
        {
            get { return maxPhotoWidth; }
            set
            {
                maxPhotoWidth = value;
                Notify("MaxPhotoWidth");
            }
        }
        //height
        public int MaxPhotoHeight
        {
            get { return maxPhotoHeight; }
            set
            {
                maxPhotoHeight = value;
                Notify("MaxPhotoHeight");
            }
        }

        //TermsAndAgreements file
        public string AgreementLocation
        {
            get { return agreementLocation; }
            set
            {
                agreementLocation = value;
                Notify("AgreementLocation");
            }
        }

        public string AlbumDescription
        {
            get { return albumDescription; }
            set
            {
                albumDescription = value;
                Notify("AlbumDescription");
            }
        }

        public string PromptTextColor
        {
            get { return promptTextColor; }
            set
            {
                promptTextColor = value;
                Notify("PromptTextColor");
            }
        }

        public string ButtonBackColor
        {
            get { return buttonBackColor; }
            set
            {
                buttonBackColor = value;
                Notify("ButtonBackColor");
            }
        }

        public string FacebookEventName
        {
            get { return facebookEventName; }
            set
            {
                // The value must not be null, because Trim is called on it. The result is capped
                // at 60 characters and then trimmed again, because the cut can leave a trailing
                // space. For example, "  Summer Party  " becomes "Summer Party". A 70-character
                // name keeps its first 60 characters, or 59 if the 60th is a space.
                string temp = value.Trim();
                if (temp.Length > 60)
                {
                    temp = temp.Substring(0, 60);
                }
                facebookEventName = temp.Trim();
                Notify("FacebookEventName");
            }
        }

        //the event name
        public string EventName
        {
            get { return eventName; }
            set
            {
                // This setter uses the same rule as FacebookEventName: no null, trimmed, cut to 60
                // characters, then trimmed again.
                string temp = value.Trim();
                if (temp.Length > 60)
                {
                    temp = temp.Substring(0, 60);
                }
                eventName = temp.Trim();
                Notify("EventName");
            }
        }

        //if the Terms and Agreement textbox needs to show
        public bool UseTerms
        {
            get { return useTerms; }
            set
            {
                useTerms = value;
                Notify("UseTerms");
                // CanProcessPhotos is also raised because its getter reads UseTerms, so a binding
                // on it would otherwise show a stale value when terms are switched on or off.
                Notify("CanProcessPhotos");
            }
        }


        //default password
        public string Password
        {
            get { return password; }
            set
            {
                password = value;
                Notify("Password");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The names passed here must match the property names exactly, or bindings on that
        /// property won't refresh. When nothing is subscribed, nothing is raised.
        /// </summary>
        private void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }

        public static string AssemblyDirectory
        {
            get
            {
                // find the current assembly's dir
                var uriBuilder = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                // CodeBase is a file URI whose path is escaped, so the path is unescaped before
                // the file name is stripped. For example, "My%20App" becomes "My App", and the
                // result is the folder holding the running assembly.
                return System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(uriBuilder.Path));
            }
        }

        //mail filter
        public string MailFilter
        {
            get { return mailFilter; }
            set
            {
                mailFilter = value;
                Notify("MailFilter");
            }
        }

        public string CopyToPath1
        {
            get { return copyToPath1; }
            set
            {
                copyToPath1 = value;
                Notify("CopyToPath1");
            }
        }

        public string CopyToPath2
        {
            get { return copyToPath2; }
            set
            {
                copyToPath2 = value;
                Notify("CopyToPath2");
            }
        }

        public string CopyPath1
        {
            get { return copyPath1; }
            set
            {
                copyPath1 = value;
                Notify("CopyPath1");
            }
        }
        public string CopyPath2
        {
            get { return copyPath2; }
            set
            {
                copyPath2 = value;
                Notify("CopyPath2");
            }
        }
        public string CopyFilter1
        {
            get { return copyFilter1; }
            set
            {
                copyFilter1 = value;
                Notify("CopyFilter1");
            }
        }
        public string CopyFilter2
        {
            get { return copyFilter2; }
            set
            {
                copyFilter2 = value;
                Notify("CopyFilter2");
            }
        }

        //copy delay in seconds
        public int copyDelay1 = 0;
        /// <summary>
        /// These backing fields are public, like the copy paths and filters below. Assigning a
        /// field directly skips Notify, so bound controls only learn of changes made through the
        /// properties.
        /// </summary>
        public int copyDelay2 = 0;

        //copy delay in seconds
        public int CopyDelay1
        {
            get { return copyDelay1; }
            set
            {
                copyDelay1 = value;
                Notify("CopyDelay1");
            }
        }
        public int CopyDelay2
        {
            get { return copyDelay2; }
            set
            {
                copyDelay2 = value;
                Notify("CopyDelay2");
            }
        }

        //mail filter
        public string mailFilter = "";
        //copy files to location 1
        public string copyToPath1 = "";
        //copy files to location 2
        public string copyToPath2 = "";

        //copy files from location 1
        public string copyPath1 = "";
        //copy files from location 2
        public string copyPath2 = "";

        //label filter 1
        public string copyFilter1 = "";
        //label filter 2
        public string copyFilter2 = "";

        /// <summary>
        /// Loads config from file,
        /// if file exists as AppConfig.xml in the app data folder, load that.
        /// otherwise, create using defaults.
        /// </summary>
        public static AppConfig Load()
        {
            // The result stays null if anything in the try block throws, so callers, including the
            // static Settings field, can receive null.
            AppConfig settings = null;
            try
            {
                //default data folder
                string path = System.IO.Path.Combine(ClassIO.AppDataFolder, "AppConfig.xml");

                if (System.IO.File.Exists(path))
                {
                    //load from file
                    settings = ClassIO.ReadClassFile(path, typeof(AppConfig)) as AppConfig;
                }
                else
                {
                    //create new
                    settings = new AppConfig();
                    settings.LoadExtensions();

                    // This loop gives each processor's settings a back-reference to the new
                    // default config. DeserializeExtensionsSettings does the same for settings
                    // read from the file.
                    foreach (var processor in PhotoProcessor.AllProcessors)
                    {
                        processor.Settings.AppConfig = settings;
                    }
                }

            }
            catch (Exception ex)
            {
                // The loop walks to the innermost exception, so the logged message names the
                // underlying cause rather than the wrapper.
                while (ex.InnerException != null)
                    ex = ex.InnerException;

                PhotoLib.ClassIO.WriteLine(null, string.Format("ERROR: {0}", ex.Message), true);
            }

            return settings;
        }

        public void Save()
        {
            // All public read/write members are written through ClassIO under the name
            // AppConfig.xml. Writing includes ExtensionSettingsData, so extension settings are
            // saved as well. CanProcessPhotos is left out because of its XmlIgnore attribute.
            ClassIO.WriteClassFile("AppConfig.xml", this, this.GetType());
        }

        /// <summary>
        /// This flag is not saved. CanProcessPhotos is true when UseTerms is off, whatever the flag
        /// says. When UseTerms is on, it follows the flag. For example, UseTerms true with the flag
        /// false gives false, and UseTerms false gives true.
        /// </summary>
        private bool canProcessPhotos = false;
        [System.Xml.Serialization.XmlIgnore]
        public bool CanProcessPhotos
        {
            get { return !UseTerms || canProcessPhotos; }
            internal set
            {
                canProcessPhotos = value;
                Notify("CanProcessPhotos");
            }
        }

        #region Extensions
        /// <summary>
        /// The serializer reads and writes this string under the element name ExtensionSettings.
        /// The getter builds it from the live processors, and the setter pushes stored settings
        /// into them.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "ExtensionSettings")]
        public string ExtensionSettingsData
        {
            get { return SerializeExtensionsSettings(); }
            set { DeserializeExtensionsSettings(value); }
        }

        private void DeserializeExtensionsSettings(string value)
        {
            // Processors must be registered before stored settings can be matched to them by ID.
            // If none exist yet, the Extensions folder is scanned first.
            if (PhotoProcessor.AllProcessors.Count() == 0)
            {
                LoadExtensions();
            }
            var document = System.Xml.Linq.XElement.Parse(value);
            // Each Extension element must have ID and Type attributes and a Settings child. If any
            // of these is missing, the .Value access throws.
            var extensions = document.Elements("Extension");
            foreach (var eachExtension in extensions)
            {
                // Settings holds the inner XML as escaped text, so Value returns the original
                // serialized settings document, ready to deserialize.
                var settings = eachExtension.Element("Settings").Value;
                var typeName = eachExtension.Attribute("Type").Value;
                var settingsType = System.Type.GetType(typeName);
                var id = eachExtension.Attribute("ID").Value;

                // Entries whose ID matches no registered processor's InternalName are skipped.
                // When IDs repeat, only the first matching processor gets the settings.
                var proc = PhotoProcessor.AllProcessors.FirstOrDefault(p => p.InternalName == id);

                //processor was found
                if (proc != null)
                {
                    //fix settings type
                    settingsType = proc.Settings.GetType();

                    using (var sr = new System.IO.StringReader(settings))
                    {
                        System.Xml.Serialization.XmlSerializer xmlser = new System.Xml.Serialization.XmlSerializer(settingsType);
                        IExtensionSettings s = (IExtensionSettings)xmlser.Deserialize(sr);
                        // The new settings object gets a back-reference to this config before Init
                        // hands it to the processor.
                        s.AppConfig = this;
                        proc.Init(s); //set
                    }
                }
            }
        }

        private string SerializeExtensionsSettings()
        {
            // One Extension element is produced for each registered processor. With no processors,
            // the result is an empty ExtensionData element.
            var settings = PhotoProcessor.AllProcessors.Select(p => p.Settings);

            System.Xml.Linq.XElement document = new System.Xml.Linq.XElement("ExtensionData");

            foreach (var item in settings)
            {
                // The Type attribute is the type's full name without its assembly.
                // DeserializeExtensionsSettings does not rely on it.
                var element = new System.Xml.Linq.XElement("Extension",
                    new System.Xml.Linq.XAttribute("ID", item.ID),
                    new System.Xml.Linq.XAttribute("Type", item.GetType().ToString()));
                using (System.IO.StringWriter sw = new System.IO.StringWriter())
                {

                    System.Xml.Serialization.XmlSerializer xmlser = new System.Xml.Serialization.XmlSerializer(item.GetType());
                    xmlser.Serialize(sw, item);
                    sw.Flush();
                    var data = sw.ToString();

                    // The serialized settings are added as text content, so XElement escapes the
                    // markup. This is why the reader takes the element's Value and deserializes it
                    // a second time.
                    element.Add(new System.Xml.Linq.XElement("Settings", data));
                }
                document.Add(element);
            }

            return document.ToString();
        }

        private void LoadExtensions()
        {
            // The folder searched is "Extensions" beside the entry assembly. If that folder does
            // not exist, GetFiles throws. Inside Load, that exception is caught and logged, and
            // Load returns null.
            string location = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "Extensions");
            ProxyDomain proxy = new ProxyDomain();
            var extDir = new System.IO.DirectoryInfo(location);

            foreach (var fInfo in extDir.GetFiles("*.dll"))
            {
                // Each DLL is loaded through ProxyDomain, and a null result skips that file.
                var assembly = proxy.GetAssembly(fInfo.FullName);

                if (assembly == null)
                {
                    continue;
                }
                // Types are matched by an interface named "IPhotoProcessor". Only the first such
                // exported type in each DLL is considered.
                Type procType = assembly.GetExportedTypes().FirstOrDefault(p => p.GetInterface("IPhotoProcessor") != null);

                if (procType != null && !procType.IsAbstract)
                {
                    // The new instance is not stored here. Abstract types are skipped because they
                    // cannot be created.
                    Activator.CreateInstance(procType);
                }
            }
        }
        #endregion

        /// <summary>
        /// This field is initialized by Load when the class is first used. It is null if Load
        /// failed.
        /// </summary>
        public static AppConfig Settings = Load();

        /// <summary>
        /// Validates changed content
        /// </summary>
        /// <param name="bg"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool Validate(System.Windows.Data.BindingGroup bg, ref string errorMessage)
        {
            //folder to watch
            var folder = bg.GetUserValue<string>(this, "FolderToWatch");
            // Image folder 1 is the only required folder. It is rejected when blank or whitespace.
            if (string.IsNullOrWhiteSpace(folder))
            {
                errorMessage = "Image folder 1 is a required field, please enter";
                return false;
            }
            else if (!System.IO.Directory.Exists(folder))
            {
                // For a missing folder, a Yes/No prompt appears. Yes creates the folder and
                // validation goes on. No fails validation. If CreateDirectory throws, for example
                // on an invalid path, the exception leaves this method.
                if (System.Windows.MessageBox.Show(string.Format("'{0}' doesn't exist, should I create it?", folder), "Image Folder 1 does not exist", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                {
                    System.IO.Directory.CreateDirectory(folder);
                }
                else
                {
                    errorMessage = "Image Folder 1 doesn't exist";
                    return false;
                }
            }

            //folder to watch2
            folder = bg.GetUserValue<string>(this, "FolderToWatch2");
            // The second image folder and the copy folders are optional. A blank or whitespace
            // value passes without any check.
            if (!string.IsNullOrWhiteSpace(folder) && !System.IO.Directory.Exists(folder))
            {
                if (System.Windows.MessageBox.Show(string.Format("'{0}' doesn't exist, should I create it?", folder), "Image Folder 2 does not exist", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                {
                    System.IO.Directory.CreateDirectory(folder);
                }
                else
                {
                    errorMessage = "Image Folder 2 doesn't exist";
                    return false;
                }
            }

            //copy from path 1
            folder = bg.GetUserValue<string>(this, "CopyPath1");
            if (!string.IsNullOrWhiteSpace(folder) && !System.IO.Directory.Exists(folder))
            {
                if (System.Windows.MessageBox.Show(string.Format("'{0}' doesn't exist, should I create it?", folder), "Copy Folder 1 does not exist", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                {
                    System.IO.Directory.CreateDirectory(folder);
                }
                else
                {
                    errorMessage = "Copy Folder 1 does not exist";
                    return false;
                }
            }

            //copy from path 2
            folder = bg.GetUserValue<string>(this, "CopyPath2");
            if (!string.IsNullOrWhiteSpace(folder) && !System.IO.Directory.Exists(folder))
            {
                if (System.Windows.MessageBox.Show(string.Format("'{0}' doesn't exist, should I create it?", folder), "Copy Folder 2 does not exist", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                {
                    System.IO.Directory.CreateDirectory(folder);
                }
                else
                {
                    errorMessage = "Copy Folder 2 does not exist";
                    return false;
                }
            }

            //copy to path 1
            folder = bg.GetUserValue<string>(this, "CopyToPath1");
            // The messages for the copy-to folders reuse the copy-from wording, so errorMessage
            // alone does not tell which of the pair failed.
            if (!string.IsNullOrWhiteSpace(folder) && !System.IO.Directory.Exists(folder))
            {
                if (System.Windows.MessageBox.Show(string.Format("'{0}' doesn't exist, should I create it?", folder), "Copy Folder 1 does not exist", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                {
                    System.IO.Directory.CreateDirectory(folder);
                }
                else
                {
                    errorMessage = "Copy Folder 1 does not exist";
                    return false;
                }
            }

            //copy to path 2
            folder = bg.GetUserValue<string>(this, "CopyToPath2");
            if (!string.IsNullOrWhiteSpace(folder) && !System.IO.Directory.Exists(folder))
            {
                if (System.Windows.MessageBox.Show(string.Format("'{0}' doesn't exist, should I create it?", folder), "Copy Folder 2 does not exist", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                {
                    System.IO.Directory.CreateDirectory(folder);
                }
                else
                {
                    errorMessage = "Copy Folder 2 does not exist";
                    return false;
                }
            }

            // This point is reached only when every non-blank folder exists or was just created.
            return true;
        }




        /// <summary>
        /// Validates all
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool ValidateUntouched(ref string errorMessage)
        {
            // This method always succeeds and never changes errorMessage.
            return true;
        }



        public void ReloadExtensions()
        {
            // The registered processors are cleared before the Extensions folder is scanned again.
            // Nothing here re-applies stored extension settings or sets their AppConfig, unlike
            // Load and the ExtensionSettingsData setter.
            PhotoProcessor.ClearExtensions();
            LoadExtensions();
        }
    }
}
