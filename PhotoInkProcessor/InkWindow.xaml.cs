/*
 * Lets the user mark up a photo in a dialog with ink, highlighter, point erasing, spray dots and
 * PNG stickers, then writes the result to a new numbered file beside the original. The constructor
 * reads InkSettings to show or hide the ink tools and lists the PNGs from the sticker folder.
 * Picking a sticker shows a movable, resizable, turnable frame on DesignerCanvas, and that frame's
 * size, limits and angle live in the shared ConstraintInfo ci. Picking another sticker or saving
 * stamps the framed sticker onto tattooCanvas as an Image, but only if a press on DesignerCanvas
 * set didMove. OnSave copies strokes, spray rectangles and stamped images onto a fresh InkCanvas
 * and passes it to ProcessPhotoWithOverlay. It closes with DialogResult true once the photo
 * database reports the new path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using PhotoLib;
using System.Collections.ObjectModel;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;

namespace PhotoInkProcessor
{
    public partial class InkWindow : Window
    {
        /// <summary>
        /// Both events start with an empty delegate, so raising them needs no null check.
        /// </summary>
        public event EventHandler LayoutComplete = delegate { };
        public event EventHandler LayoutInvalid = delegate { };
        /// <summary>
        /// Shared with DesignerCanvas through its Tag; the frame handlers change its sizes and
        /// Angle, and saveTattooToCanvas reads Angle when stamping.
        /// </summary>
        ConstraintInfo ci = new ConstraintInfo();
        /// <summary>
        /// Set by OnSave and read later by IsNewPhotoInDatabase from the wait callback, so it must
        /// hold the final path before the wait starts.
        /// </summary>
        string strNewFileName = "";
        /// <summary>
        /// Pixel size of the selected sticker, read after its resolution is forced to 96 dpi; used
        /// as the frame's starting size.
        /// </summary>
        double tattooHeight, tattooWidth;
        int picStartX;
        int picStartY;
        Photo curTattooPhoto;
        /// <summary>
        /// Set by any press on DesignerCanvas and cleared when a new sticker is picked, so a
        /// sticker that was only selected and never touched is not stamped.
        /// </summary>
        bool didMove;
        PhotoProcessor slideShowProcessor = PhotoProcessor.FindByName("FENRIMEX.SlideShow");
        /// <summary>
        /// Exists only from spray selection or a press until mouse up, which nulls it; each press
        /// therefore builds a spray from the current width and colour.
        /// </summary>
        Spray spray;
        /// <summary>
        /// True from a press made in EraseByPoint mode until release; MouseMove removes spray dots
        /// only while it is set.
        /// </summary>
        bool isErasing;
        const int MinFrameSize = 10;

        /// <summary>
        /// Holds one Photo per PNG in the sticker folder and is bound to listViewImages.
        /// </summary>
        ObservableCollection<Photo> images = new ObservableCollection<Photo>();

        // Constructor.
        public InkWindow()
        {
            // InitializeComponent should appear in any classes that derive from Window.
            InitializeComponent();

            DesignerCanvas.Tag = ci;
            ci.ConfineSize = true;
            // Marks the frame selected through the attached Selector.IsSelected property; the
            // canvas itself stays collapsed until a sticker is placed.
            layoutRect.SetValue(Selector.IsSelectedProperty, true);
            DesignerCanvas.Visibility = Visibility.Collapsed;

            // Add ink colors, so that these colors can be selected for drawing.
            SolidColorBrush[] penColors = { Brushes.White, Brushes.Gray, Brushes.Black, Brushes.Orange, Brushes.Yellow, 
                        Brushes.Pink, Brushes.Red, Brushes.YellowGreen, Brushes.LightGreen, Brushes.Green, Brushes.LightBlue, 
                        Brushes.Blue, Brushes.Beige, Brushes.Chocolate, Brushes.Indigo, Brushes.Magenta };
            xColors.ItemsSource = penColors;

            // Add ink widths, so that these widths can be selected for drawing.
            xPens.ItemsSource = new double[] { 3, 5, 10, 20, 25 };

            // Loaded picks defaults by index from the lists above: widths entry 1 (5) and colours
            // entry 0 (White), so reordering either array changes the defaults.
            this.Loaded += new RoutedEventHandler(InkWindow_Loaded);

            if (slideShowProcessor != null)
            {
                // Paused while the dialog is open; OnCancel and the save completion resume it.
                slideShowProcessor.Pause();
            }

            InkSettings settings = PhotoProcessor.Default<InkProcessor>().Settings as InkSettings;

            if (!settings.EnableInk)
            {
                xButtons.Visibility = Visibility.Collapsed;
                xInkCanvas.Visibility = Visibility.Collapsed;
                groupBoxPens.Visibility = Visibility.Collapsed;
                groupBoxColors.Visibility = Visibility.Collapsed;
            }
            else
            {
                xButtons.Visibility = Visibility.Visible;
                xInkCanvas.Visibility = Visibility.Visible;
                groupBoxPens.Visibility = Visibility.Visible;
                groupBoxColors.Visibility = Visibility.Visible;

                // Preview events tunnel, so these handlers see each press before the InkCanvas
                // acts on it.
                xInkCanvas.PreviewMouseDown += new MouseButtonEventHandler(xInkCanvas_MouseDown);
                xInkCanvas.PreviewMouseUp += new MouseButtonEventHandler(xInkCanvas_MouseUp);
                xInkCanvas.PreviewMouseMove += new MouseEventHandler(xInkCanvas_MouseMove);
            }


            if (settings.EnableTattoo)
            {

                var fileList = System.IO.Directory.GetFiles(settings.TattooFolder);

                foreach (string path in fileList)
                {
                    Photo p = new Photo();
                    p.FullPath = path;
                    p.FileTimeStamp = System.IO.File.GetLastWriteTime(path);
                    ClassIO.CheckDate(p.FileTimeStamp);
                    // The extension is lowercased, so ".PNG" and ".png" both pass; other files
                    // have their timestamp read but are not listed.
                    string ext = System.IO.Path.GetExtension(path).ToLower();
                    if (ext == ".png")
                    {
                        p.GetDetailImageForPerformanceMode(settings.AppConfig);
                        images.Add(p);
                    }
                }

                DesignerCanvas.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(DesignerCanvas_PreviewMouseDown);
                listViewImages.ItemsSource = images;
                listViewImages.SelectionChanged += new SelectionChangedEventHandler(listViewImages_SelectionChanged);
                ScrollViewerImages.PanningMode = PanningMode.VerticalOnly;

                
            }
            else
            {
                ScrollViewerImages.Visibility = Visibility.Collapsed;
            }
           
        }

        private void DesignerCanvas_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            didMove = true;
        }

        /// <summary>
        /// Moves the sticker frame on DesignerCanvas. The drag comes in the frame's turned axes,
        /// so it is turned back into the canvas's.
        /// </summary>
        private void OnFrameMove(object sender, DragDeltaEventArgs e)
        {
            // Example: if the transform is a 90° rotation, a drag of (10, 0) along the frame maps
            // to (0, 10) on the canvas.
            Point delta = layoutRect.RenderTransform.Transform(new Point(e.HorizontalChange, e.VerticalChange));
            Canvas.SetLeft(layoutRect, Canvas.GetLeft(layoutRect) + delta.X);
            Canvas.SetTop(layoutRect, Canvas.GetTop(layoutRect) + delta.Y);
        }

        /// <summary>
        /// Sizes the frame from its bottom-right corner; ci keeps it within the photo area.
        /// </summary>
        private void OnFrameResize(object sender, DragDeltaEventArgs e)
        {
            // The change is truncated to int, so a drag of 2.7 adds 2; a width of 12 dragged by -5
            // becomes Max(10, 7) = 10.
            ci.HorizontalSize = Math.Max(MinFrameSize, ci.HorizontalSize + (int)e.HorizontalChange);
            ci.VerticalSize = Math.Max(MinFrameSize, ci.VerticalSize + (int)e.VerticalChange);
        }

        /// <summary>
        /// Turns the frame about its top-left corner so that its top edge points at the mouse.
        /// </summary>
        private void OnFrameTurn(object sender, DragDeltaEventArgs e)
        {
            Point mouse = Mouse.GetPosition(DesignerCanvas);
            // Atan2 gives the angle in radians from the frame's top-left to the mouse, converted
            // to degrees in -180..180; with Y growing downward, a mouse 100 right and 100 below
            // gives 45°, a clockwise turn.
            ci.Angle = Math.Atan2(mouse.Y - Canvas.GetTop(layoutRect), mouse.X - Canvas.GetLeft(layoutRect)) * 180 / Math.PI;
        }

        private void listViewImages_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Runs before curTattooPhoto is replaced, so the sticker being stamped is the one
            // leaving the frame.
            saveTattooToCanvas();
            didMove = false;
            curTattooPhoto = listViewImages.SelectedItem as Photo;
            if (curTattooPhoto == null)
            {
                return;
            }
            PlaceTattoo();
        }

        private void saveTattooToCanvas()
        {
            if (curTattooPhoto != null && didMove)
            {
                // Reloads the file and stretches it to the frame's current rendered size; a
                // RotateTransform with no centre turns about the top-left, matching how
                // OnFrameTurn turns the frame.
                BitmapImage bmi = new BitmapImage(new Uri(curTattooPhoto.FullPath));

                Image newImage = new Image();
                newImage.Source = bmi;
                newImage.Width = layoutRectVisual.ActualWidth;
                newImage.Height = layoutRectVisual.ActualHeight;
                newImage.RenderTransform = new RotateTransform(ci.Angle);

                var point = layoutRectVisual.TranslatePoint(new Point(0, 0), photoGrid);

                Canvas.SetLeft(newImage, point.X);
                Canvas.SetTop(newImage, point.Y);

                tattooCanvas.Children.Add(newImage);
            }
        }

        private void PlaceTattoo()
        {
            if (curTattooPhoto == null)
            {
                return;
            }

            // SetResolution(96, 96) makes the WPF bitmap's size in device-independent units equal
            // its pixel count; the System.Drawing image is disposed once its size has been read.
            var img = System.Drawing.Image.FromFile(curTattooPhoto.FullPath) as System.Drawing.Bitmap;
            img.SetResolution(96, 96);

            layoutRectVisual.Source = ImageHelper.ToWpfBitmap(img);

            tattooHeight = img.Height;
            tattooWidth = img.Width;

            img.Dispose();

            // The frame starts at photoGrid's top-left in window coordinates, capped at the grid's
            // size and sized to the image; a 300×200 PNG on an 800×600 grid starts as a 300×200
            // frame.
            Point pt = photoGrid.TranslatePoint(new Point(0, 0), this);
            picStartX = (int)pt.X;
            picStartY = (int)pt.Y;

            Canvas.SetLeft(layoutRect, picStartX);
            Canvas.SetTop(layoutRect, picStartY);
            ci.ConfineSize = true;
            ci.MaxHorizontalSize = (int)photoGrid.ActualWidth;
            ci.MaxVerticalSize = (int)photoGrid.ActualHeight;
            ci.HorizontalSize = (int)tattooWidth;
            ci.VerticalSize = (int)tattooHeight;

            DesignerCanvas.Tag = ci;
            DesignerCanvas.Visibility = Visibility.Visible;
        }

        private void Image_Initialized(object sender, EventArgs e)
        {
            Image img = sender as Image;

            Photo p = img.Tag as Photo;
            // Tries the thumbnail up to five times and stops at the first non-null result; after
            // five failures Source stays null.
            for (int i = 0; i < 5; i++)
            {
                img.Source = ImageHelper.GetThumbnailClonePNG(p.FullPath, 100, 100);
                if (img.Source != null)
                {
                    break;
                }
            }
            
        }

        /// <summary>
        /// Erase sprayed dots under the mouse.
        /// </summary>
        private void xInkCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (isErasing)
            {
                Point mousePoint = Mouse.GetPosition(xInkCanvas);
                // A 16×16 square centred on the mouse; a dot is removed only when its top-left
                // corner lies inside it, and ToArray collects the matches first so Children is not
                // changed while it is being enumerated.
                Rect rcErase = new Rect(mousePoint.X - 8, mousePoint.Y - 8, 16, 16);
                foreach (Rectangle r in xInkCanvas.Children.Cast<Rectangle>().Where(q =>
                    {
                        Point pt = new Point(InkCanvas.GetLeft(q), InkCanvas.GetTop(q));
                        return rcErase.Contains(pt);
                    }).ToArray())
                {
                    xInkCanvas.Children.Remove(r);
                }
            }
        }

        private void InkWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Rotate wrt selected photo.
            Photo photo = this.DataContext as Photo;
            // Photo and ink canvas get the same LayoutTransform so strokes stay aligned with the
            // turned image; DataContext must already be a Photo when Loaded fires.
            int rotation = PhotoProcessor.Default<InkProcessor>().Settings.GetRotation(photo);
            xPhoto.Source = ImageHelper.GetClone(photo.FullPath);
            if (rotation != 0)
            {
                xPhoto.LayoutTransform = new RotateTransform() { Angle = rotation };
                xPhoto.RenderTransformOrigin = new Point(0.5, 0.5);
                xInkCanvas.LayoutTransform = new RotateTransform() { Angle = rotation };
                xInkCanvas.RenderTransformOrigin = new Point(0.5, 0.5);
            }

            // Select 5 pt drawing.
            if (xPens.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                RadioButton btn = FindVisualChild<RadioButton>(xPens.ItemContainerGenerator.ContainerFromIndex(1) as ContentPresenter);
                if (btn != null)
                {
                    btn.IsChecked = true;
                }
            }

            // Select white ink color.
            if (xColors.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                RadioButton btn = FindVisualChild<RadioButton>(xColors.ItemContainerGenerator.ContainerFromIndex(0) as ContentPresenter);
                if (btn != null)
                {
                    btn.IsChecked = true;
                }
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            if (slideShowProcessor != null)
            {
                slideShowProcessor.Resume();
            }
            // Setting DialogResult closes the modal dialog and returns false to ShowDialog.
            DialogResult = false;
        }

        private void OnColorChanged(object sender, RoutedEventArgs e)
        {
            // The colour comes from the button's Background, which must be a SolidColorBrush;
            // picking a colour also leaves eraser mode, and the live spray gets its own clone of
            // the brush.
            SolidColorBrush br = (sender as RadioButton).Background as SolidColorBrush;
            xDrawingAttr.Color = br.Color;
            if (xInkCanvas.EditingMode == InkCanvasEditingMode.EraseByPoint)
            {
                xInkCanvas.EditingMode = InkCanvasEditingMode.Ink;
            }
            if (spray != null)
            {
                spray.Brush = br.Clone();
            }
        }

        private void OnSelectPen(object sender, RoutedEventArgs e)
        {
            xInkCanvas.EditingMode = InkCanvasEditingMode.Ink;
            xDrawingAttr.IsHighlighter = false;
        }

        private void OnSelectHighlighter(object sender, RoutedEventArgs e)
        {
            xInkCanvas.EditingMode = InkCanvasEditingMode.Ink;
            xDrawingAttr.IsHighlighter = true;
        }

        private void OnSelectEraser(object sender, RoutedEventArgs e)
        {
            xInkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
        }

        private void OnSave(object sender, RoutedEventArgs e)
        {
            // Stamps the sticker still in the frame so it is included in the copy below.
            saveTattooToCanvas();
            // Disable buttons.
            xButtons.IsEnabled = false;
            xPens.IsEnabled = false;
            xColors.IsEnabled = false;

            xWheel.Visibility = Visibility.Visible;
            ((Storyboard)this.Resources["wheelAnim"]).Begin();
            // Generate a new file name with "_i" suffix.
            Photo photo = this.DataContext as Photo;
            string oldName = photo.FullPath;
            string dir = System.IO.Path.GetDirectoryName(oldName);
            string name = System.IO.Path.GetFileNameWithoutExtension(oldName);
            string ext = System.IO.Path.GetExtension(oldName);
            strNewFileName = "";
            // Counts up from 1 until a name is free: with photo_1.jpg already present, photo.jpg
            // saves as photo_2.jpg, keeping the extension.
            for (int i = 1; ; i++)
            {
                strNewFileName = String.Format("{0}_{1}", name, i);
                strNewFileName = System.IO.Path.Combine(dir, strNewFileName);
                strNewFileName = strNewFileName + ext;
                if (!System.IO.File.Exists(strNewFileName))
                {
                    break;
                }
            }

            // Sized to the displayed photo; the strokes are cloned so the on-screen canvas is left
            // untouched.
            InkCanvas inkCanvas = new InkCanvas()
            {
                Width = xPhoto.ActualWidth,
                Height = xPhoto.ActualHeight,
                Background = Brushes.Transparent,
                Strokes = xInkCanvas.Strokes.Clone()
            };

            // For each connected rectangle, cast the Shape to a rectangle, copy it into a new
            // rectangle, and add it to the ink canvas we created.

            foreach(Rectangle r in xInkCanvas.Children.OfType<Rectangle>())
            {
                // Only size, Stroke and position carry over to each copied spray dot, and the
                // copies ignore hit testing.
                Rectangle r2 = new Rectangle()
                {
                    Width = r.Width,
                    Height = r.Height,
                    Stroke = r.Stroke.Clone(),
                    IsHitTestVisible = false
                };

                InkCanvas.SetLeft(r2, InkCanvas.GetLeft(r));
                InkCanvas.SetTop(r2, InkCanvas.GetTop(r));

                inkCanvas.Children.Add(r2);
            }

            // Add all connected images to an ink canvas.
            foreach (Image img in tattooCanvas.Children.OfType<Image>())
            {
                // The copies share Source and RenderTransform objects with the stamped images
                // rather than cloning them.
                var img2 = new Image()
                {
                    Width = img.Width,
                    Height = img.Height,
                    RenderTransform = img.RenderTransform,
                    Source = img.Source
                };

                // Each image's Canvas position on tattooCanvas becomes its InkCanvas position on
                // the new canvas.
                InkCanvas.SetLeft(img2, Canvas.GetLeft(img));
                InkCanvas.SetTop(img2, Canvas.GetTop(img));

                inkCanvas.Children.Add(img2);
            }

            IAppConfig config = PhotoProcessor.Default<InkProcessor>().Settings.AppConfig;

            // Select the newly added photo in the viewer: the path is recorded before the file
            // exists, so the viewer selects the copy when its watcher adds it.
            PhotoProcessor.PhotoDatabase.SelectNewlyAddedPhoto(strNewFileName);

            // Save the ink canvas to the image file.
            photo.ProcessPhotoWithOverlay(config, inkCanvas, strNewFileName, true);

            // Closing waits until the viewer's database knows the new file.
            // BeginInvoke runs the closing work on the window's thread, where DialogResult is set.
            Utilities.WaitUntilCondition(IsNewPhotoInDatabase, () =>
            {
                Dispatcher.BeginInvoke(new Action(() => 
                {
                    if (slideShowProcessor != null)
                    {
                        slideShowProcessor.Resume();
                    }
                    DialogResult = true;
                }));
            });
        }

        private bool IsNewPhotoInDatabase()
        {
            // Polled by WaitUntilCondition; becomes true once the database holds a photo at the
            // path chosen in OnSave.
            return PhotoProcessor.PhotoDatabase.HasPhotoWithPath(strNewFileName);
        }

        private void OnClear(object sender, RoutedEventArgs e)
        {
            // Clears strokes, spray dots and stamped stickers; a sticker still in the frame is not
            // affected.
            xInkCanvas.Strokes.Clear();
            xInkCanvas.Children.Clear();
            tattooCanvas.Children.Clear();
        }

        private void OnSelectPenSize(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the boxed width from the xPens list, so the unboxing
            // cast needs a double; the spray radius takes the truncated int.
            double size = (double)(sender as RadioButton).DataContext;
            xDrawingAttr.Height = size; // just change the height/width instead of replacing the attribute
            xDrawingAttr.Width = size; // for performance reasons

            if (xInkCanvas.EditingMode == InkCanvasEditingMode.EraseByPoint)
            {
                xInkCanvas.EditingMode = InkCanvasEditingMode.Ink;
            }


            if (spray != null)
            {
                spray.Radius = (int)size;
            }

        }

        // Returns the first child T in the visual tree a dependancy object.
        public static T FindVisualChild<T>(DependencyObject depObj) where T : DependencyObject
        {
            // Searches depth-first, testing each child before descending into it, and returns the
            // first match; a null input or no match gives null.
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        return (T)child;
                    }
                    T childItem = FindVisualChild<T>(child);
                    if (childItem != null)
                        return childItem;
                }
            }
            return null;
        }

        private void CreateSpray()
        {
            // The radius comes from the current pen width and the brush from the current ink
            // colour.
            spray = new Spray((int)xDrawingAttr.Width, 75, xInkCanvas);
            spray.Brush = new SolidColorBrush(xDrawingAttr.Color);
        }

        private void OnSelectSpray(object sender, RoutedEventArgs e)
        {
            this.CreateSpray();
            // With EditingMode None the InkCanvas records no strokes, and MouseDown rebuilds the
            // spray if it has been nulled.
            xInkCanvas.EditingMode = InkCanvasEditingMode.None;
        }

        private void xInkCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ends erasing and the spray for this press; nulling spray makes the next press in
            // None mode build a fresh one.
            isErasing = false;
            if (spray != null)
            {
                spray.StopDrawing();
                spray = null;
            }
        }

        private void xInkCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Erasing lasts only while the button is held.
            isErasing = xInkCanvas.EditingMode == InkCanvasEditingMode.EraseByPoint;

            if (xInkCanvas.EditingMode == InkCanvasEditingMode.None && spray == null)
            {
                this.CreateSpray();
            }

            if (spray != null)
            {
                spray.StartDrawing();
            }
        }
    }
}
