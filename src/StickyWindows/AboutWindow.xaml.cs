/*
 * Shows a modal about box whose window icon, image, title, description and OK label come from
 * AppIcon and the Strings lookup; OK just closes it.
 */
using System.Windows;

namespace StickyWindows;

public partial class AboutWindow : Window
{
    public AboutWindow()
    {
        InitializeComponent();
        Icon = AppIcon.GetImageSource();
        imgIcon.Source = AppIcon.GetImageSource();
        Title = Strings.Get("AboutTitle");
        txtDescription.Text = Strings.Get("AboutDescription");
        btnOK.Content = Strings.Get("OK");
    }

    private void OK_Click(object sender, RoutedEventArgs e) => Close();

}
