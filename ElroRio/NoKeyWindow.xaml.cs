/*
 * Borderless window that takes a customer key, stores it in the loaded UserData and then raises
 * RegistrationCompleteEvent for whoever waits on registration.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElroRio
{
    /// <summary>
    /// Interaction logic for NoKeyWindow.xaml
    /// </summary>
    public partial class NoKeyWindow : System.Windows.Window
    {
        public string PrimaryMAC = null;

        public delegate void RegistrationCompleteEventHandler();

        public event RegistrationCompleteEventHandler RegistrationCompleteEvent;

        public NoKeyWindow()
        {
            InitializeComponent();
            ButtonSubmit.Click += new RoutedEventHandler(buttonSubmit_Click);
            this.WindowStyle = WindowStyle.None;
        }

        /// <summary>
        /// Keeps the entered customer key in the saved UserData.
        /// </summary>
        private void buttonSubmit_Click(object sender, RoutedEventArgs e)
        {
            // Loading first and changing only UserKey before saving leaves the other loaded values
            // as they were.
            UserData userData = UserData.Load();
            userData.UserKey = TextBoxCustomerKey.Text;
            userData.Save();
            // The event is raised only after saving, and is skipped when nothing has subscribed.
            if (RegistrationCompleteEvent != null)
                RegistrationCompleteEvent();
        }
    }
}
