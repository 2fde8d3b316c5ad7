/*
 * Shows the license text in a user control and passes the accept and deny button clicks on to
 * subscribers through two events. The text is read once in the constructor. It comes from
 * Images/EULA.txt in the entry assembly's folder when that file exists, and otherwise from the
 * application resource at the same relative path. Loading is skipped at design time.
 */
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.ComponentModel;
using System.Security.AccessControl;

namespace ElroRio
{
    /// <summary>
    /// Interaction logic for EULAControl.xaml
    /// </summary>
    public partial class EULAControl : UserControl
    {
        public delegate void ResponseHandler();

        /// <summary>
        /// Both events start with an empty handler, so raising them needs no null check even when
        /// nobody has subscribed.
        /// </summary>
        public event ResponseHandler OnAccept = () => { };
        public event ResponseHandler OnDeny = () => { };

        public EULAControl()
        {
            InitializeComponent();
            // The file lookup runs only at run time; in the designer the text box is left as the
            // markup defines it.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                string eulaPath = System.IO.Path.GetDirectoryName(
                    System.Reflection.Assembly.GetEntryAssembly().Location
                    );
                eulaPath = System.IO.Path.Combine(eulaPath, "Images", "EULA.txt");
                Stream eulaStream;
                if ( File.Exists(eulaPath) )
                {
                    eulaStream = File.OpenRead(eulaPath);
                }
                else
                {
                    eulaStream = Application.GetResourceStream(new System.Uri("Images/EULA.txt", System.UriKind.Relative)).Stream;
                }
                string eulaText = "";
                if (eulaStream != null)
                {
                    // Disposing the reader closes the stream too, whichever source it came from;
                    // the text is decoded as UTF-8.
                    using (System.IO.TextReader textReader = new System.IO.StreamReader(eulaStream, System.Text.Encoding.UTF8))
                    {
                        eulaText = textReader.ReadToEnd();
                    }
                }
                xEulaText.Text = eulaText;
            }
        }

        private void buttonAccept_Click(object sender, RoutedEventArgs e)
        {
            OnAccept();
        }

        private void buttonDeny_Click(object sender, RoutedEventArgs e)
        {
            OnDeny();
        }
    }
}
