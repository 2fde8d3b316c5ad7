// Stand-in for WPFColorPickerLib's ColorDialog, which no registry here serves. Only what the
// settings dialog uses is here: the user picks one of the named colours of
// System.Windows.Media.Colors and confirms (DialogResult true) or cancels (false).
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WPFColorPickerLib
{
    public class ColorDialog : Window
    {
        private ListBox colorList = new ListBox();

        public ColorDialog()
        {
            Title = "Colour";
            Width = 300;
            Height = 400;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // One row per named colour: a swatch and its name.
            colorList.ItemsSource = typeof(Colors).GetProperties().Select(p => new ListBoxItem()
            {
                Tag = p.GetValue(null, null),
                Content = new StackPanel()
                {
                    Orientation = Orientation.Horizontal,
                    Children =
                    {
                        new Border() { Width = 24, Height = 16, Margin = new Thickness(2), Background = new SolidColorBrush((Color)p.GetValue(null, null)) },
                        new TextBlock() { Text = p.Name, VerticalAlignment = VerticalAlignment.Center }
                    }
                }
            }).ToList();

            Button buttonOK = new Button() { Content = "OK", IsDefault = true, MinWidth = 80, Margin = new Thickness(4) };
            Button buttonCancel = new Button() { Content = "Cancel", IsCancel = true, MinWidth = 80, Margin = new Thickness(4) };
            buttonOK.Click += new RoutedEventHandler(buttonOK_Click);

            StackPanel buttons = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(buttonOK);
            buttons.Children.Add(buttonCancel);
            DockPanel.SetDock(buttons, Dock.Bottom);

            DockPanel panel = new DockPanel();
            panel.Children.Add(buttons);
            panel.Children.Add(colorList);
            Content = panel;
        }

        public Color SelectedColor { get; set; }

        void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // OK with nothing chosen keeps the dialog open.
            ListBoxItem item = colorList.SelectedItem as ListBoxItem;
            if (item != null)
            {
                SelectedColor = (Color)item.Tag;
                DialogResult = true;
            }
        }
    }
}
