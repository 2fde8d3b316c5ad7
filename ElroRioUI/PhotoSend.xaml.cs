/*
 * Shows one photo or video at full size, lets the user tint it, moves to neighbouring items by
 * swipe or arrow, and shows progress messages for photo processors. Setting SelectedPhoto goes
 * through OnSelectedPhotoChanged into the CurrentPhoto setter. That setter resets the photo's
 * effect, hands the photo to every processor, loads the image or video, and points a file watcher
 * at the loaded file, so an edit on disk reruns the same setter. Navigation only raises Back, Next
 * or Prev; the listener chooses the next photo. BeginProcessing dims and locks the main window,
 * and only the fade started by EndProcessing restores it.
 */
namespace ElroRioUI
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Resources;
    using PhotoLib;
    using System.Linq;


    public partial class PhotoSend : UserControl, IUserInterface
    {
        /// <summary>
        /// Changes to this property reach the CurrentPhoto setter through OnSelectedPhotoChanged,
        /// but setting CurrentPhoto directly does not update this property.
        /// </summary>
        public static readonly DependencyProperty SelectedPhotoProperty = DependencyProperty.Register("SelectedPhoto", typeof(Photo), typeof(PhotoSend), new UIPropertyMetadata(null, new PropertyChangedCallback(OnSelectedPhotoChanged)));
        /// <summary>
        /// Both storyboards come from the control's resources in the constructor and are retargeted
        /// at the control itself.
        /// </summary>
        Storyboard fadeIn;
        Storyboard fadeOut;

        /// <summary>
        /// Position of the latest TouchDown, relative to this control; TouchUp leaves it set.
        /// </summary>
        protected TouchPoint startTouch = null;
        /// <summary>
        /// Allows one Prev or Next per touch gesture; TouchUp clears it.
        /// </summary>
        protected bool alreadySwiped = false;

        /// <summary>
        /// Horizontal distance, in this control's coordinates, that a touch must travel past its
        /// start to count as a swipe.
        /// </summary>
        private const int SWIPE_SIZE = 100;


        public Photo SelectedPhoto
        {
            get
            {
                return (Photo)GetValue(SelectedPhotoProperty);
            }
            set
            {
                SetValue(SelectedPhotoProperty, value);
            }
        }

        private static void OnSelectedPhotoChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            // Only PhotoSend instances pass the photo on; other owners are ignored.
            PhotoSend selector = d as PhotoSend;
            if (selector != null)
            {
                selector.CurrentPhoto = args.NewValue as Photo;
            }
        }

        /// <summary>
        /// Backing field of CurrentPhoto, separate from the SelectedPhoto dependency property.
        /// </summary>
        private Photo curPhoto;
        public Photo CurrentPhoto
        {
            get
            {
                return curPhoto;
            }
            set
            {
                // DataContext is set before loading, so bindings show the new photo even if
                // loading fails below.
                DataContext = value;
                curPhoto = value;
                if (value != null)
                {
                    curPhoto.CurrentEffect = null;
                }


                // Each processor gets a one-element set holding the new value, including when it
                // is null.
                foreach (IPhotoProcessor processor in PhotoProcessor.AllProcessors)
                {
                    processor.CurrentPhotoSet = new Photo[] { value };
                }

                // A null photo fails at curPhoto.IsVideo, and the catch below leaves DetailImage
                // without a source.
                try
                {
                    if (curPhoto.IsVideo)
                    {
                        DetailImage.Visibility = System.Windows.Visibility.Hidden;
                        DetailVideo.Visibility = System.Windows.Visibility.Visible;

                        // Videos always play from FullPath; the performance image setting applies
                        // only to stills.
                        DetailVideo.Source = new Uri(curPhoto.FullPath);
                    }
                    else
                    {
                        DetailVideo.Visibility = System.Windows.Visibility.Hidden;
                        // The old animated source and image are cleared first, so a previous GIF
                        // doesn't keep playing behind the new photo.
                        ImageBehavior.SetAnimatedSource(DetailImage, null);
                        DetailImage.Source = null;
                        // With UsePerformance on, the smaller PerfImage is shown and watched
                        // instead of the full file.
                        string fileToLoad = AppConfig.Settings.UsePerformance ? curPhoto.PerfImage : curPhoto.FullPath;

                        // The watcher covers only the file being shown: its folder as Path and its
                        // exact name as Filter.
                        changedWatcher.Path = System.IO.Path.GetDirectoryName(fileToLoad);
                        changedWatcher.Filter = System.IO.Path.GetFileName(fileToLoad);
                        changedWatcher.EnableRaisingEvents = true;

                        // The test uses FullPath, lower-cased, and checks for "gif" with no dot;
                        // non-GIFs load through ImageHelper.GetClone, GIFs straight from their
                        // URI.
                        if (!curPhoto.FullPath.ToLower().EndsWith("gif"))
                        {

                            DetailImage.Source = value == null ? null : ImageHelper.GetClone(fileToLoad);
                        }
                        else
                        {
                            DetailImage.Source = value == null ? null : new System.Windows.Media.Imaging.BitmapImage(new Uri(fileToLoad));
                        }


                        // Only GIFs are handed to ImageBehavior, which animates their frames.
                        if (curPhoto.FullPath.ToLower().EndsWith("gif"))
                        {
                            ImageBehavior.SetAnimatedSource(DetailImage, DetailImage.Source);
                        }

                        DetailImage.Visibility = System.Windows.Visibility.Visible;

                    }
                }
                catch
                {
                    // couldn't load the image
                    DetailImage.Source = null;
                }
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// FileSystemWatcher raises Changed on a worker thread, hence the Dispatcher hop in its
        /// handler.
        /// </summary>
        System.IO.FileSystemWatcher changedWatcher = new System.IO.FileSystemWatcher();
        private void changedWatcher_Changed(object sender, System.IO.FileSystemEventArgs e)
        {
            // need to force a reload
            this.Dispatcher.Invoke(new Action(() =>
                {
                    // Reassigning the same photo reruns the whole setter: the effect is reset, the
                    // file is reloaded and the watcher re-armed, and then Selected reports the
                    // same photo.
                    lock (this)
                    {
                        CurrentPhoto = curPhoto;
                    }
                    this.Selected(this, curPhoto);
                }));
        }

        private string currentVideo;
        public string CurrentVideo
        {
            get
            {
                return currentVideo;
            }
            set
            {

            }
        }

        /// <summary>
        /// Each event starts with an empty delegate, so raising it with no subscribers never
        /// throws.
        /// </summary>
        public event BackEventHandler Back = delegate { };
        public event NextEventHandler Next = delegate { };
        public event PrevEventHandler Prev = delegate { };
        public event SelectedEventHandler Selected = delegate { };

        public PhotoSend()
        {
            // Must run first: the named elements and resources used below exist only afterwards.
            this.InitializeComponent();

            fadeIn = (Storyboard)Resources["FadeIn"];
            Storyboard.SetTarget(fadeIn, this);
            changedWatcher.Changed += new System.IO.FileSystemEventHandler(changedWatcher_Changed);
            fadeIn.Completed += new EventHandler(fadeIn_Completed);

            fadeOut = (Storyboard)Resources["FadeOut"];
            Storyboard.SetTarget(fadeOut, this);
            fadeOut.Completed += new EventHandler(fadeOut_Completed);

            // The control starts hidden and nearly transparent until FadeIn is called.
            this.Opacity = 0.01;
            this.Visibility = System.Windows.Visibility.Hidden;

            BackImage.MouseDown += new MouseButtonEventHandler(BackImage_MouseDown);
            buttonBW.Click += new RoutedEventHandler(buttonBW_Click);
            buttonSepia.Click += new RoutedEventHandler(buttonSepia_Click);
            buttonColor.Click += new RoutedEventHandler(buttonColor_Click);

            hyperlinkTerms.Click += new RoutedEventHandler(hyperlinkTerms_Click);
            hyperlinkTerms.Style = (Style)FindResource("LimelightHyper");

            NextImage.MouseDown += new MouseButtonEventHandler(NextImage_MouseDown);
            PrevImage.MouseDown += new MouseButtonEventHandler(PrevImage_MouseDown);

            this.Loaded += new RoutedEventHandler(PhotoSend_Loaded);
            this.Unloaded += new RoutedEventHandler(PhotoSend_Unloaded);

            // agreeBox follows AppConfig.Settings.UseTerms: true makes it Visible, false
            // Collapsed.
            agreeBox.SetBinding(Grid.VisibilityProperty, new Binding()
            {
                Source = AppConfig.Settings,
                Path = new PropertyPath("UseTerms"),
                Converter = new System.Windows.Controls.BooleanToVisibilityConverter()
            });
            checkBoxAgree.Checked += new RoutedEventHandler(checkBoxAgree_Checked);
            checkBoxAgree.Unchecked += new RoutedEventHandler(checkBoxAgree_Unchecked);

            // Copies the checkbox's initial state into settings; IsChecked must not be null here,
            // or .Value throws.
            AppConfig.Settings.CanProcessPhotos = checkBoxAgree.IsChecked.Value;

            // Only processors with their own enhance window get a button in this list.
            xExternalWindowProviders.ItemsSource = PhotoProcessor.AllProcessors.Where(p => p.HasOwnEnhanceWindow);
            xExtensions.ItemTemplateSelector = new ExtensionUITemplateSelector();

            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(PhotoSend_IsVisibleChanged);

            this.TouchDown += new EventHandler<System.Windows.Input.TouchEventArgs>(PhotoSend_TouchDown);
            this.TouchMove += new EventHandler<System.Windows.Input.TouchEventArgs>(PhotoSend_TouchMove);
            this.TouchUp += new EventHandler<System.Windows.Input.TouchEventArgs>(PhotoSend_TouchUp);

            // Manual means unloading the element does not itself change the media state.
            DetailVideo.UnloadedBehavior = MediaState.Manual;
            DetailVideo.MediaEnded += new RoutedEventHandler(DetailVideo_MediaEnded);
        }

        void DetailVideo_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Restarting at one second instead of zero loops the video endlessly.
            DetailVideo.Position = new TimeSpan(0, 0, 1);
            DetailVideo.Play();
        }

        void PhotoSend_TouchUp(object sender, System.Windows.Input.TouchEventArgs e)
        {
            alreadySwiped = false;
        }

        void PhotoSend_TouchMove(object sender, System.Windows.Input.TouchEventArgs e)
        {

            // Example: a touch that starts at X 300 raises Prev once it passes 401 and Next once
            // it falls below 199; both tests run on each move, but one position can't satisfy
            // both.
            if (!alreadySwiped)
            {
                TouchPoint endTouch = e.GetTouchPoint(this);

                if (startTouch != null)
                {
                    if (endTouch.Position.X > startTouch.Position.X + PhotoSend.SWIPE_SIZE)
                    {
                        // The old photo is unbound before the listener is asked for the previous
                        // item.
                        this.DataContext = null;
                        Prev(this);
                        alreadySwiped = true;
                    }
                }

                if (startTouch != null)
                {
                    if (endTouch.Position.X < (startTouch.Position.X - PhotoSend.SWIPE_SIZE))
                    {
                        this.DataContext = null;
                        Next(this);
                        alreadySwiped = true;
                    }
                }
            }

            // Every move is marked handled, including moves after a swipe has fired.
            e.Handled = true;
        }

        void PhotoSend_TouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            startTouch = e.GetTouchPoint(this);
        }

        void PhotoSend_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // On becoming hidden, plugins are asked to clear their values.
            if (!(bool)e.NewValue)
            {
                PluginHostHelper.RaiseClearValues();
            }

        }
        void checkBoxAgree_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            AppConfig.Settings.CanProcessPhotos = false;
        }

        void checkBoxAgree_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            AppConfig.Settings.CanProcessPhotos = true;
        }

        void PhotoSend_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The extension list holds processors that supply a ProcessingUI, ordered by Order;
            // ExtensionUITemplateSelector renders each with that template.
            xExtensions.ItemsSource = PhotoProcessor.AllProcessors.Where(p => p.ProcessingUI != null).OrderBy(p => p.Order);

            // The control stays registered with PhotoProcessor only from Loaded until Unloaded.
            PhotoProcessor.SetUserInterface(this);
        }
        void PhotoSend_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            PhotoProcessor.SetUserInterface(null);
        }

        void PrevImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DataContext = null;
            Prev(this);
        }

        void NextImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DataContext = null;
            Next(this);
        }

        /// <summary>
        /// A button of xExternalWindowProviders: opens its processor's own window on the photo.
        /// </summary>
        void OnExternalWindowClick(object sender, RoutedEventArgs e)
        {
            ((sender as Button).DataContext as PhotoProcessor).OpenEnhanceWindow();
        }

        public void Clear()
        {
            // Only the displayed effect is removed; the photo's CurrentEffect keeps its value.
            DetailImage.Effect = null;
        }

        void hyperlinkTerms_Click(object sender, RoutedEventArgs e)
        {

            AgreementWindow dlg = new AgreementWindow();
            dlg.Show();
        }

        void buttonColor_Click(object sender, RoutedEventArgs e)
        {
            DetailImage.Effect = null;
            // Recording noEffect's name keeps the photo's stored effect in step with the now plain
            // image.
            CurrentPhoto.CurrentEffect = noEffect.Name;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Example: a 1920 by 1080 constraint gives bounds of 1370 by 880.
            int maxWidth = (int)constraint.Width - 550; // magic margin constant
            int maxHeight = (int)constraint.Height - 200;

            int rotate = AppConfig.Settings.GetRotation(CurrentPhoto);


            // need this because the properties don't set until after the resize due to the animation
            if (DetailImage.Source != null)
            {
                int width = (int)DetailImage.Source.Width;
                int height = (int)DetailImage.Source.Height;
        
                    // For rotated photos, width and height are passed swapped, so the image's
                    // height is fitted against maxWidth.
                    if (rotate == 0)
                    {
                        ImageHelper.AspectResize(ref width, ref height, maxWidth, maxHeight);
                    }
                    else
                    {
                        ImageHelper.AspectResize(ref height, ref width, maxWidth, maxHeight);
                    }
            }
            // already been resized
            return base.MeasureOverride(constraint);
        }

        void buttonSepia_Click(object sender, RoutedEventArgs e)
        {
            // The sepia shader is applied to the image, and its name is stored on the photo.
            DetailImage.Effect = sepiaEffect.Effect;
            CurrentPhoto.CurrentEffect = sepiaEffect.Name;
        }

        void buttonBW_Click(object sender, RoutedEventArgs e)
        {
            // Same as sepia, with the black-and-white effect.
            DetailImage.Effect = bwEffect.Effect;
            CurrentPhoto.CurrentEffect = bwEffect.Name;
        }

        void BackImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The effect is removed before Back is raised.
            Clear();
            Back(this);
        }

        public void FadeIn()
        {
            // Must turn visible before the fade starts, or the animation runs on a hidden control.
            Visibility = Visibility.Visible;
            fadeIn.Begin();
        }

        public void FadeOut()
        {
            fadeOut.Begin();
        }

        void fadeIn_Completed(object sender, EventArgs e)
        {
            // Stop drops the storyboard's value, so Opacity is then set locally to hold the
            // faded-in state.
            fadeIn.Stop();
            Opacity = 1.0;
        }

        void fadeOut_Completed(object sender, EventArgs e)
        {
            // After Stop, the final state is set locally, and the photo and image are released.
            fadeOut.Stop();
            Opacity = 0.0;
            this.Visibility = Visibility.Hidden;
            this.DataContext = null;
            DetailImage.Source = null;
        }

        private StackPanel extensionsContainer;
        private void OnExtensionContainerLoaded(object sender, RoutedEventArgs e)
        {
            // Every child gets a 10-unit bottom margin except the last, which gets none; three
            // children give 10, 10, 0, and an empty panel changes nothing.
            extensionsContainer = sender as StackPanel;
            FrameworkElement last = null;
            foreach (FrameworkElement child in extensionsContainer.Children)
            {
                child.Margin = new Thickness(0, 0, 0, 10);
                last = child;
            }
            if (last != null)
            {
                last.Margin = new Thickness(0);
            }
        }

        public void BeginProcessing(string message1, string message2)
        {
            // The main window stays dimmed and ignores input until the fade started by
            // EndProcessing completes.
            Application.Current.MainWindow.Opacity = 0.4;
            Application.Current.MainWindow.IsHitTestVisible = false;

            System.Windows.Media.Animation.DoubleAnimation anim = new System.Windows.Media.Animation.DoubleAnimation()
            {
                To = 1.0,
                Duration = new Duration(TimeSpan.FromSeconds(1.0))
            };

            xMessageText.Text = message1;
            xMessageText2.Text = message2;

            // Passing null removes any running fade, so the new one starts from the border's base
            // opacity.
            xMessageBorder.BeginAnimation(Border.OpacityProperty, null);
            xMessageBorder.BeginAnimation(Border.OpacityProperty, anim);
        }

        public void EndProcessing(string message1, string message2)
        {
            // A blank first message keeps the text already shown; the second is always replaced.
            if (!string.IsNullOrWhiteSpace(message1)) xMessageText.Text = message1;
            xMessageText2.Text = message2;

            System.Windows.Media.Animation.DoubleAnimation anim = new System.Windows.Media.Animation.DoubleAnimation()
            {
                To = 0.0,
                Duration = new Duration(TimeSpan.FromSeconds(0.5))
            };
            // Only this fade-out's completion restores the main window and clears both texts.
            anim.Completed += new EventHandler(endAnimation_Completed);

            xMessageBorder.BeginAnimation(Border.OpacityProperty, null);
            xMessageBorder.BeginAnimation(Border.OpacityProperty, anim);

        }

        void endAnimation_Completed(object sender, EventArgs e)
        {
            xMessageText.Text = "";
            xMessageText2.Text = "";

            Application.Current.MainWindow.Opacity = 1;
            Application.Current.MainWindow.IsHitTestVisible = true;
        }

        /// <summary>
        /// Signatures for the navigation and selection events raised above.
        /// </summary>
        public delegate void BackEventHandler(object sender);

        public delegate void NextEventHandler(object sender);

        public delegate void PrevEventHandler(object sender);

        /// <summary>
        /// The photo is the one being shown, as passed after a reload.
        /// </summary>
        public delegate void SelectedEventHandler(object sender, Photo photo);

        /// <summary>
        /// One instance of each effect per control; its Effect goes on DetailImage, and its Name
        /// goes on the photo.
        /// </summary>
        EffectSepia sepiaEffect = new EffectSepia();
        EffectBlackAndWhite bwEffect = new EffectBlackAndWhite();
        EffectNone noEffect = new EffectNone();
    }

    /// <summary>
    /// Lets each processor in the extension list render with its own ProcessingUI template.
    /// </summary>
    class ExtensionUITemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            
            // Items that aren't PhotoProcessor make this line throw.
            return (item as PhotoProcessor).ProcessingUI;
        }
    }
}
