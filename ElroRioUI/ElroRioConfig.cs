/*
 * Settings dialog for the kiosk, built in the constructor: the top grid is bound to
 * AppConfig.Settings, each photo processor with a SettingsUI template gets its own tab, and
 * processors with a SimpleSettingUI template are listed in xExtensions. A binding group on the tab
 * control starts an edit when the window loads. Run commits it, which runs SettingsValidationRule,
 * and closes the dialog with true only if validation passes. Cancel and Exit cancel the edit. The
 * "LPK.SlideShow" processor, if found, is paused on open and resumed on Run, Cancel and Exit.
 * Colour buttons update both the settings string and the application brush resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.IO;
using PhotoLib;
using System.Windows.Media;

namespace ElroRioUI
{
    /// <summary>
    /// Interaction logic for ElroRioConfig.xaml
    /// </summary>
    public partial class ElroRioConfig : Window
    {
        public static string Version = "Elrorio v3.0.0";
        Thickness marginPage = new System.Windows.Thickness(96);

        /// <summary>
        /// FindByName can yield null, so every use below checks for null first.
        /// </summary>
        PhotoProcessor slideShowProcessor = PhotoProcessor.FindByName("LPK.SlideShow");

        /// <summary>
        /// Attached to tabControl1, so bindings inside the tabs join this group; BeginEdit,
        /// CommitEdit and CancelEdit all act on it.
        /// </summary>
        BindingGroup bg = new BindingGroup() { Name = "bindingGroup" };

        public ElroRioConfig()
        {
            InitializeComponent();
            // The image size list offers only these two fixed values.
            xImgSizes.ItemsSource = new int[] { 1000, 1800 };
            topGrid.DataContext = AppConfig.Settings;
            // The slider is seeded before its ValueChanged handler is attached, so this first
            // assignment does not write back to the settings.
            SliderTextboxFontsize.Value = AppConfig.Settings.TextboxFontsize;
            buttonBackColor.Click += new RoutedEventHandler(buttonBackColor_Click);
            buttonTextColor.Click += new RoutedEventHandler(buttonTextColor_Click);
            buttonRun.Click += new RoutedEventHandler(buttonRun_Click);
            SliderTextboxFontsize.ValueChanged += new RoutedPropertyChangedEventHandler<double>(SliderTextboxFontsize_ValueChanged);
            buttonExit.Click += new RoutedEventHandler(buttonExit_Click);
            textBlockVersion.Text = Version;
            foreach (var px in PhotoProcessor.AllProcessors)
            {
                if (px.SettingsUI != null)
                {
                    // The ContentControl renders px.Settings through the processor's own template,
                    // which makes that settings object the source of the tab's bindings and so an
                    // item of the binding group.
                    TabItem tp = new TabItem()
                    {
                        Header = px.DisplayName,
                        Content = new ContentControl() { ContentTemplate = px.SettingsUI, Content = px.Settings }
                    };
                    tabControl1.Items.Add(tp);
                }
            }
            // Where is lazy, so the filter is applied when the list enumerates it, not here.
            xExtensions.ItemsSource = PhotoProcessor.AllProcessors.Where(p => p.SimpleSettingUI != null);
            xExtensions.ItemTemplateSelector = new SimpleSettingUITemplateSelector();
            // Add Validation Rule to a Binding Group
            bg.ValidationRules.Add(new SettingsValidationRule());
            tabControl1.BindingGroup = bg;
            this.Loaded += new RoutedEventHandler(ElroRioConfig_Loaded);

            // The slide show is paused while the dialog is open. Every way out that returns to the
            // kiosk resumes it: Run, Cancel and Exit.
            if (slideShowProcessor != null)
            {
                slideShowProcessor.Pause();
            }
        }

        void SliderTextboxFontsize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast truncates, so a slider value of 14.7 is stored as 14.
            AppConfig.Settings.TextboxFontsize = (int)e.NewValue;
        }

        void ElroRioConfig_Loaded(object sender, RoutedEventArgs e)
        {
            // Begin Editing to make Undo possible
            bg.BeginEdit();
        }

        /// <summary>
        /// Exit leaves the whole application: it resumes the slide show, discards edits and then
        /// calls Shutdown.
        /// </summary>
        void buttonExit_Click(object sender, RoutedEventArgs e)
        {
            if (slideShowProcessor != null)
            {
                slideShowProcessor.Resume();
            }
            bg.CancelEdit();
            DialogResult = false;
            Application.Current.Shutdown();
        }

        void buttonRun_Click(object sender, RoutedEventArgs e)
        {
            // CommitEdit returns false when SettingsValidationRule fails; the dialog then stays
            // open and the slide show stays paused.
            if (bg.CommitEdit())
            {
                if (slideShowProcessor != null)
                {
                    slideShowProcessor.Resume();
                }
                DialogResult = true;
            }
        }

        void buttonTextColor_Click(object sender, RoutedEventArgs e)
        {
            WPFColorPickerLib.ColorDialog cd = new WPFColorPickerLib.ColorDialog();
            // Topmost keeps the picker from opening behind this dialog.
            cd.Topmost = true;
            if (cd.ShowDialog() == true)
            {
                AppConfig.Settings.PromptTextColor = cd.SelectedColor.ToString();
                // Color.ToString produces a "#AARRGGBB" string; replacing the resource entry makes
                // dynamic references to TextForecolor pick up the new brush.
                Application.Current.Resources["TextForecolor"] = new SolidColorBrush(cd.SelectedColor);
            }
        }

        void buttonBackColor_Click(object sender, RoutedEventArgs e)
        {
            WPFColorPickerLib.ColorDialog cd = new WPFColorPickerLib.ColorDialog();
            cd.Topmost = true;
            if (cd.ShowDialog() == true)
            {
                // Stored as "#AARRGGBB"; MainWindow.ShowConfig parses this string back with
                // ColorConverter before the next dialog opens.
                AppConfig.Settings.ButtonBackColor = cd.SelectedColor.ToString();
                Application.Current.Resources["ButtonBack"] = new SolidColorBrush(cd.SelectedColor);
            }
        }

        private void buttonBrowseImage2_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog openFileDialog = new System.Windows.Forms.FolderBrowserDialog();
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBoxImageFolder2.Text = openFileDialog.SelectedPath;
            }
        }

        private void buttonBrowseImage1_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog openFileDialog = new System.Windows.Forms.FolderBrowserDialog();
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBoxImageFolder1.Text = openFileDialog.SelectedPath;
            }
        }


        private void buttonBrowseEULA_Click(object sender, RoutedEventArgs e)
        {
            // Instantiate an Open File Dialog
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            // Display OpenFileDialog by calling ShowDialog method 
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Unlike the other browse buttons, this one picks a single file, not a folder.
                textBoxEULA.Text = openFileDialog.FileName;
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            if (slideShowProcessor != null)
            {
                slideShowProcessor.Resume();
            }
            // Setting DialogResult closes the dialog, and CancelEdit still runs after it to
            // discard the edits.
            DialogResult = false;
            bg.CancelEdit();
        }

        private void buttonBrowseCopy1_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog openFileDialog = new System.Windows.Forms.FolderBrowserDialog();
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBoxCopyFolder1.Text = openFileDialog.SelectedPath;
            }
        }

        private void buttonBrowseCopy2_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog openFileDialog = new System.Windows.Forms.FolderBrowserDialog();
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBoxCopyFolder2.Text = openFileDialog.SelectedPath;
            }
        }

        private void browseDetailsFolder_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog openFileDialog = new System.Windows.Forms.FolderBrowserDialog();
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                detailsFolder.Text = openFileDialog.SelectedPath;
            }
        }

        private void buttonBrowseCopy1To_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog openFileDialog = new System.Windows.Forms.FolderBrowserDialog();
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBoxCopyToFolder1.Text = openFileDialog.SelectedPath;
            }
        }

        private void buttonBrowseCopy2To_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog openFileDialog = new System.Windows.Forms.FolderBrowserDialog();
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBoxCopyToFolder2.Text = openFileDialog.SelectedPath;
            }
        }

        private void buttonBrowseLogs_Click(object sender, RoutedEventArgs e)
        {
            // Opens Explorer on the application data folder and then ends the application.
            System.Diagnostics.Process.Start("explorer.exe", ClassIO.AppDataFolder);
            Application.Current.Shutdown();
        }
    }

    /// <summary>
    /// Chooses each xExtensions item's template from the item itself. The list only holds
    /// processors whose SimpleSettingUI is not null, so a template is returned for every entry.
    /// </summary>
    class SimpleSettingUITemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return (item as PhotoProcessor).SimpleSettingUI;
        }
    }

    /// <summary>
    /// Validates the dialog's settings in two passes and reports the first failure in a message
    /// box. Each IValidateSettings item of the binding group checks itself against the group. Then
    /// the settings of every processor not bound in the UI run ValidateUntouched.
    /// </summary>
    class SettingsValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            var bg = value as BindingGroup;
            bool isValid = true;
            string errorMessage = "";
            List<IValidateSettings> boundSettings = new List<IValidateSettings>();
            // The first failing item stops the loop; its message comes back through errorMessage
            // by ref.
            foreach (var n in bg.Items)
            {
                if (n is IValidateSettings)
                {
                    boundSettings.Add(n as IValidateSettings);
                    if ((n as IValidateSettings).Validate(bg, ref errorMessage) == false)
                    {
                        isValid = false;
                        break;
                    }
                }
            }
            if (isValid)
            {
                var settingsInUI = boundSettings.OfType<ExtensionSettings>();
                
                // Except removes the settings already checked through the UI, so each remaining
                // processor's settings are checked exactly once. For example, with three
                // processors and one bound tab, two are checked here. This pass is skipped if the
                // first pass already failed.
                foreach (var pxSettings in PhotoLib.PhotoProcessor.AllProcessors.Select(p=>p.Settings).Except(settingsInUI))
                {
                    if (pxSettings.ValidateUntouched(ref errorMessage) == false)
                    {
                        isValid = false;
                        break;
                    }
                }
            }

            if (!isValid)
            {
                // The error is shown here and also returned, so CommitEdit fails and the dialog
                // stays open.
                System.Windows.MessageBox.Show(errorMessage, "Error",
                        MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return isValid ? ValidationResult.ValidResult : new ValidationResult(false, errorMessage);
        }


    }
}
