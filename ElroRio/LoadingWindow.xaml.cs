/*
 * Splash-style window: callers set its status line through StatusText and show or hide its exit
 * button through CanBeClosed; the exit button shuts down the whole application.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElroRio
{
    /// <summary>
    /// Interaction logic for LoadingWindow.xaml
    /// </summary>
    public partial class LoadingWindow : System.Windows.Window
    {
        public string StatusText { set { textStatus.Text = value; } }

        public LoadingWindow()
        {
            InitializeComponent();
            ImageLogo.MouseDown += new System.Windows.Input.MouseButtonEventHandler(ImageLogo_MouseDown);
            ButtonExit.Click += new RoutedEventHandler(ButtonExit_Click);
        }

        void ButtonExit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        void ImageLogo_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        public bool CanBeClosed
        {
            get { return ButtonExit.Visibility == System.Windows.Visibility.Visible; }
            // Hidden rather than Collapsed keeps the button's layout space, and the getter reads
            // the same visibility back, so a set followed by a get returns the value set.
            set
            {
                ButtonExit.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            }
        }
    }
}
