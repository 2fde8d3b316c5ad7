/*
 * Borderless registration window that edits a loaded UserData through a BindingGroup and saves it
 * when the edit commits. The embedded EULA control swaps places with the form grid. Its accept or
 * deny, the EULA checkbox and text changes all feed RefreshButtons, which enables the trial button
 * when no customer key is entered or the submit button when one is. Both buttons also need a first
 * name, last name, email and an accepted license. Both go through Register, which raises
 * RegistrationCompleteEvent only after a successful commit and save.
 */
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace ElroRio
{
    /// <summary>
    /// Interaction logic for RegisterWindow.xaml
    /// </summary>
    public partial class RegisterWindow : Window
    {
        public string PrimaryMAC = null;
        public delegate void RegistrationCompleteEventHandler();

        public event RegistrationCompleteEventHandler RegistrationCompleteEvent;

        public RegisterWindow()
        {
            InitializeComponent();
            buttonSubmit.Click += new RoutedEventHandler(buttonSubmit_Click);
            this.WindowStyle = WindowStyle.None;
            xEula.OnAccept += xEula_OnAccept;
            xEula.OnDeny += xEula_OnDeny;
            this.Loaded += new RoutedEventHandler(RegisterWindow_Loaded);
            // The group is created here, but the edit only starts once Loaded has set the
            // DataContext.
            this.BindingGroup = new System.Windows.Data.BindingGroup();
        }

        void xEula_OnDeny()
        {
            cbEula.IsChecked = false;
            eulaAccepted = false;
            xEula.Visibility = System.Windows.Visibility.Hidden;
            RegisterGrid.Visibility = System.Windows.Visibility.Visible;
            RefreshButtons();
        }

        void xEula_OnAccept()
        {
            cbEula.IsChecked = true;
            eulaAccepted = true;
            xEula.Visibility = System.Windows.Visibility.Hidden;
            RegisterGrid.Visibility = System.Windows.Visibility.Visible;
            RefreshButtons();
        }

        void RegisterWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = UserData.Load();
            // BeginEdit holds binding changes until CommitEdit in Register or CancelEdit on exit.
            this.BindingGroup.BeginEdit();
        }

        private bool eulaAccepted = false;
        private bool isTrailDisabled = false;

        public string TrialPeriod { get { return textTrialPeriod.Text; } set { textTrialPeriod.Text = value; } }

        private void buttonSubmit_Click(object sender, RoutedEventArgs e)
        {
            Register();
        }

        void Register()
        {
            // CommitEdit returns false when validation fails; nothing is then saved and no event
            // is raised.
            if (this.BindingGroup.CommitEdit())
            {
                (this.DataContext as UserData).Save();
                if (RegistrationCompleteEvent != null)
                    RegistrationCompleteEvent();
            }
        }

        private void buttonExit_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling drops pending binding edits before shutdown, so nothing typed here is
            // saved.
            this.BindingGroup.CancelEdit();
            Application.Current.Shutdown();
        }

        private void buttonBuy_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.elrorio.example");
        }

        private void OnAcceptEULA(object sender, RoutedEventArgs e)
        {
            eulaAccepted = cbEula.IsChecked == true;
            RefreshButtons();
        }

        void RefreshButtons()
        {
            bool enabled = !(string.IsNullOrWhiteSpace(textBoxFirstName.Text) || string.IsNullOrWhiteSpace(textBoxLastName.Text) || string.IsNullOrWhiteSpace(textBoxEmail.Text));
            // Example: with names and email filled, the license accepted and the key blank, trial
            // is on and submit is off. Typing any non-space key flips both buttons, and
            // DisableTrial keeps trial off regardless.
            buttonTry.IsEnabled = !isTrailDisabled && textBoxCustomerKey.Text.Trim().Length == 0 && eulaAccepted && enabled;
            buttonSubmit.IsEnabled = textBoxCustomerKey.Text.Trim().Length > 0 && eulaAccepted  && enabled;
        }

        private void buttonTry_Click(object sender, RoutedEventArgs e)
        {
            Register();
        }

        private void OnDataChanged(object sender, TextChangedEventArgs e)
        {
            RefreshButtons();
        }

        public void DisableTrial()
        {
            isTrailDisabled = true;
            RefreshButtons();
        }

        private void OnViewEULA(object sender, RoutedEventArgs e)
        {
            xEula.Visibility = System.Windows.Visibility.Visible;
            RegisterGrid.Visibility = System.Windows.Visibility.Hidden;
        }
    }

}
