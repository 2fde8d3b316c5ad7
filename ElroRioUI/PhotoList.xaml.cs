/*
 * Shows a scrollable, date-sorted grid of photo and video thumbnails for one or two watched
 * folders, and serves as the photo database for the registered processors. Restart clears the
 * list, arms the file watchers and loads the existing files on a background thread. Watcher
 * callbacks then add or remove entries, each handing its change to the UI thread through the
 * Dispatcher and guarding the shared images collection with lock(this). Depending on a setting,
 * new entries come either from thumbnail files appearing in a thumbs subfolder or from media files
 * whose thumbnails are built here. Two more watchers copy files from copy folders to target
 * folders, while touch taps, mouse drag-scrolling, size buttons and NextPhoto/PreviousPhoto drive
 * selection over the sorted collection view.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections;
using PhotoLib;

namespace ElroRioUI
{
	public partial class PhotoList : UserControl, IPhotoDatabase
	{
		#region constructors
		public PhotoList()
		{
			InitializeComponent();
			ClassIO.CheckDate(DateTime.Now);
			// Both storyboards target the whole control, and their Completed handlers fix the
			// final opacity and visibility.
			fadeIn = (Storyboard)Resources["FadeIn"];
			Storyboard.SetTarget(fadeIn, this);
			fadeIn.Completed += new EventHandler(fadeIn_Completed);
			fadeOut = (Storyboard)Resources["FadeOut"];
			Storyboard.SetTarget(fadeOut, this);
			fadeOut.Completed += new EventHandler(fadeOut_Completed);

			ScrollViewerImages.PanningMode = PanningMode.VerticalOnly;
			// The control starts almost transparent and only becomes fully opaque when FadeIn
			// completes.
			this.Opacity = .01;

			// ItemsSource uses the collection's default view, which is the same view that
			// GetListCollectionView returns, so sorting and current-item moves apply to what the
			// list shows.
			listViewImages.ItemsSource = images;
			// This is set before the Checked handlers are attached, so no handler runs here;
			// CurrentSize already defaults to 100 to match the small size.
			smallSizeButton.IsChecked = true;
			smallSizeButton.Checked += new RoutedEventHandler(smallSizeButton_Checked);
			mediumSizeButton.Checked += new RoutedEventHandler(mediumSizeButton_Checked);
			largeSizeButton.Checked += new RoutedEventHandler(largeSizeButton_Checked);

			listViewImages.SelectionChanged += new SelectionChangedEventHandler(listViewImages_SelectionChanged);
			ScrollViewerImages.ScrollChanged += new ScrollChangedEventHandler(ScrollViewerImages_ScrollChanged);

			ScrollViewerImages.PanningMode = PanningMode.VerticalOnly;

			// All watchers stay idle until StartWatchingFiles gives them paths and enables them.
			thumbWatcher.EnableRaisingEvents = false;
			thumbWatcher2.EnableRaisingEvents = false;
			watcher.EnableRaisingEvents = false;
			watcher2.EnableRaisingEvents = false;
			copyWatcher.EnableRaisingEvents = false;
			copyWatcher2.EnableRaisingEvents = false;

			thumbWatcher.Created += new FileSystemEventHandler(thumbWatcher_Created);
			thumbWatcher2.Created += new FileSystemEventHandler(thumbWatcher2_Created);
			// watcher and watcher2 share their handlers, while the thumb and copy watchers have
			// one handler each.
			watcher.Created += new FileSystemEventHandler(watcher_Created);
			watcher.Deleted += new FileSystemEventHandler(watcher_Deleted);
			watcher2.Created += new FileSystemEventHandler(watcher_Created);
			watcher.Changed += new FileSystemEventHandler(watcher_Changed);
			watcher2.Changed += new FileSystemEventHandler(watcher_Changed);
			watcher2.Deleted += new FileSystemEventHandler(watcher_Deleted);
			copyWatcher.Created += new FileSystemEventHandler(copyWatcher_Created);
			copyWatcher2.Created += new FileSystemEventHandler(copyWatcher2_Created);
			PhotoProcessor.SetPhotoDatabase(this);

			this.Unloaded += PhotoList_Unloaded;
		}

		private void PhotoList_Unloaded(object sender, RoutedEventArgs e)
		{
			// Pairs with StartTasks, which sends the matching loaded notification to the same
			// processors.
			foreach (var p in PhotoProcessor.AllProcessors) p.OnPhotoListUnloaded();
		}


		#endregion

		#region manage appinit stuff
		static char[] wildcards =
					{
						'*',
						'?',
						'.'
					};

		/// <summary>
		/// Builds a regex from a wildcard pattern by copying literal text, turning '.' into an
		/// escaped dot, '*' into '.*' and '?' into '.'; for example "*.jp?" becomes ".*\.jp.".
		/// Returns null for null or empty input. The pattern is not anchored, so IsMatch succeeds
		/// when any part of the name matches.
		/// </summary>
		public static Regex WildcardToRegexp(string wexp)
		{
			if (String.IsNullOrEmpty(wexp))
				return (null);
			StringBuilder rv = new StringBuilder();
			int i = 0;
			while (i < wexp.Length)
			{
				int wcp = wexp.IndexOfAny(wildcards, i);
				if (wcp == -1)
				{
					//Copy rest of string
					rv.Append(wexp, i, (wexp.Length - i));
					break;
				}
				//Copy characters preceding wildcard
				rv.Append(wexp, i, wcp - i);
				// Each wildcard character matches exactly one of these branches, because '.' is
				// never '*' or '?'.
				if (wexp[wcp] == '.')
					rv.Append("\\.");
				if (wexp[wcp] == '*')
					rv.Append(".*");
				else if (wexp[wcp] == '?')
					rv.Append(".");
				i = wcp + 1;
			}
			return (new Regex(rv.ToString(), RegexOptions.Singleline));
		}

		/// <summary>
		/// Copies one file into toFolder under the same name, but only when both paths are set and
		/// the name matches the optional wildcard filter.
		/// </summary>
		private void MirrorFile(string fromPath, string fromFile, string toFolder, string wildcard)
		{
			if ((string.IsNullOrWhiteSpace(toFolder)) || (string.IsNullOrWhiteSpace(fromPath)))
				return;
			if (!string.IsNullOrWhiteSpace(wildcard))
				if (!WildcardToRegexp(wildcard).IsMatch(fromFile))
					return;
			try
			{
				var newFile = toFolder;
				if (!newFile.EndsWith("\\"))
					newFile += "\\";
				newFile += fromFile;

				// File.Copy without overwrite throws when the target exists; the empty catch
				// swallows that and any other failure, so an existing copy stays as it is.
				File.Copy(fromPath, newFile);
			}
			catch (Exception)
			{

			}
		}

		private void copyWatcher_Created(object sender, FileSystemEventArgs e)
		{
			// CopyDelay1 is in seconds, so a value of 3 waits 3000 ms after the file settles, and
			// a file that never settles within 600 seconds is not copied.
			if (PollForStableFile(e.FullPath, (AppConfig.Settings.CopyDelay1 * 1000), 600))
			{
				MirrorFile(e.FullPath, e.Name, AppConfig.Settings.CopyToPath1, AppConfig.Settings.CopyFilter1);
			}
		}

		/// <summary>
		/// Same as copyWatcher_Created, but uses the second set of copy settings.
		/// </summary>
		private void copyWatcher2_Created(object sender, FileSystemEventArgs e)
		{
			if (PollForStableFile(e.FullPath, (AppConfig.Settings.CopyDelay2 * 1000), 600))
			{
				MirrorFile(e.FullPath, e.Name, AppConfig.Settings.CopyToPath2, AppConfig.Settings.CopyFilter2);
			}
		}

		/// <summary>
		/// Set by any scroll between touch down and touch up, so that a swipe is not taken as a
		/// tap.
		/// </summary>
		private bool scrollChanged;

		protected override void OnPreviewTouchDown(TouchEventArgs e)
		{
			scrollChanged = false;
			base.OnPreviewTouchDown(e);
		}

		protected override void OnPreviewTouchUp(TouchEventArgs e)
		{
			// A touch that did not scroll counts as a tap and selects the photo under the finger.
			if (!scrollChanged)
			{
				Point pt = this.ScrollViewerImages.TranslatePoint(e.TouchDevice.GetTouchPoint(this.ScrollViewerImages).Position, this.listViewImages);
				// Only a hit on an Image selects anything; its Tag holds the Photo, as set up by
				// the item template and used in Image_Loaded.
				Image img = this.listViewImages.InputHitTest(pt) as Image;
				if (img != null)
				{
					this.listViewImages.SelectedItem = img.Tag;
				}
			}
			base.OnPreviewTouchUp(e);
		}
		private void ScrollViewerImages_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			scrollChanged = true;
		}

		/// <summary>
		/// Reads the prompt text and two colour strings from the settings and publishes the colours
		/// as application-wide brushes under the keys TextForecolor and ButtonBack.
		/// </summary>
		public void SetConfigBasedItems()
		{
			SelectText.Text = AppConfig.Settings.SelectText;
			var c = (Color)ColorConverter.ConvertFromString(AppConfig.Settings.PromptTextColor);
			Application.Current.Resources["TextForecolor"] = new SolidColorBrush(c);
			c = (Color)ColorConverter.ConvertFromString(AppConfig.Settings.ButtonBackColor);
			Application.Current.Resources["ButtonBack"] = new SolidColorBrush(c);

		}

		public void StartTasks()
		{
			foreach (var p in PhotoProcessor.AllProcessors) p.OnPhotoListLoaded();
		}

		/// <summary>
		/// Order matters: the list is cleared under the lock first, then the watchers are armed,
		/// and only then are existing files loaded on a background thread.
		/// </summary>
		public void Restart()
		{
			lock (this)
				images.Clear();

			StartWatchingFiles();
			LoadThumbsAsync();
			SetConfigBasedItems();
		}

		/// <summary>
		/// Runs on the background thread started by LoadThumbsAsync, so every UI change goes
		/// through Dispatcher.Invoke.
		/// </summary>
		public void LoadThumbs()
		{
			// The custom sort orders the view by file time, so entries appear oldest first no
			// matter in which order the loader and the watchers add them.
			this.Dispatcher.Invoke(new System.Action(() =>
			 GetListCollectionView().CustomSort = new SortPhotosByDate()
			));
			LoadThumbsForFolder(AppConfig.Settings.FolderToWatch.ToLower(), AppConfig.Settings.ImageRotation);
			if (AppConfig.Settings.FolderToWatch2.Trim() != "")
				LoadThumbsForFolder(AppConfig.Settings.FolderToWatch2.ToLower(), AppConfig.Settings.ImageRotation2);

			// Files already in the copy folders are copied at load time; the copy watchers only
			// see files created later.
			if (AppConfig.Settings.CopyPath1.Trim() != "")
				foreach (var f in Directory.GetFiles(AppConfig.Settings.CopyPath1))
					MirrorFile(f, Path.GetFileName(f), AppConfig.Settings.CopyToPath1, AppConfig.Settings.CopyFilter1);

			if (AppConfig.Settings.CopyPath2.Trim() != "")
				foreach (var f in Directory.GetFiles(AppConfig.Settings.CopyPath2))
					MirrorFile(f, Path.GetFileName(f), AppConfig.Settings.CopyToPath2, AppConfig.Settings.CopyFilter2);

			this.Dispatcher.Invoke(new System.Action(() =>
				ScrollViewerImages.IsDeferredScrollingEnabled = false
			));

		}
		/// <summary>
		/// Adds one entry per supported media file in the folder. Photos get their thumbnail and
		/// detail image through Photo, and videos get a frame written by FFmpeg to
		/// folder\thumbs\name.jpg, with the thumbs folder created when it is missing.
		/// </summary>
		public void LoadThumbsForFolder(string folder, int rotation)
		{
			if (!Directory.Exists(folder))
				return;
			foreach (var p in Directory.GetFiles(folder))
			{
				var ph = new Photo();
				ph.FullPath = p;
				ph.FileTimeStamp = File.GetLastWriteTime(p);
				ClassIO.CheckDate(ph.FileTimeStamp);
				var ext = Path.GetExtension(p).ToLower();
				// Unsupported files are skipped, so they never reach the list.
				if (IsMediaSupported(p))
				{
					if (IsPhotoExtension(ext))
					{
						ph.GetThumbnail(AppConfig.Settings);
						ph.GetDetailImageForPerformanceMode(AppConfig.Settings);
					}
					else if (IsVideoExtension(ext))
					{
						var thumbPath = Path.Combine(folder, "thumbs");
						if (!Directory.Exists(thumbPath))
							Directory.CreateDirectory(thumbPath);
						var thumbFile = Path.Combine(thumbPath, Path.GetFileNameWithoutExtension(p) + ".jpg");
						using (var st = new FileStream(thumbFile, FileMode.OpenOrCreate))
						{
							var ffMpeg = new NReco.VideoConverter.FFMpegConverter();
							ffMpeg.GetVideoThumbnail(p, st, AppConfig.Settings.ThumbnailIndex);
						}
						ph.IsVideo = true;
						ph.ThumbImage = thumbFile;
					}

					this.Dispatcher.Invoke(new System.Action(() =>

													{
														lock (this)
															images.Add(ph);
													}));

					// A 50 ms pause after each added item: a folder with 200 media files takes at
					// least 10 seconds to load.
					Thread.Sleep(50);
				}

			}
		}
		/// <summary>
		/// Shared by the loader thread, the watcher threads and the UI thread; every add, remove
		/// and scan takes lock(this).
		/// </summary>
		private volatile ObservableCollection<Photo> images = new ObservableCollection<Photo>();
		private FileSystemWatcher copyWatcher = new FileSystemWatcher();
		private FileSystemWatcher copyWatcher2 = new FileSystemWatcher();
		private FileSystemWatcher watcher = new FileSystemWatcher();
		private FileSystemWatcher watcher2 = new FileSystemWatcher();
		private FileSystemWatcher thumbWatcher = new FileSystemWatcher();
		private FileSystemWatcher thumbWatcher2 = new FileSystemWatcher();
		/// <summary>
		/// Path set by SelectNewlyAddedPhoto; watcher_Created selects the entry for that path once
		/// it is added and then clears this field.
		/// </summary>
		private volatile string recentPhoto = "";


		private ListCollectionView GetListCollectionView()
		{
			return CollectionViewSource.GetDefaultView(images) as ListCollectionView;
		}

		/// <summary>
		/// Edge length, in pixels, given to every thumbnail Image; set by SetIconSize and applied
		/// to new images in Image_Loaded.
		/// </summary>
		private int CurrentSize = 100;
		/// <summary>
		/// Drag distance, in pixels along either axis, that must be exceeded before a mouse drag
		/// scrolls.
		/// </summary>
		private float PixelsToMoveToBeConsideredScroll = 50;

		#endregion
		#region animation
		private Storyboard fadeIn;
		private Storyboard fadeOut;

		/// <summary>
		/// Visibility must be restored before the storyboard starts, because fadeOut_Completed
		/// collapses the control.
		/// </summary>
		public void FadeIn()
		{
			this.Visibility = Visibility.Visible;
			fadeIn.Begin();
		}

		public void FadeOut()
		{
			fadeOut.Begin();
		}

		public void LoadThumbsAsync()
		{
			new Thread(new ThreadStart(LoadThumbs)) { IsBackground = true }.Start();
		}
		void fadeIn_Completed(object sender, EventArgs e)
		{
			// Stopping the storyboard drops its animated value, so the final opacity is then set
			// directly.
			fadeIn.Stop();
			this.Opacity = 1;
			// Clearing the selection means the next tap on any photo, including the last one
			// chosen, raises SelectionChanged again.
			listViewImages.SelectedIndex = -1;
		}

		void fadeOut_Completed(object sender, EventArgs e)
		{
			fadeOut.Stop();
			this.Opacity = 0;
			this.Visibility = Visibility.Collapsed;
		}
		#endregion

		#region event handlers
		void listViewImages_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Keeps the view's current item in step with the selection, so NextPhoto and
			// PreviousPhoto continue from the tapped photo.
			GetListCollectionView().MoveCurrentTo(listViewImages.SelectedItem);
			// The event starts with an empty delegate, so Invoke never meets null; the photo is
			// null when the selection is cleared.
			PhotoSelectedEvent.Invoke(sender, listViewImages.SelectedItem as Photo);
		}

		void largeSizeButton_Checked(object sender, RoutedEventArgs e)
		{
			SetIconSize(300);
		}

		void mediumSizeButton_Checked(object sender, RoutedEventArgs e)
		{
			SetIconSize(200);
		}

		void smallSizeButton_Checked(object sender, RoutedEventArgs e)
		{
			SetIconSize(100);
		}

		/// <summary>
		/// Only images already loaded have DisplayImage set; the rest pick up CurrentSize when
		/// Image_Loaded runs.
		/// </summary>
		protected void SetIconSize(int size)
		{
			CurrentSize = size;
			lock (this)
				foreach (var image in images)
				{
					if ((image.DisplayImage == null))
						continue;
					image.DisplayImage.Height = size;
					image.DisplayImage.Width = size;
				}
		}
		public event PhotoSelectedEventHandler PhotoSelectedEvent = delegate { };
		public delegate void PhotoSelectedEventHandler(object sender, Photo photoSelected);
		#endregion

		#region sizing
		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			return base.ArrangeOverride(arrangeBounds);
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			// Only wider layouts are adjusted; for example, a Width of 1000 makes the list and the
			// scroll viewer 880 wide. A Width that is NaN fails the test.
			if (Width > 640)
			{
				if (wp != null)
					wp.Width = availableSize.Width - 155;
				listViewImages.Width = Width - 120;
				ScrollViewerImages.Width = Width - 120;
			}
			return base.MeasureOverride(availableSize);
		}
		#endregion

		#region dragging around
		private void WrapPanel_Initialized(object sender, EventArgs e)
		{
			// Keeps the panel so MeasureOverride can resize it.
			wp = sender as WrapPanel;
			// A drag starts on the grid. Once it scrolls, this control captures the mouse, and
			// captured events no longer pass the panel, so moves and the release are handled here.
			wp.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(wp_PreviewMouseLeftButtonDown);
			this.PreviewMouseMove += new MouseEventHandler(wp_PreviewMouseMove);
			this.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(wp_PreviewMouseLeftButtonUp);
		}

		Boolean mouseDownFlag = false;
		Point scrollStartPoint = new Point();
		Point scrollStartOffset = new Point();

		private Cursor savedCursor = null;
		WrapPanel wp = null;
		/// <summary>
		/// Ends a drag: releases the capture taken in wp_PreviewMouseMove and restores the saved
		/// cursor.
		/// </summary>
		private void wp_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			mouseDownFlag = false;
			if (this.IsMouseCaptured)
			{
				this.Cursor = this.savedCursor;
				this.ReleaseMouseCapture();
			}

			this.savedCursor = null;

		}

		/// <summary>
		/// Once the drag passes the threshold, the content follows the pointer: with a start offset
		/// of 0 and a pointer moved from Y 400 to Y 300, delta.Y is 100 and the vertical offset
		/// becomes 100.
		/// </summary>
		private void wp_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (this.mouseDownFlag)
			{
				Point currentPoint = e.GetPosition(this);

				//determine the distance the mouse moved since the left button was pushed down to begin scrolling
				Point delta = new Point(this.scrollStartPoint.X - currentPoint.X, this.scrollStartPoint.Y - currentPoint.Y);

				if ((Math.Abs(delta.X) > this.PixelsToMoveToBeConsideredScroll) || (Math.Abs(delta.Y) > this.PixelsToMoveToBeConsideredScroll))
				{
					//set the offset by adding the delta values to the offset
					Point scrollTarget = new Point();
					scrollTarget.X = this.scrollStartOffset.X + delta.X;
					scrollTarget.Y = this.scrollStartOffset.Y + delta.Y;

					//if its not already captured, 
					//save the cursor ad set its captured property and change the cursor
					//we do this down here since we only want to change to the scrolling cursor if we have started scrolling and not just if the button 
					//has been clicked
					ScrollViewerImages.ScrollToHorizontalOffset(scrollTarget.X);
					ScrollViewerImages.ScrollToVerticalOffset(scrollTarget.Y);

					if (!this.IsMouseCaptured)
					{
						// The scrolling cursor is shown only when the content is larger than the
						// viewport, but the mouse is captured in either case.
						if ((ScrollViewerImages.ExtentWidth > ScrollViewerImages.ViewportWidth) || (ScrollViewerImages.ExtentHeight > ScrollViewerImages.ViewportHeight))
						{
							savedCursor = this.Cursor;
							this.Cursor = Cursors.ScrollWE;
						}
						this.CaptureMouse();
					}
				}

			}
		}

		/// <summary>
		/// Records where the drag started and the scroll offsets at that moment, which
		/// wp_PreviewMouseMove uses as its base.
		/// </summary>
		private void wp_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			mouseDownFlag = true;
			scrollStartPoint = e.GetPosition(this);
			scrollStartOffset.X = ScrollViewerImages.HorizontalOffset;
			scrollStartOffset.Y = ScrollViewerImages.VerticalOffset;
		}
		#endregion

		#region load photo items
		/// <summary>
		/// Sets up the watchers for one of two modes: without thumbnail generation it watches each
		/// folder's thumbs subfolder for thumbnails made elsewhere, and with it it watches the
		/// photo folders and builds thumbnails itself. Returns false and shows a message at the
		/// first photo or thumb path that fails validation; the copy paths only turn their watchers
		/// on or off.
		/// </summary>
		public bool StartWatchingFiles()
		{
			var path = "";
			copyWatcher.Filter = copyWatcher2.Filter = watcher.Filter = watcher2.Filter = thumbWatcher.Filter = thumbWatcher2.Filter = "*.*";
			if (!AppConfig.Settings.ThumbnailGenerator)
			{
				watcher.EnableRaisingEvents = false;
				watcher2.EnableRaisingEvents = false;
				path = AppConfig.Settings.FolderToWatch + "\\thumbs\\";
				if (!ClassIO.ValidatePath(path, "Thumb path 1", true))
				{
					MessageBox.Show("Could not create or open thumb path 1:\n" + path);
					return false;
				}
				thumbWatcher.Path = path;
				thumbWatcher.EnableRaisingEvents = true;
				// An empty second folder leaves the second watcher as it was.
				if (AppConfig.Settings.FolderToWatch2 != "")
				{
					path = AppConfig.Settings.FolderToWatch2 + "\\thumbs\\";
					if (!ClassIO.ValidatePath(path, "Thumb path 2", true))
					{
						MessageBox.Show("Could not create or open thumb path 2:\n" + path);
						return false;
					}

					thumbWatcher2.Path = path;
					thumbWatcher2.EnableRaisingEvents = true;
				}
			}
			else
			{
				thumbWatcher2.EnableRaisingEvents = false;
				thumbWatcher.EnableRaisingEvents = false;
				path = AppConfig.Settings.FolderToWatch;
				if (!ClassIO.ValidatePath(path, "Photo path 1", true))
				{
					MessageBox.Show("Could not create or open photo path 1:\n" + path);
					return false;
				}
				watcher.Path = path;
				watcher.EnableRaisingEvents = true;
				if (AppConfig.Settings.FolderToWatch2 != "")
				{
					path = AppConfig.Settings.FolderToWatch2;
					if (!ClassIO.ValidatePath(path, "Photo path 2", true))
					{
						MessageBox.Show("Could not create or open photo path 2:\n" + path);
						return false;
					}
					watcher2.Path = path;
					watcher2.EnableRaisingEvents = true;
				}
			}
			if (ClassIO.ValidatePath(AppConfig.Settings.CopyPath1, "Copy Path 1", true))
			{
				copyWatcher.Path = AppConfig.Settings.CopyPath1;
				copyWatcher.EnableRaisingEvents = true;
			}
			else
				copyWatcher.EnableRaisingEvents = false;

			if (ClassIO.ValidatePath(AppConfig.Settings.CopyPath2, "Copy Path 2", true))
			{
				copyWatcher2.Path = AppConfig.Settings.CopyPath2;
				copyWatcher2.EnableRaisingEvents = true;
			}
			else
				copyWatcher2.EnableRaisingEvents = false;

			return true;
		}

		/// <summary>
		/// A new thumbnail file maps back to its photo by removing "thumbs\" from the path, so
		/// C:\pics\thumbs\a.jpg gives C:\pics\a.jpg. The entry is added only when that photo exists
		/// and the thumbnail settles within 600 seconds.
		/// </summary>
		void thumbWatcher_Created(object sender, FileSystemEventArgs e)
		{
			try
			{
				if (!IsMediaSupported(e.FullPath))
					return;
				var newPhoto = new Photo();
				newPhoto.FullPath = e.FullPath.Replace("thumbs\\", "");
				if (!File.Exists(newPhoto.FullPath))
					return;
				newPhoto.FileTimeStamp = File.GetLastWriteTime(newPhoto.FullPath);
				ClassIO.CheckDate(newPhoto.FileTimeStamp);

				newPhoto.ThumbImage = e.FullPath;
				var thumbDelay = (AppConfig.Settings.ThumbnailDelay * 1000);
				if (PollForStableFile(e.FullPath, thumbDelay, 600))
				{
					this.Dispatcher.Invoke(new System.Action(() =>
		{
			lock (this)
				images.Add(newPhoto);
			// The sort puts the newest files last, so scrolling to the bottom brings new entries
			// into view.
			this.ScrollViewerImages.ScrollToBottom();
		}));

				}
			}
			catch (System.Exception)
			{

			}
		}

		/// <summary>
		/// Same as thumbWatcher_Created, for the second thumbnail folder.
		/// </summary>
		void thumbWatcher2_Created(object sender, FileSystemEventArgs e)
		{
			try
			{
				if (!IsMediaSupported(e.FullPath))
					return;
				var newPhoto = new Photo();
				newPhoto.FullPath = e.FullPath.Replace("thumbs\\", "");
				if (!File.Exists(newPhoto.FullPath))
					return;
				newPhoto.FileTimeStamp = File.GetLastWriteTime(newPhoto.FullPath);
				ClassIO.CheckDate(newPhoto.FileTimeStamp);

				newPhoto.ThumbImage = e.FullPath;
				var thumbDelay = (AppConfig.Settings.ThumbnailDelay * 1000);
				if (PollForStableFile(e.FullPath, thumbDelay, 600))
				{
					this.Dispatcher.Invoke(new System.Action(() =>
		{
			lock (this)
				images.Add(newPhoto);
			this.ScrollViewerImages.ScrollToBottom();
		}));

				}
			}
			catch (System.Exception)
			{

			}

		}
		/// <summary>
		/// Opens the file every 100 ms until two successful opens in a row see the same non-zero
		/// length, then sleeps for delay ms and returns true. Returns false after maxSeconds * 10
		/// polls, which is 6000 polls for 600 seconds. An open that fails, for example while the
		/// file is still being written, only counts as one poll.
		/// </summary>
		private bool PollForStableFile(string fileName, int delay, int maxSeconds)
		{
			var reached = false;
			var count = 0;
			long lastLength = 0;
			var lengthReported = false;
			var pollMillisecs = 100;
			var maxPolls = maxSeconds * 1000 / pollMillisecs;
			do
			{
				try
				{
					var file = File.Open(fileName, FileMode.Open);
					if (file != null)
					{
						// An empty file never counts as settled, so it always runs until the poll
						// limit.
						if (file.Length > 0)
						{
							if (lastLength == file.Length)
								lengthReported = true;
							lastLength = file.Length;
						}
						file.Close();
						if (lengthReported)
							reached = true;
					}
				}
				catch
				{
				}
				if (!reached)
				{
					Thread.Sleep(pollMillisecs);
					count++;
					if (count >= maxPolls)
						return false;
				}
			} while (!reached);
			Thread.Sleep(delay);
			return true;
		}

		/// <summary>
		/// Expects a lower-case extension that includes the dot, as
		/// Path.GetExtension(...).ToLower() produces.
		/// </summary>
		private bool IsPhotoExtension(string ext)
		{
			if ((ext == ".jpg") ||
				(ext == ".jpeg") ||
							(ext == ".gif") ||
							(ext == ".png"))
				return true;
			return false;
		}

		private bool IsVideoExtension(string ext)
		{
			if ((ext == ".mp4") ||
				(ext == ".mov")
			)
				return true;
			return false;
		}
		private bool IsMediaSupported(string file)
		{
			var ext = Path.GetExtension(file).ToLower();
			if (IsPhotoExtension(ext) ||
					IsVideoExtension(ext))
				return true;
			return false;

		}
		/// <summary>
		/// Removes the entry whose path matches, ignoring case, and clears the links between the
		/// Photo and its Image on the UI thread.
		/// </summary>
		void watcher_Deleted(object sender, FileSystemEventArgs e)
		{
			if (!IsMediaSupported(e.FullPath))
				return;
			// Returns when the file still exists, so only a real removal drops the entry.
			if (File.Exists(e.FullPath))
				return;
			try
			{
				lock (this)
					foreach (var pt in images)
					{
						if (pt.FullPath.ToLower() == e.FullPath.ToLower())
						{
							delPhoto = pt;
							break;
						}
					}
				if (delPhoto == null)
					return;
				this.Dispatcher.Invoke(new System.Action(() =>
			   {
				   lock (this)
					   images.Remove(delPhoto);

				   if (delPhoto.DisplayImage == null)
					   return;
				   delPhoto.DisplayImage.Tag = null;
				   delPhoto.DisplayImage = null;
			   }));
			}
			catch (System.Exception)
			{

			}
		}

		/// <summary>
		/// Adds an entry for a new media file once it settles, building its thumbnail as
		/// LoadThumbsForFolder does, unless the list already holds that path.
		/// </summary>
		void watcher_Created(object sender, FileSystemEventArgs e)
		{
			try
			{
				// The list is read under the lock that guards every change to it.
				lock (this)
					foreach (var pt in images)
					{
						if (pt.FullPath.ToLower() == e.FullPath.ToLower())
						{
							return;
						}
					}
				if (!IsMediaSupported(e.FullPath))
					return;

				var thumbDelay = (AppConfig.Settings.ThumbnailDelay * 1000);
				// Thread.Sleep throws for negative values other than -1, so a negative delay
				// setting is treated as no delay.
				if (thumbDelay < 0)
					thumbDelay = 0;

				// Each create has its own newPhoto, so creates of other files, from either watcher,
				// run side by side. inCreate holds the paths still polling and building their
				// thumbnail: a second create of the same file, or the create raised from
				// watcher_Changed, returns here.
				var newPhoto = new Photo();
				lock (this)
					if (!inCreate.Add(e.FullPath))
						return;
				newPhoto.FullPath = e.FullPath;
				newPhoto.FileTimeStamp = File.GetLastWriteTime(newPhoto.FullPath);
				if (PollForStableFile(e.FullPath, thumbDelay, 600))
				{
					var ext = Path.GetExtension(e.FullPath).ToLower();
					if (IsPhotoExtension(ext))
					{
						newPhoto.GetThumbnail(AppConfig.Settings);
						newPhoto.GetDetailImageForPerformanceMode(AppConfig.Settings);
					}
					else if (IsVideoExtension(ext))
					{
						var thumbPath = Path.Combine(Path.GetDirectoryName(e.FullPath), "thumbs");
						if (!Directory.Exists(thumbPath))
							Directory.CreateDirectory(thumbPath);
						var thumbFile = Path.Combine(thumbPath, Path.GetFileNameWithoutExtension(e.FullPath) + ".jpg");
						using (var st = new FileStream(thumbFile, FileMode.OpenOrCreate))
						{
							var ffMpeg = new NReco.VideoConverter.FFMpegConverter();
							ffMpeg.GetVideoThumbnail(e.FullPath, st, AppConfig.Settings.ThumbnailIndex);
						}
						newPhoto.IsVideo = true;
						newPhoto.ThumbImage = thumbFile;

					}
					this.Dispatcher.Invoke(new System.Action(() =>
		{
			lock (this)
				images.Add(newPhoto);

			this.ScrollViewerImages.ScrollToBottom();
			   // Compares paths ignoring case, and clears recentPhoto so the selection happens
			   // only once.
			   if ((!string.IsNullOrWhiteSpace(recentPhoto)) && (string.Compare(recentPhoto, e.FullPath, true) == 0))
			   {
				   recentPhoto = "";
				   this.MoveToPhoto(newPhoto);
			   }
		}));
				}
			}
			catch (System.Exception ex)
			{
				// Failures are logged with the path and do not stop the release of the inCreate
				// entry below.
				ClassIO.WriteLine(null, string.Format("ERROR: {0}: {1}", e.FullPath, ex.Message), true);
			}
			// Every run that added its path to inCreate reaches this line, because no return
			// follows the Add and exceptions are caught above. Returns taken before or at the Add
			// skip it, so a duplicate create never removes another run's entry.
			lock (this)
				inCreate.Remove(e.FullPath);
		}

		/// <summary>
		/// A change is handled as a remove followed by a re-add, so the entry and its thumbnail are
		/// rebuilt. Changes to a file whose create is still running are ignored.
		/// </summary>
		void watcher_Changed(object sender, FileSystemEventArgs e)
		{
			if (!IsMediaSupported(e.FullPath))
				return;
			// A file still being created or polled is left to its running watcher_Created.
			lock (this)
				if (inCreate.Contains(e.FullPath))
					return;
			watcher_Deleted(sender, e);
			watcher_Created(sender, e);
		}

		/// <summary>
		/// Links the Photo to its on-screen Image so SetIconSize and watcher_Deleted can reach it,
		/// applies the current size, and fades the image in with its own storyboard clone so many
		/// images can animate at once.
		/// </summary>
		void Image_Loaded(object sender, RoutedEventArgs e)
		{
			var x = sender as Image;
			(x.Tag as Photo).DisplayImage = x;
			x.Height = CurrentSize;
			x.Width = CurrentSize;
			var fadeIn = ((Storyboard)Resources["FadeIn"]).Clone();
			Storyboard.SetTarget(fadeIn, x);
			fadeIn.Begin();
		}

		/// <summary>
		/// Tries up to five times to load the thumbnail, sleeping 250 ms on the calling thread
		/// after each failure, which gives at most 1.25 seconds of waiting.
		/// </summary>
		void Image_Initialized(object sender, EventArgs e)
		{
			Image i = sender as Image;
			var ph = i.Tag as Photo;
			for (var q = 0; q < 5; q++)
			{
				i.Source = ImageHelper.GetClone(ph.ThumbImage);
				if (i.Source != null)
					break;
				Thread.Sleep(250);
			}
		}
		private Photo delPhoto = null;
		/// <summary>
		/// Paths whose create is in progress; the case-insensitive comparer matches the
		/// case-insensitive path checks used elsewhere.
		/// </summary>
		private HashSet<string> inCreate = new HashSet<string>(StringComparer.OrdinalIgnoreCase);



		#endregion

		#region IPhotoDatabase Members

		/// <summary>
		/// Returns the live collection; HasPhotoWithPath and NumberOfPhotos read it under the lock.
		/// </summary>
		public System.Collections.Generic.IEnumerable<Photo> Photos
		{
			get { return images; }
		}

		public Photo CurrentPhoto
		{
			get { return (Photo)GetValue(CurrentPhotoProperty); }
			set { SetValue(CurrentPhotoProperty, value); }
		}

		public static readonly DependencyProperty CurrentPhotoProperty =
		  DependencyProperty.Register("CurrentPhoto", typeof(Photo), typeof(PhotoList), new UIPropertyMetadata(null));

		/// <summary>
		/// Moves through the sorted view and wraps around: with three photos and the third current,
		/// the next call returns the first. When doSelect is false the view still moves, but
		/// CurrentPhoto stays as it was.
		/// </summary>
		public Photo NextPhoto(bool doSelect = true)
		{
			GetListCollectionView().MoveCurrentToNext();
			if (GetListCollectionView().IsCurrentAfterLast)
				GetListCollectionView().MoveCurrentToFirst();
			var ph = GetListCollectionView().CurrentItem as Photo;
			if (doSelect)
				this.CurrentPhoto = ph;
			return ph;
		}

		/// <summary>
		/// Mirror of NextPhoto: going back from the first photo wraps around to the last.
		/// </summary>
		public Photo PreviousPhoto(bool doSelect = true)
		{
			GetListCollectionView().MoveCurrentToPrevious();
			if (GetListCollectionView().IsCurrentBeforeFirst)
				GetListCollectionView().MoveCurrentToLast();
			var ph = GetListCollectionView().CurrentItem as Photo;
			if (doSelect)
				this.CurrentPhoto = ph;
			return ph;
		}


		/// <summary>
		/// The path is only stored here; watcher_Created selects the photo once its entry is added.
		/// </summary>
		public void SelectNewlyAddedPhoto(string path)
		{
			recentPhoto = path;
		}

		private void MoveToPhoto(Photo photo)
		{
			GetListCollectionView().MoveCurrentTo(photo);
			CurrentPhoto = GetListCollectionView().CurrentItem as Photo;

		}
		#region compare date
		/// <summary>
		/// Orders photos by FileTimeStamp ascending, so the oldest comes first; any item that is
		/// not a Photo throws ArgumentException.
		/// </summary>
		public class SortPhotosByDate:IComparer
		{
			public int Compare(object x, object y)
			{
				var photoX = x as Photo;
				var photoY = y as Photo;
				if ((photoX == null) || (photoY == null))
					throw new ArgumentException("SortPhoto can only sort Photos.");
				return (photoX.FileTimeStamp).CompareTo(photoY.FileTimeStamp);

			}
		}
		#endregion

		/// <summary>
		/// Compares paths ignoring case, under the same lock that guards every change to the list.
		/// </summary>
		public bool HasPhotoWithPath(string path)
		{
			lock (this)
				return Photos.Any(p => string.Compare(p.FullPath, path, true) == 0);
		}

		public int NumberOfPhotos
		{
			get
			{
				lock (this)
					return images.Count;
			}
		}

		#endregion
	}
}
