/*
 * Kiosk main window that switches between a photo list and a send control by fading one out and
 * the other in. Its static constructor registers preview mouse and keyboard handlers, so every
 * PhotoProcessor hears input before any child element handles it. The configuration dialog opens
 * when the window loads, before thumbnails load and file watching and tasks start. It opens again
 * whenever the typed letters contain the configured password. Settings are saved only when the
 * dialog returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using PhotoLib;
using System.Windows.Input;

namespace ElroRioUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Set while the configuration dialog is open, so the password check cannot open a second
        /// one.
        /// </summary>
        bool InConfig = false;

        #region IDE Constructor

        #region constructor
        static MainWindow()
        {
            // Preview events tunnel from the window down, so these class handlers run before any
            // control inside the window sees the input.
            EventManager.RegisterClassHandler(typeof(MainWindow),
                      Mouse.PreviewMouseMoveEvent,
                      new MouseEventHandler(OnGlobalMouseMove));
            EventManager.RegisterClassHandler(typeof(MainWindow),
                  Mouse.PreviewMouseDownEvent,
                  new MouseButtonEventHandler(OnGlobalMouseDown));
            EventManager.RegisterClassHandler(typeof(MainWindow),
                  Keyboard.PreviewKeyDownEvent,
                  new KeyEventHandler(OnKeyDown));
        }

        private static void OnGlobalMouseMove(object sender,
                                      MouseEventArgs e)
        {
            foreach (var x in PhotoProcessor.AllProcessors)
            {
                x.OnMouseMoved();
            }
        }

        private static void OnGlobalMouseDown(object sender,
                                      MouseEventArgs e)
        {
            foreach (var x in PhotoProcessor.AllProcessors)
            {
                x.OnMouseDown();
            }
        }

        private static void OnKeyDown(object sender,
                                      KeyEventArgs e)
        {
            foreach (var x in PhotoProcessor.AllProcessors)
            {
                x.OnKeyDown();
            }
        }
        #endregion constructor

        public MainWindow()
        {
            InitializeComponent();
            ClassIO.CheckDate(DateTime.Now);
            this.MainPhotoList.PhotoSelectedEvent += new PhotoList.PhotoSelectedEventHandler(MainPhotoList_PhotoSelectedEvent);

            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            
            PhotoSendControl.Back += new PhotoSend.BackEventHandler(PhotoSendControl_Back);
            
            this.KeyDown += new KeyEventHandler(MainWindow_KeyDown);

            PhotoSendControl.Prev += new PhotoSend.PrevEventHandler(PhotoSendControl_Prev);
            PhotoSendControl.Next += new PhotoSend.NextEventHandler(PhotoSendControl_Next);
            
            PhotoSendControl.Selected += new PhotoSend.SelectedEventHandler(PhotoSend_PhotoSelectedEvent);
        }
        #endregion IDE Constructor


        void ShowConfig()
        {
            if (AppConfig.Settings != null)
            {
                // Applies the stored button colour before the dialog opens, so its buttons use it.
                System.Windows.Media.Color background = (System.Windows.Media.Color) System.Windows.Media.ColorConverter.ConvertFromString(AppConfig.Settings.ButtonBackColor);
                Application.Current.Resources["ButtonBack"] = new SolidColorBrush(background);
            }
            ElroRioConfig configWindow = new ElroRioConfig();
            if (configWindow.ShowDialog() == true)
            {
                AppConfig.Settings.Save();
            }
            // Runs whether the dialog was accepted or cancelled.
            this.MainPhotoList.SetConfigBasedItems();
        }

        void PhotoSendControl_Prev(object sender)
        {
            MainPhotoList.PreviousPhoto(true);
        }

        void PhotoSendControl_Next(object sender)
        {
            MainPhotoList.NextPhoto(true);
        }

        /// <summary>
        /// Collects single-character key names. Key.A adds "A", while Key.D1 ("D1") is skipped, so
        /// only letters build up. The buffer is cleared only when the password matches.
        /// </summary>
        string keys = "";
        void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (AppConfig.Settings == null) 
                return;
            if (e.Key.ToString().Length == 1)
                keys += e.Key;
            // Case-insensitive, and the password may appear anywhere in the typed letters, so
            // earlier stray keys do not block it.
            if (keys.ToLower().Contains(AppConfig.Settings.Password.ToLower()) && !InConfig)
            {
                keys = "";
                InConfig = true;
                ShowConfig();
                MainPhotoList.Restart();
                InConfig = false;
            }
        }

        void PhotoSendControl_Back(object sender)
        {
            PhotoSendControl.FadeOut();
            MainPhotoList.FadeIn();
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ShowConfig();
            
            this.MainPhotoList.LoadThumbsAsync();
            this.MainPhotoList.StartWatchingFiles();
            this.MainPhotoList.FadeIn();
            this.MainPhotoList.StartTasks();
        }

        void MainPhotoList_PhotoSelectedEvent(object sender, Photo photoSelected)
        {
            if (photoSelected == null)
                return;
            this.MainPhotoList.CurrentPhoto = null;
            // Clearing first makes the property change even when the same photo is selected again.
            this.MainPhotoList.CurrentPhoto = photoSelected;
            this.MainPhotoList.FadeOut();
            this.PhotoSendControl.FadeIn();
        }

        void PhotoSend_PhotoSelectedEvent(object sender, Photo photoSelected)
        {
            if (photoSelected == null)
                return;
            this.MainPhotoList.CurrentPhoto = null;
            this.MainPhotoList.CurrentPhoto = photoSelected;
        }


        protected override Size MeasureOverride(Size availableSize)
        {
            // Keeps the photo list as wide as the window on every measure pass.
            this.MainPhotoList.Width = this.Width;
            return base.MeasureOverride(availableSize);
        }
    }
}
