using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PhotoLib
{
    /// <summary>
    /// Base class of the plug-ins and their registry. A processor registers itself when it is
    /// created, so the program finds every plug-in that AppConfig.LoadExtensions created through
    /// AllProcessors.
    /// </summary>
    public abstract class PhotoProcessor : IPhotoProcessor
    {
        private static readonly List<PhotoProcessor> processors = new List<PhotoProcessor>();
        private static IPhotoDatabase photoDatabase;
        private static IUserInterface userInterface;

        protected PhotoProcessor(string internalName, string displayName)
        {
            InternalName = internalName;
            DisplayName = displayName;
            lock (processors)
                processors.Add(this);
        }

        #region registry

        /// <summary>
        /// A copy of the list, so callers may enumerate it while processors are added or cleared.
        /// </summary>
        public static IEnumerable<PhotoProcessor> AllProcessors
        {
            get
            {
                lock (processors)
                    return processors.ToArray();
            }
        }

        public static void ClearExtensions()
        {
            lock (processors)
                processors.Clear();
        }

        /// <summary>
        /// The processor with this InternalName, or null when none is loaded.
        /// </summary>
        public static PhotoProcessor FindByName(string internalName)
        {
            return AllProcessors.FirstOrDefault(p => p.InternalName == internalName);
        }

        /// <summary>
        /// The registered processor of type T, or null when none is loaded.
        /// </summary>
        public static T Default<T>() where T : PhotoProcessor
        {
            return AllProcessors.OfType<T>().FirstOrDefault();
        }

        public static IPhotoDatabase PhotoDatabase
        {
            get { return photoDatabase; }
        }

        public static void SetPhotoDatabase(IPhotoDatabase database)
        {
            photoDatabase = database;
        }

        /// <summary>
        /// The photo view's processing overlay; null while the view is not loaded.
        /// </summary>
        protected static IUserInterface UserInterface
        {
            get { return userInterface; }
        }

        public static void SetUserInterface(IUserInterface ui)
        {
            userInterface = ui;
        }

        #endregion

        public string InternalName { get; private set; }

        public string DisplayName { get; protected set; }

        /// <summary>
        /// Position among the processors in the photo view.
        /// </summary>
        public int Order { get; protected set; }

        public IExtensionSettings Settings { get; private set; }

        public virtual void Init(IExtensionSettings settings)
        {
            Settings = settings;
        }

        /// <summary>
        /// The processor's tab in the settings dialog; null for none.
        /// </summary>
        public virtual DataTemplate SettingsUI
        {
            get { return null; }
        }

        /// <summary>
        /// The processor's entry on the first tab of the settings dialog; null for none.
        /// </summary>
        public virtual DataTemplate SimpleSettingUI
        {
            get { return null; }
        }

        /// <summary>
        /// The processor's panel beside the photo view; null for none.
        /// </summary>
        public virtual DataTemplate ProcessingUI
        {
            get { return null; }
        }

        /// <summary>
        /// True for a processor that opens a window of its own on the current photo
        /// (OpenEnhanceWindow); the photo view shows a button for it.
        /// </summary>
        public bool HasOwnEnhanceWindow { get; protected set; }

        public IEnumerable<Photo> CurrentPhotoSet { get; set; }

        public virtual void OpenEnhanceWindow()
        {
        }

        public virtual void Pause()
        {
        }

        public virtual void Resume()
        {
        }

        #region hooks

        public virtual void OnMouseMoved()
        {
        }

        public virtual void OnMouseDown()
        {
        }

        public virtual void OnKeyDown()
        {
        }

        public virtual void OnPhotoListLoaded()
        {
        }

        public virtual void OnPhotoListUnloaded()
        {
        }

        #endregion
    }
}
