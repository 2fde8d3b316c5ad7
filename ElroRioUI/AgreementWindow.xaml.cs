/*
 * Shows a text file in textBlockDoc, reading the file when the window raises Loaded rather than in
 * the constructor.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ElroRioUI
{
    public partial class AgreementWindow : Window
    {


        /// <summary>
        /// The path is read once, when the window is constructed.
        /// </summary>
        private string AgreementPath = AppConfig.Settings.AgreementLocation;
        public AgreementWindow()
        {
            this.InitializeComponent();
            this.Loaded += AgreementWindow_Loaded;
        }

        private void AgreementWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.textBlockDoc.Text = File.ReadAllText(AgreementPath);
        }
    }
}
